/*
 * Holds a static dictionary from string keys to Assembly objects, null until it is created.
 */
using System;
using System.Collections.Generic;

namespace BelleLio
{
    internal sealed class ComponentInvoker
    {
        internal static Dictionary<String, System.Reflection.Assembly> assemblies;
    }
}
