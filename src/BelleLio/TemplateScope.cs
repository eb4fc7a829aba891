/*
 * Holds one static Object array reference, null until an array is assigned.
 */
using System;
using System.Dynamic;
using EvlaBex.Elastic;

namespace BelleLio
{
    internal sealed class TemplateScope
    {
        internal static Object[] objects;
    }
}
