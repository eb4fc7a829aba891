/*
 * Holds a static String-to-Object dictionary, null until a dictionary is assigned.
 */
using System;
using System.Collections.Generic;
 
using EvlaBex.Elastic;

namespace BelleLio
{
    internal sealed class RegistryDesigner
    {
        internal static Dictionary<String, Object> dictionary;
    }
}
