/*
 * Returns the runtime type handle of the non-generic IList interface from System.Collections.
 */
using System;
using System.Collections.Generic;
using System.Collections;

namespace BelleLio
{
    internal sealed class DialogInfo
    {
        internal static RuntimeTypeHandle IListTypeHandle()
        {
            return typeof(IList).TypeHandle;
        }
    }
}
