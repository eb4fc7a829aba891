/*
 * Returns the runtime type handle of Object, the root of the .NET type hierarchy.
 */
using System;
using System.Data.SqlTypes;
using EvlaBex.Elastic;

namespace BelleLio
{
    internal sealed class ResourceResolver
    {
        internal static RuntimeTypeHandle ObjectTypeHandle()
        {
            return typeof(Object).TypeHandle;
        }
    }
}
