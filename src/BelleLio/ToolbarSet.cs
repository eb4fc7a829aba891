/*
 * Allocates an Int32 array of the given length, with every element zero.
 */
using System;

namespace BelleLio
{
    internal sealed class ToolbarSet
    {
        internal static Int32[] NewArray(int length)
        {
            return new Int32[length];
        }
    }
}
