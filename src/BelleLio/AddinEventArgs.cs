/*
 * Keeps one static System.Drawing Pen reference, shared by all callers.
 */
using System.Drawing;

namespace BelleLio
{
    internal sealed class AddinEventArgs
    {
        internal static Pen pen;
    }
}
