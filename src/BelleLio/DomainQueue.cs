/*
 * Holds one static TimeZoneInfo reference, null until a zone is assigned.
 */
using System;

namespace BelleLio
{
    internal sealed class DomainQueue
    {
        internal static System.TimeZoneInfo timeZone;
    }
}
