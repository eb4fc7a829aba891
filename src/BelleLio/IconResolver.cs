/*
 * Holds one static MethodInfo reflection handle, null until it is assigned.
 */
using System.Reflection;

namespace BelleLio
{
    internal sealed class IconResolver
    {
        internal static MethodInfo method;
    }
}
