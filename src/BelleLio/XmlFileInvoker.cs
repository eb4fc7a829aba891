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
        internal static void Reset(ref Dictionary<Type, String>.KeyCollection.Enumerator value)
        {
            value = default;
        }
    }
}
