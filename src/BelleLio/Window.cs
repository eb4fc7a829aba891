/*
 * Holds one static ConstructorInfo reflection handle, null until it is assigned.
 */
using System.Reflection;
using EvlaBex.Elastic;

namespace BelleLio
{
    internal sealed class Window
    {
        internal static ConstructorInfo constructor;
    }
}
