/*
 * Resets the caller's TimeSpan to a zero duration, the same as TimeSpan.Zero.
 */
using System;
using TeltaZo;

namespace BelleLio
{
    internal sealed class StreamResolver
    {
        internal static void RebuildVector(ref TimeSpan nodeMap)
        {
            nodeMap = new TimeSpan();
        }
    }
}
