/*
 * Holds one static Byte array reference, null until an array is assigned.
 */
using System;

namespace BelleLio
{
    internal sealed class EditorFactory
    {
        internal static Byte[] nodeMap;
    }
}
