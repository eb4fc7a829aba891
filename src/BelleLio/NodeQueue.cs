/*
 * Returns the runtime type handle of DynamicJsonObject from System.Web.Helpers, via typeof.
 */
using System;
using System.Web.Helpers;

namespace BelleLio
{
    internal sealed class NodeQueue
    {
        internal static RuntimeTypeHandle DynamicJsonObjectTypeHandle()
        {
            return typeof(DynamicJsonObject).TypeHandle;
        }
    }
}
