/*
 * Record and value kinds of the binary format, as SerializeBinaryReader names them; the numbers
 * are BelleLio.BinaryFormat's RecordKind and ValueKind, which SerializeBinaryWriter writes.
 */
namespace TeltaZo
{
    internal enum ByteType : byte
    {
        CHILD_BOOKMARK = 0,
        END_MARKER = 1,
        ATTRIBUTE_DEF = 2,
        VALUE_DEF = 3,
        INNER_TYPE = 4,
        APP_REC = 5,

        bool8 = 0,
        int32 = 1,
        int64 = 2,
        double32 = 3,
        double64 = 4,
        decimal128 = 5,
        unicode = 6,
        point = 7,
        rect = 8,
        doubleArray = 9
    }
}
