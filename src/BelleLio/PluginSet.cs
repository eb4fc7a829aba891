/*
 * Holds one static DbCommandBuilder reference, null until some code assigns it.
 */
using System.Data.Common;
using System.Data.SqlClient;
using System.Web;

namespace BelleLio
{
    internal sealed class PluginSet
    {
        internal static System.Data.Common.DbCommandBuilder commandBuilder;
    }
}
