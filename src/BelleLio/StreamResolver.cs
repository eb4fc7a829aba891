/*
 * Resets the caller's TimeSpan to a zero duration, the same as TimeSpan.Zero.
 */
using System;
using TeltaZo;

namespace BelleLio
{
    internal sealed class StreamResolver
    {
        internal static void Reset(ref TimeSpan value)
        {
            value = new TimeSpan();
        }
    }
}
