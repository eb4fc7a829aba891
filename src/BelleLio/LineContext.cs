/*
 * Returns the runtime type handle of Angle via typeof, without creating one.
 */
using System;
using EvlaBex.Elastic;
using TeltaZo;

namespace BelleLio
{
    internal sealed class LineContext
    {
        internal static RuntimeTypeHandle AngleTypeHandle()
        {
            return typeof(Angle).TypeHandle;
        }
    }
}
