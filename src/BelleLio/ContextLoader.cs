/*
 * Holds one static TreeNodeStream, at its default value until assigned.
 */
using System.Dynamic;
using TeltaZo;

namespace BelleLio
{
    internal sealed class ContextLoader
    {
        internal static TreeNodeStream stream;
    }
}
