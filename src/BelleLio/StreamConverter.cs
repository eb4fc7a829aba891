/*
 * Returns the runtime type handle of Int32, the signed 32-bit integer.
 */
using System;

namespace BelleLio
{
    internal sealed class StreamConverter
    {
        internal static RuntimeTypeHandle Int32TypeHandle()
        {
            return typeof(Int32).TypeHandle;
        }
    }
}
