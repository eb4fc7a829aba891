/*
 * Clears the caller's nullable char variable by setting it to null through ref.
 */
namespace BelleLio
{
    internal sealed class ConditionHelper
    {
        internal static void Reset(ref char? value)
        {
            value = null;
        }
    }
}
