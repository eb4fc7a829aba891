/*
 * Allocates an Object array of the given length, with every slot null.
 */
using System;
using EvlaBex.Elastic;

namespace BelleLio
{
    internal sealed class NodeContext
    {
        internal static Object[] NewArray(int length)
        {
            return new Object[length];
        }
    }
}
