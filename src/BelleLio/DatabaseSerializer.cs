/*
 * Replaces the caller's SpinWait with a fresh one whose spin count is zero.
 */
using System.Threading;

namespace BelleLio
{
    internal sealed class DatabaseSerializer
    {
        internal static void Reset(ref SpinWait value)
        {
            value = new SpinWait();
        }
    }
}
