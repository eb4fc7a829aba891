/*
 * Shared definitions: the null sentinels of the value types (one TNull object that converts to
 * each of them), the text shown for a null, the text encoding and attribute names of the binary
 * format, and the host pinged to test the internet connection (a setting).
 */
using System;
using System.Drawing;
using System.Text;

namespace TeltaZo
{
    public static class Defs
    {
        /// <summary>
        /// The null marker: converts to the null sentinel of each value type.
        /// </summary>
        public sealed class TNull
        {
            internal TNull() { }
            public static implicit operator int(TNull n) { return int.MaxValue; }
            public static implicit operator long(TNull n) { return long.MaxValue; }
            public static implicit operator double(TNull n) { return double.NaN; }
            public static implicit operator float(TNull n) { return float.NaN; }
            public static implicit operator decimal(TNull n) { return decimal.MaxValue; }
            public static implicit operator DateTime(TNull n) { return NullDateTime; }
            public static implicit operator TimeSpan(TNull n) { return NullTimeSpan; }
            public static implicit operator Color(TNull n) { return Color.Empty; }
        }

        public static readonly TNull Null = new TNull();
        public static readonly DateTime NullDateTime = DateTime.MinValue;
        public static readonly TimeSpan NullTimeSpan = TimeSpan.MinValue;
        public const string NullText = "null";
        public static readonly Encoding Encoding = BelleLio.BinaryFormat.TextEncoding;

        /// <summary>
        /// Host pinged by WebUti.isInternetConnectionAvailable.
        /// </summary>
        public static string pingForInternetConnectionAvailabilityDefault = "www.google.com";

        // Attribute and default row names of the binary format: the names SerializeBinaryWriter writes.
        public const string TYPE_ATTRIBUTE = "BelleLio.AssemblySite.RebuildVector(1574)";
        public const string INHERITED_ATTRIBUTE = "BelleLio.AssemblySite.RebuildVector(11103)";
        public const string DEFAULT_ATTRIBUTE = "BelleLio.AssemblySite.RebuildVector(10980)";
        public const string VALUE_ATTRIBUTE = "BelleLio.AssemblySite.RebuildVector(10991)";
        public const string SERIALIZABLE_ATTRIBUTE_KEY = "BelleLio.AssemblySite.RebuildVector(11030)";
        public const string SERIALIZABLE_ATTRIBUTE_VALUE = "BelleLio.AssemblySite.RebuildVector(10980)";
        public const string SI_NULL = "BelleLio.AssemblySite.RebuildVector(10886)";
        public const string ROW_NAME = "BelleLio.AssemblySite.RebuildVector(11023)";

        public static bool IsNull(this int v) { return v == int.MaxValue; }
        public static bool IsNull(this long v) { return v == long.MaxValue; }
        public static bool IsNull(this double v) { return double.IsNaN(v); }
        public static bool IsNull(this float v) { return float.IsNaN(v); }
        public static bool IsNull(this decimal v) { return v == decimal.MaxValue; }
        public static bool IsNull(this DateTime v) { return v == NullDateTime; }
        public static bool IsNull(this TimeSpan v) { return v == NullTimeSpan; }
    }
}
