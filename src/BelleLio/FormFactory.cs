/*
 * Overwrites the caller's List<IDisposable> enumerator with its default value, leaving it tied to
 * no list.
 */
using System;
using System.Collections.Generic;
using EvlaBex.Elastic;

namespace BelleLio
{
    internal sealed class FormFactory
    {
        internal static void Reset(ref List<IDisposable>.Enumerator value)
        {
            value = default;
        }
    }
}
