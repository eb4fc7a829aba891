/*
 * Allocates a decimal array of the given length, with every element zero.
 */
namespace BelleLio
{
    internal sealed class ConfigList
    {
        internal static decimal[] NewArray(int length)
        {
            return new decimal[length];
        }
    }
}
