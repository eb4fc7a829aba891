/*
 * Returns the runtime type handle of DateTime, the date and time structure.
 */
using System;
using EvlaBex.Elastic;

namespace BelleLio
{
    internal sealed class MenuFactory
    {
        internal static RuntimeTypeHandle DateTimeTypeHandle()
        {
            return typeof(DateTime).TypeHandle;
        }
    }
}
