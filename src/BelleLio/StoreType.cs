/*
 * Sets the caller's nullable Boolean to default, which for Boolean? is null.
 */
using System;

namespace BelleLio
{
internal sealed class StoreType
{
    internal static void Reset(ref Boolean? value)
    {
        value = default;
    }
}
}
