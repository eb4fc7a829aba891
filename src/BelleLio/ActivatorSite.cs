/*
 * Returns the runtime type handle for SqlConnection, obtained through typeof without creating any
 * connection.
 */
using System;
using System.Data.Common;
using System.Data.SqlClient;

namespace BelleLio
{
    internal sealed class ActivatorSite
    {
        internal static RuntimeTypeHandle SqlConnectionTypeHandle()
        {
            return typeof(SqlConnection).TypeHandle;
        }
    }
}
