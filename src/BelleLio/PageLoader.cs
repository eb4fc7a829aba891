/*
 * Returns the runtime type handle of Double, the 64-bit floating-point type.
 */
using System;
using System.Dynamic;

namespace BelleLio
{
    internal sealed class PageLoader
    {
        internal static RuntimeTypeHandle DoubleTypeHandle()
        {
            return typeof(Double).TypeHandle;
        }
    }
}
