/*
 * Returns the runtime type handle of Byte, the unsigned 8-bit integer.
 */
using System;

namespace BelleLio
{
    internal sealed class ClientScope
    {
        internal static RuntimeTypeHandle ByteTypeHandle()
        {
            return typeof(Byte).TypeHandle;
        }
    }
}
