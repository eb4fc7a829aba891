/*
 * Resets the caller's dictionary enumerator to its default value, which refers to no dictionary at
 * all.
 */
using System;
using System.Collections.Generic;
using TeltaZo;

namespace BelleLio
{
    internal sealed class EmulatorStack
    {
        internal static void Reset(ref Dictionary<String, Object>.Enumerator value)
        {
            value = default;
        }
    }
}
