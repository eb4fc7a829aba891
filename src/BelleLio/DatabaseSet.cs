/*
 * Holds one static BinaryWriter for binary output, null until it is assigned.
 */
using System.Data.SqlClient;
using System.IO;

namespace BelleLio
{
    internal sealed class DatabaseSet
    {
        internal static BinaryWriter writer;
    }
}
