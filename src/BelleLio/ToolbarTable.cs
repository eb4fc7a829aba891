/*
 * Allocates a String array of the given length, with every slot null until it is assigned.
 */
using System;

namespace BelleLio
{
    internal sealed class ToolbarTable
    {
        internal static String[] NewArray(int length)
        {
            return new String[length];
        }
    }
}
