/*
 * Holds one static SqlConnection reference, null until a connection is assigned.
 */
using EvlaBex.Elastic;

namespace BelleLio
{
    internal sealed class WindowFactory
    {
        internal static System.Data.SqlClient.SqlConnection connection;
    }
}
