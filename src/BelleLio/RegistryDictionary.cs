/*
 * Holds one static MemoryStream reference, null until a stream is assigned.
 */
using System.Data.Common;
using System.Data.SqlClient;
using System.IO;

namespace BelleLio
{
    internal sealed class RegistryDictionary
    {
        internal static MemoryStream nodeMap;
    }
}
