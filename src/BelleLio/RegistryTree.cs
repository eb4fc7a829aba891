/*
 * Allocates a Color array of the given length, with every entry equal to Color.Empty.
 */
using System.Drawing;

namespace BelleLio
{
    internal sealed class RegistryTree
    {
        internal static Color[] RebuildVector(int nodeMap)
        {
            return new Color[nodeMap];
        }
    }
}
