/*
 * Holds one static PropertyInfo reflection handle, null until it is assigned.
 */
using System.Reflection;

namespace BelleLio
{
    internal sealed class EditorTree
    {
        internal static PropertyInfo property;
    }
}
