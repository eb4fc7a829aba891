/*
 * Allocates a Type array of the given length with every slot null; a negative length throws
 * OverflowException.
 */
using System;
using System.Data.Common;
using System.Data.SqlClient;

namespace BelleLio
{
    internal sealed class ActivatorConverter
    {
        internal static Type[] NewArray(int length)
        {
            return new Type[length];
        }
    }
}
