/*
 * Holds one static non-generic IEnumerator, null until an enumerator is assigned.
 */
using System.Collections.Generic;
using System.Collections;

namespace BelleLio
{
    internal sealed class EmulatorDictionary
    {
        internal static IEnumerator enumerator;
    }
}
