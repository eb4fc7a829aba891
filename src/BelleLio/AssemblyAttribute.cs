/*
 * Holds a shared static enumerator over MemberInfo, null until it is assigned.
 */
using System.Collections.Generic;
using System.Reflection;
 

namespace BelleLio
{
    internal sealed class AssemblyAttribute
    {
        internal static IEnumerator<MemberInfo> memberEnumerator;
    }
}
