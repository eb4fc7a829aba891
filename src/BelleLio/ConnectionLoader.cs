/*
 * Holds one static reflection Assembly reference, null until it is assigned.
 */
using System.Data.SqlClient;

namespace BelleLio
{
    internal sealed class ConnectionLoader
    {
        internal static System.Reflection.Assembly assembly;
    }
}
