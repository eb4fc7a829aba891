/*
 * Resets the caller's nullable int to null, so HasValue is false afterwards.
 */
using System.Data.SqlClient;
using System.Xml.Serialization;

namespace BelleLio
{
    internal sealed class ConfigSite
    {
        internal static void Reset(ref int? value)
        {
            value = null;
        }
    }
}
