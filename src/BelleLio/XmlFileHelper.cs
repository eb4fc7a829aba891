/*
 * Holds a static ParameterModifier array, null until an array is assigned.
 */
using System.Reflection;

namespace BelleLio
{
    internal sealed class XmlFileHelper
    {
        internal static ParameterModifier[] modifiers;
    }
}
