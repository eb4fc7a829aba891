/*
 * Returns the runtime type handle of Single, the 32-bit floating-point type also written float.
 */
using System;
using System.Management;
using TeltaZo;

namespace BelleLio
{
    internal sealed class DomainSettings
    {
        internal static RuntimeTypeHandle SingleTypeHandle()
        {
            return typeof(Single).TypeHandle;
        }
    }
}
