/*
 * Returns the runtime type handle of Boolean, the true-or-false value type, through typeof.
 */
using System;
using System.Dynamic;
using EvlaBex.Elastic;

namespace BelleLio
{
    internal sealed class TemplateAttribute
    {
        internal static RuntimeTypeHandle BooleanTypeHandle()
        {
            return typeof(Boolean).TypeHandle;
        }
    }
}
