/*
 * Keeps a single static DbTransaction reference, null until code assigns it.
 */
using System.Data.Common;
using System.Data.SqlClient;
using TeltaZo;

namespace BelleLio
{
    internal sealed class ActivatorManager
    {
        internal static DbTransaction transaction;
    }
}
