/*
 * Sets the caller's Decimal to its default value, which is zero.
 */
using System;

namespace BelleLio
{
internal sealed class XmlFileResolver
{
    internal static void Reset(ref Decimal value)
    {
        value = default;
    }
}
}
