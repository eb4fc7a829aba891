/*
 * Holds a static Dictionary mapping String keys to String values, null until it is assigned.
 */
using System;
using System.Collections.Generic;
using System.Data.Common;

namespace BelleLio
{
    internal sealed class VectorCollection
    {
        internal static System.Collections.Generic.Dictionary<String, String> dictionary;
    }
}
