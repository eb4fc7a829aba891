/*
 * Allocates a bool array of the given length, with all elements false.
 */
using TeltaZo;

namespace BelleLio
{
internal sealed class BitmapResolver
{
    internal static bool[] NewArray(int length)
    {
        return new bool[length];
    }
}
}
