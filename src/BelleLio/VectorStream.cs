/*
 * Holds one static System.Object reference, null until any value is assigned.
 */
using System;
using System.Data.Common;
using System.Data.SqlClient;
using System.Dynamic;

namespace BelleLio
{
    internal sealed class VectorStream
    {
        internal static System.Object value;
    }
}
