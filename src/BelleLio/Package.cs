/*
 * Returns the runtime type handle of IDeepCopy through typeof, with no instance.
 */
using System;
using TeltaZo;

namespace BelleLio
{
    internal sealed class Package
    {
        internal static RuntimeTypeHandle IDeepCopyTypeHandle()
        {
            return typeof(IDeepCopy).TypeHandle;
        }
    }
}
