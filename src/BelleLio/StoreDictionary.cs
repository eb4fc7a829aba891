/*
 * Holds one static MemberInfo reflection handle, null until it is assigned.
 */
using System.Reflection;
using TeltaZo;

namespace BelleLio
{
    internal sealed class StoreDictionary
    {
        internal static MemberInfo member;
    }
}
