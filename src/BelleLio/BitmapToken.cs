/*
 * Holds a static predicate over Int64 values, null until one is assigned.
 */
using System;
using TeltaZo;

namespace BelleLio
{
    internal sealed class BitmapToken
    {
        internal static Func<Int64, Boolean> predicate;
    }
}
