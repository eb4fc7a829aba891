/*
 * Allocates a Double array of the given length; a negative length throws OverflowException.
 */
using System;
using System.Data.Common;
using System.Data.SqlClient;

namespace BelleLio
{
    internal sealed class ViewEditor
    {
        internal static Double[] NewArray(int length)
        {
            return new Double[length];
        }
    }
}
