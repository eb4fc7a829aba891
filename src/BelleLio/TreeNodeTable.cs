/*
 * Holds one static DbConnection reference, null until a connection is assigned.
 */
using System.Data.Common;
using System.Data.SqlClient;

namespace BelleLio
{
    internal sealed class TreeNodeTable
    {
        internal static System.Data.Common.DbConnection connection;
    }
}
