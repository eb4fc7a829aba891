/*
 * Returns the runtime type handle of the System.Drawing Color structure, fully qualified in
 * typeof.
 */
using System;
using System.Drawing;
using TeltaZo;

namespace BelleLio
{
    internal sealed class SymbolStack
    {
        internal static RuntimeTypeHandle ColorTypeHandle()
        {
            return typeof(System.Drawing.Color).TypeHandle;
        }
    }
}
