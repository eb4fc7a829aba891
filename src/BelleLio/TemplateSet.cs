/*
 * Returns the handle of the open generic Nullable<> definition, not of any specific nullable type.
 */
using System;
using System.Xml.XPath;
using EvlaBex.Elastic;

namespace BelleLio
{
    internal sealed class TemplateSet
    {
        internal static RuntimeTypeHandle GenericNullableTypeHandle()
        {
            return typeof(Nullable<>).TypeHandle;
        }
    }
}
