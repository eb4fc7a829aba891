/*
 * Holds one static StreamWriter for text output, null until it is assigned.
 */
using System.IO;

namespace BelleLio
{
    internal sealed class DatabaseOptions
    {
        internal static StreamWriter writer;
    }
}
