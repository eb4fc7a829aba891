/*
 * Allocates a Color array of the given length, with every entry equal to Color.Empty.
 */
using System.Drawing;

namespace BelleLio
{
    internal sealed class RegistryTree
    {
        internal static Color[] NewArray(int length)
        {
            return new Color[length];
        }
    }
}
