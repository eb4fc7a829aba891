/*
 * Returns the handle of the open generic IList<> definition, not of any constructed list type.
 */
using System;
using System.Collections.Generic;
using TeltaZo;

namespace BelleLio
{
    internal sealed class ActivatorSet
    {
        internal static RuntimeTypeHandle GenericIListTypeHandle()
        {
            return typeof(IList<>).TypeHandle;
        }
    }
}
