/*
 * Returns the runtime type handle of ParamsAttribute via typeof, without creating any instance of
 * it.
 */
using System;
using System.Xml.XPath;
using EvlaBex.Elastic;
using TeltaZo;

namespace BelleLio
{
    internal sealed class TemplateCollection
    {
        internal static RuntimeTypeHandle ParamsAttributeTypeHandle()
        {
            return typeof(ParamsAttribute).TypeHandle;
        }
    }
}
