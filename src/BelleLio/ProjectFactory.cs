/*
 * Holds a static array of FieldInfo handles, null until it is assigned.
 */
using System.Reflection;

namespace BelleLio
{
    internal sealed class ProjectFactory
    {
        internal static FieldInfo[] fields;
    }
}
