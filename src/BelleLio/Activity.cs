/*
 * Returns the runtime type handle of the System.Drawing Point structure.
 */
using System;
using System.Drawing;

namespace BelleLio
{
    internal sealed class Activity
    {
        internal static RuntimeTypeHandle PointTypeHandle()
        {
            return typeof(Point).TypeHandle;
        }
    }
}
