/*
 * Sets the caller's nullable CancellationToken to null through the ref parameter.
 */
using System.Threading;

namespace BelleLio
{
    internal sealed class DiskInfo
    {
        internal static void Reset(ref CancellationToken? value)
        {
            value = null;
        }
    }
}
