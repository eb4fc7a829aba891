/*
 * Returns the runtime type handle of IDeepCopy through typeof, with no instance.
 */
using System;
using TeltaZo;

namespace BelleLio
{
    internal sealed class Package
    {
        internal static RuntimeTypeHandle RebuildVector()
        {
            return typeof(IDeepCopy).TypeHandle;
        }
    }
}
