/*
 * Shared constants for the binary serializer: a leading signature integer, the encoding used for
 * every string, and the tags the writer casts to a byte to mark each value type and record kind in
 * the stream.
 */
using System.Text;

namespace BelleLio
{
    internal static class BinaryFormat
    {
        internal const int Signature = 1998681050;
        internal static Encoding TextEncoding = Encoding.Unicode;

        internal enum ValueKind
        {
            Bool,
            Int,
            Long,
            Float,
            Double,
            Decimal,
            String,
            Point,
            Rectangle,
            DoubleArray
        }

        internal enum RecordKind
        {
            NodeStart,
            NodeEnd,
            NodeName,
            Attribute,
            Content,
            NamedContent
        }
    }
}
