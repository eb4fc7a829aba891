/*
 * Holds one static value of the TeltaZo Transaction type, shared by every caller.
 */
using System.Data.Common;
using System.Data.SqlClient;
using TeltaZo;

namespace BelleLio
{
    internal sealed class AssemblyTree
    {
        internal static TeltaZo.Transaction transaction;
    }
}
