/*
 * Resets the caller's Rectangle to an empty one at the origin with zero size.
 */
using System.Drawing;

namespace BelleLio
{
    internal sealed class OutlineResolver
    {
        internal static void Reset(ref Rectangle value)
        {
            value = new Rectangle();
        }
    }
}
