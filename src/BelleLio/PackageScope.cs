/*
 * Resets the caller's enumerator over a List of HtmlElement to its default value, tied to no list.
 */
using System.Collections.Generic;
using System.Data.Common;
using EvlaBex.Elastic;
using TeltaZo;

namespace BelleLio
{
    internal sealed class PackageScope
    {
        internal static void Reset(ref List<HtmlElement>.Enumerator value)
        {
            value = default;
        }
    }
}
