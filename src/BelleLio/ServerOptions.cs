/*
 * Holds one static FieldInfo reflection handle, null until it is assigned.
 */
using System.Data.Common;
using System.Reflection;

namespace BelleLio
{
    internal sealed class ServerOptions
    {
        internal static FieldInfo field;
    }
}
