/*
 * Returns the runtime type handle of EvlaBex.Elastic.DynamicExtensions; the full name fixes which
 * DynamicExtensions type is meant.
 */
using System;
using System.Data.Common;
using EvlaBex.Elastic;
using TeltaZo;

namespace BelleLio
{
    internal sealed class ProcessSet
    {
        internal static RuntimeTypeHandle DynamicExtensionsTypeHandle()
        {
            return typeof(EvlaBex.Elastic.DynamicExtensions).TypeHandle;
        }
    }
}
