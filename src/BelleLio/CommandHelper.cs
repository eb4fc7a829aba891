/*
 * Holds one static ExpandoObject, whose members can be added at runtime.
 */
using System.Dynamic;
  
namespace BelleLio
{
    internal sealed class CommandHelper
    {
        internal static ExpandoObject expando;
    }
}
