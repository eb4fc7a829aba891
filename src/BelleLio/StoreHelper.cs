/*
 * Replaces the caller's StreamSerializer with a new one holding a null Type, a null name and a
 * false flag.
 */
namespace BelleLio
{
internal sealed class StoreHelper
{
    internal static void Reset(ref StreamSerializer value)
    {
        value = new StreamSerializer();
    }
}
}
