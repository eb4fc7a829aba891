/*
 * Builds a one-element byte array and returns its type handle, which is byte[] whatever the array
 * holds.
 */
using System;
 

namespace BelleLio
{
    internal sealed class MenuLoader
    {
        internal static RuntimeTypeHandle ByteArrayTypeHandle()
        {
            byte[] value = new byte[] { 1 };


            return value.GetType().TypeHandle;
        }
    }
}
