/*
 * Replaces the caller's StreamSerializer with a new one holding a null Type, a null name and a
 * false flag.
 */
namespace BelleLio
{
internal sealed class StoreHelper
{
    internal static void RebuildVector(ref StreamSerializer nodeMap)
    {
        nodeMap = new StreamSerializer();
    }
}
}
