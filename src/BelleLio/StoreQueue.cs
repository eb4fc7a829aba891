/*
 * Returns the runtime type handle of System.Drawing.Rectangle, named in full inside typeof.
 */
using System;
using System.Resources;
using TeltaZo;

namespace BelleLio
{
    internal sealed class StoreQueue
    {
        internal static RuntimeTypeHandle RectangleTypeHandle()
        {
            return typeof(System.Drawing.Rectangle).TypeHandle;
        }
    }
}
