/*
 * Returns the runtime type handle of Int64, the signed 64-bit integer.
 */
using System;

namespace BelleLio
{
    internal sealed class EmulatorManager
    {
        internal static RuntimeTypeHandle Int64TypeHandle()
        {
            return typeof(Int64).TypeHandle;
        }
    }
}
