/*
 * Resets the caller's Dictionary<String, Type> enumerator to its default, so afterwards it is
 * bound to no dictionary.
 */
using System;
using System.Collections.Generic;
using EvlaBex.Elastic;
using TeltaZo;

namespace BelleLio
{
    internal sealed class MethodLoader
    {
        internal static void Reset(ref Dictionary<String, Type>.Enumerator value)
        {
            value = default;
        }
    }
}
