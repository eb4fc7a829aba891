/*
 * Holds a static enumerator over TeltaZo.HtmlElement items, null until it is assigned.
 */
using System.Collections.Generic;
using System.Data.Common;
using System.Data.SqlClient;
using TeltaZo;

namespace BelleLio
{
    internal sealed class RegistryToken
    {
        internal static IEnumerator<TeltaZo.HtmlElement> elementEnumerator;
    }
}
