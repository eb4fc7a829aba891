/*
 * Returns the runtime type handle of Int16, the signed 16-bit integer type.
 */
using System;
using EvlaBex.Elastic;

namespace BelleLio
{
    internal sealed class GroupEditor
    {
        internal static RuntimeTypeHandle Int16TypeHandle()
        {
            return typeof(Int16).TypeHandle;
        }
    }
}
