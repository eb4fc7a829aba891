/*
 * Allocates a DateTime array of the given length, with each element DateTime.MinValue.
 */
using System;

namespace BelleLio
{
    internal sealed class DomainContext
    {
        internal static DateTime[] NewArray(int length)
        {
            return new DateTime[length];
        }
    }
}
