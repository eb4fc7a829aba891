/*
 * Holds one static System.Type reference, null until it is assigned.
 */
using System;
using System.Data.SqlClient;

namespace BelleLio
{
    internal sealed class VectorHelper
    {
        internal static Type type;
    }
}
