/*
 * Holds one static List of strings, null until a list is assigned.
 */
using System.Collections.Generic;
using EvlaBex.Elastic;
using TeltaZo;

namespace BelleLio
{
    internal sealed class ProcessList
    {
        internal static List<string> strings;
    }
}
