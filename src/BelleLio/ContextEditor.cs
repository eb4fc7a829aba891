/*
 * Returns the runtime type handle for LINQ to XML's XElement, fetched via typeof without parsing
 * anything.
 */
using System;
using System.Data.Common;
using System.Data.SqlClient;
using System.Xml.Linq;

namespace BelleLio
{
    internal sealed class ContextEditor
    {
        internal static RuntimeTypeHandle XElementTypeHandle()
        {
            return typeof(XElement).TypeHandle;
        }
    }
}
