/*
 * Sets the caller's nullable TimeSpan to null through the ref parameter, clearing any duration it
 * held.
 */
using System;
using System.Data.SqlTypes;
using EvlaBex.Elastic;
using TeltaZo;

namespace BelleLio
{
    internal sealed class ProcessTable
    {
        internal static void Reset(ref TimeSpan? value)
        {
            value = null;
        }
    }
}
