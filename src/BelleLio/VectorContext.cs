/*
 * Returns the runtime type handle of Decimal, the 128-bit decimal type, without creating a value.
 */
using System;
using System.Data.SqlClient;
using System.Dynamic;
using System.Reflection.Emit;

namespace BelleLio
{
    internal sealed class VectorContext
    {
        internal static RuntimeTypeHandle DecimalTypeHandle()
        {
            return typeof(Decimal).TypeHandle;
        }
    }
}
