/*
 * Holds one static System.Xml XmlNode reference, null until it is assigned.
 */
using System.Data.Common;
using System.Data.SqlClient;
using System.Web;
using System.Xml;
using TeltaZo;

namespace BelleLio
{
    internal sealed class FileLoader
    {
        internal static System.Xml.XmlNode node;
    }
}
