/*
 * Holds one static XmlWriter reference, null until a writer is assigned.
 */
using System.Data.SqlClient;
using System.Web;
using System.Xml;

namespace BelleLio
{
    internal sealed class VectorDictionary
    {
        internal static System.Xml.XmlWriter writer;
    }
}
