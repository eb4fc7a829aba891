/*
 * Holds one shared static HashSet of Type, null until it is assigned.
 */
using System;
using System.Collections.Generic;
using EvlaBex.Elastic;

namespace BelleLio
{
    internal sealed class ActionDesigner
    {
        internal static HashSet<Type> types;
    }
}
