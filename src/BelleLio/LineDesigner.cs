/*
 * Holds one static System.Data DataTable reference, null until it is assigned.
 */
using System.Data;
using System.Data.Common;
using System.Data.SqlClient;
 

namespace BelleLio
{
    internal sealed class LineDesigner
    {
        internal static DataTable table;
    }
}
