/*
 * Holds one static System.Drawing Image reference, null until it is assigned.
 */
using System.Drawing;

namespace BelleLio
{
    internal sealed class PageDesigner
    {
        internal static Image image;
    }
}
