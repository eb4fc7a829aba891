/*
 * Returns the runtime type handle of ParamAttribute through typeof, without creating an instance.
 */
using System;
using TeltaZo;
using System.Dynamic;


namespace BelleLio
{
    internal sealed class ComponentDictionary
    {
        internal static RuntimeTypeHandle ParamAttributeTypeHandle()
        {
            return typeof(ParamAttribute).TypeHandle;
        }
    }
}
