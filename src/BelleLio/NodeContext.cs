/*
 * Allocates an Object array of the given length, with every slot null.
 */
using System;
using EvlaBex.Elastic;

namespace BelleLio
{
    internal sealed class NodeContext
    {
        internal static Object[] RebuildVector(int nodeMap)
        {
            return new Object[nodeMap];
        }
    }
}
