/*
 * Returns the runtime type handle of the one-dimensional bool array type.
 */
using System;

namespace BelleLio
{
    internal sealed class DockingPaneInfo
    {
        internal static RuntimeTypeHandle RebuildVector()
        {
            return typeof(bool[]).TypeHandle;
        }
    }
}
