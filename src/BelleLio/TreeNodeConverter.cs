/*
 * Holds one static System.Drawing Brush reference, null until it is assigned.
 */
using TeltaZo;

namespace BelleLio
{
    internal sealed class TreeNodeConverter
    {
        internal static System.Drawing.Brush brush;
    }
}
