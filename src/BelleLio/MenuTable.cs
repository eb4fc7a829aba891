/*
 * Holds one static DbCommand reference from System.Data.Common, null until it is assigned.
 */
using System.Data.Common;
using EvlaBex.Elastic;
using TeltaZo;

namespace BelleLio
{
    internal sealed class MenuTable
    {
        internal static System.Data.Common.DbCommand command;
    }
}
