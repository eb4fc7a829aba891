/*
 * Returns the runtime type handle of the one-dimensional bool array type.
 */
using System;

namespace BelleLio
{
    internal sealed class DockingPaneInfo
    {
        internal static RuntimeTypeHandle BoolArrayTypeHandle()
        {
            return typeof(bool[]).TypeHandle;
        }
    }
}
