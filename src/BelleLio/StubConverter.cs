/*
 * Holds one static System.Drawing Bitmap reference, null until it is assigned.
 */
namespace BelleLio
{
    internal sealed class StubConverter
    {
        internal static System.Drawing.Bitmap bitmap;
    }
}
