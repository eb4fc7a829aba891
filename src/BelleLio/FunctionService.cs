/*
 * Holds one static XmlAttribute reference from System.Xml, null until it is assigned.
 */
using System.Data.Common;
using System.Xml;
using TeltaZo;

namespace BelleLio
{
    internal sealed class FunctionService
    {
        internal static System.Xml.XmlAttribute attribute;
    }
}
