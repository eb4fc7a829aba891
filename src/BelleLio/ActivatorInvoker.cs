/*
 * Holds one shared static TwoLong, at its default value until assigned.
 */
using TeltaZo;

namespace BelleLio
{
    internal sealed class ActivatorInvoker
    {
        internal static TwoLong pair;
    }
}
