/*
 * Allocates an Int64 array of the given length, with every element zero.
 */
using System;

namespace BelleLio
{
    internal sealed class FormInvoker
    {
        internal static Int64[] NewArray(int length)
        {
            return new Int64[length];
        }
    }
}
