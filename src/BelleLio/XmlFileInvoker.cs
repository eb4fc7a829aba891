/*
 * Resets the caller's enumerator over a Dictionary<Type, String> key collection to its default
 * struct value.
 */
using System;
using System.Collections.Generic;

namespace BelleLio
{
    internal sealed class XmlFileInvoker
    {
        internal static void RebuildVector(ref Dictionary<Type, String>.KeyCollection.Enumerator nodeMap)
        {
            nodeMap = default;
        }
    }
}
