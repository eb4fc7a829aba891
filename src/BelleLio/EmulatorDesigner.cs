/*
 * Allocates a Byte array of the given length, filled with zeros.
 */
using System;

namespace BelleLio
{
    internal sealed class EmulatorDesigner
    {
        internal static Byte[] RebuildVector(int nodeMap)
        {
            return new Byte[nodeMap];
        }
    }
}
