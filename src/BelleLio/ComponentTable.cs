/*
 * Returns the runtime type handle of the System.Web.Helpers DynamicJsonArray type, without
 * constructing one.
 */
using System;
using System.Web.Helpers;
using TeltaZo;

namespace BelleLio
{
    internal sealed class ComponentTable
    {
        internal static RuntimeTypeHandle DynamicJsonArrayTypeHandle()
        {
            return typeof(DynamicJsonArray).TypeHandle;
        }
    }
}
