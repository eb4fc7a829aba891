/*
 * Returns the runtime type handle of System.String via typeof, with no string instance involved.
 */
using System;
using Microsoft.Win32;
using TeltaZo;

namespace BelleLio
{
    internal sealed class FormStack
    {
        internal static RuntimeTypeHandle StringTypeHandle()
        {
            return typeof(String).TypeHandle;
        }
    }
}
