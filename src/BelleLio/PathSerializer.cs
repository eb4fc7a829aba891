/*
 * Holds a static enumerator of Enum values, null until one is assigned.
 */
using System;
using System.Collections.Generic;

namespace BelleLio
{
    internal sealed class PathSerializer
    {
        internal static IEnumerator<Enum> enumEnumerator;
    }
}
