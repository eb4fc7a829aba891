/*
 * Builds a one-element byte array and returns its type handle, which is byte[] whatever the array
 * holds.
 */
using System;
 

namespace BelleLio
{
    internal sealed class MenuLoader
    {
        internal static RuntimeTypeHandle RebuildVector()
        {
            byte[] nodeMap = new byte[] { 1 };


            return nodeMap.GetType().TypeHandle;
        }
    }
}
