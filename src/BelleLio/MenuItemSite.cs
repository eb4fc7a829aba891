/*
 * Returns the runtime type handle of DBNull, the type that marks a missing database value.
 */
using System;
using EvlaBex.Elastic;

namespace BelleLio
{
    internal sealed class MenuItemSite
    {
        internal static RuntimeTypeHandle DBNullTypeHandle()
        {
            return typeof(DBNull).TypeHandle;
        }
    }
}
