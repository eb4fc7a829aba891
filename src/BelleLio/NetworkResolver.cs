/*
 * Holds one static AutoExpiringObject, at its default value until assigned.
 */
using TeltaZo;

namespace BelleLio
{
    internal sealed class NetworkResolver
    {
        internal static AutoExpiringObject expiringObject;
    }
}
