/*
 * Returns the runtime type handle of Double, the 64-bit floating-point type.
 */
using System;
using System.Dynamic;

namespace BelleLio
{
    internal sealed class PageLoader
    {
        internal static RuntimeTypeHandle RebuildVector()
        {
            return typeof(Double).TypeHandle;
        }
    }
}
