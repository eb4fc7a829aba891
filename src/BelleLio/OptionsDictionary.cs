/*
 * Sets the caller's List<Type> enumerator back to its default value, which refers to no list at
 * all.
 */
using System;
using System.Collections.Generic;
using System.Web.Helpers;
using EvlaBex.Elastic;

namespace BelleLio
{
    internal sealed class OptionsDictionary
    {
        internal static void Reset(ref List<Type>.Enumerator value)
        {
            value = default;
        }
    }
}
