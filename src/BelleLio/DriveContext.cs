/*
 * Resets the caller's Point to the origin, with X and Y both zero.
 */
using System.Drawing;

namespace BelleLio
{
internal sealed class DriveContext
{
    internal static void Reset(ref Point value)
    {
        value = new Point();
    }
}
}
