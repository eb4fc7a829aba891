/*
 * Creates an empty double array and returns its runtime type handle, that of double[]; the length
 * never affects the type.
 */
using System;
using EvlaBex.Elastic;

namespace BelleLio
{
    internal sealed class IconSerializer
    {
        internal static RuntimeTypeHandle DoubleArrayTypeHandle()
        {
            double[] value = new double[] { };


            return value.GetType().TypeHandle;
        }
    }
}
