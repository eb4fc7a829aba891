/*
 * Resets the caller's enumerator over SerializeBinaryReader.Node items to the default
 * struct value.
 */
using System.Collections.Generic;
using TeltaZo;

namespace BelleLio
{
    internal sealed class MethodTree
    {
        internal static void Reset(ref List<SerializeBinaryReader.Node>.Enumerator value)
        {
            value = default;
        }
    }
}
