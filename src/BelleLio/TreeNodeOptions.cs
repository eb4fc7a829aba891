/*
 * Returns the runtime type handle of MarshalByRefObject through typeof.
 */
using System;

namespace BelleLio
{
    internal sealed class TreeNodeOptions
    {
        internal static RuntimeTypeHandle MarshalByRefObjectTypeHandle()
        {
            return typeof(MarshalByRefObject).TypeHandle;
        }
    }
}
