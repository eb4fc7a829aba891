/*
 * Allocates a char array of the given length, with every element the null character.
 */
using TeltaZo;

namespace BelleLio
{
    internal sealed class DirectoryLoader
    {
        internal static char[] NewArray(int length)
        {
            return new char[length];
        }
    }
}
