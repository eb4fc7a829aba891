/*
 * Holds one static XmlDocument reference, null until some code creates or assigns one.
 */
using System.Data.Common;
using System.Data.SqlClient;
using System.Xml;
using EvlaBex.Elastic;
using TeltaZo;

namespace BelleLio
{
    internal sealed class ConfigEditor
    {
        internal static System.Xml.XmlDocument document;
    }
}
