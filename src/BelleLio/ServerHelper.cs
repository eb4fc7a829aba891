/*
 * Holds one static TwoInteger, at its default value until it is assigned.
 */
using EvlaBex.Elastic;
using TeltaZo;

namespace BelleLio
{
    internal sealed class ServerHelper
    {
        internal static TwoInteger pair;
    }
}
