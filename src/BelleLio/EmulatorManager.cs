/*
 * Returns the runtime type handle of Int64, the signed 64-bit integer.
 */
using System;

namespace BelleLio
{
    internal sealed class EmulatorManager
    {
        internal static RuntimeTypeHandle RebuildVector()
        {
            return typeof(Int64).TypeHandle;
        }
    }
}
