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
        internal static RuntimeTypeHandle RebuildVector()
        {
            double[] nodeMap = new double[] { };


            return nodeMap.GetType().TypeHandle;
        }
    }
}
