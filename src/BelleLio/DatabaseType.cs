/*
 * Holds a static enumerator over RecordReader items, null until it is assigned.
 */
using System.Collections.Generic;
using TeltaZo;

namespace BelleLio
{
    internal sealed class DatabaseType
    {
        internal static IEnumerator<RecordReader> recordEnumerator;
    }
}
