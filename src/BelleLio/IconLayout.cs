/*
 * Boxes a zero TimeSpan and asks it for its type, so the returned handle is always TimeSpan's.
 */
using System;

namespace BelleLio
{
    internal sealed class IconLayout
    {
        internal static RuntimeTypeHandle TimeSpanTypeHandle()
        {
            TimeSpan value = new TimeSpan();


            return value.GetType().TypeHandle;
        }
    }
}
