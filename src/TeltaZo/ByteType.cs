/*
 * Record and value kinds of the binary format, as SerializeBinaryReader names them; the numbers
 * are BelleLio.BinaryFormat's RecordKind and ValueKind, which SerializeBinaryWriter writes.
 */
namespace TeltaZo
{
    internal enum ByteType : byte
    {
        NODE_START = 0,
        NODE_END = 1,
        NODE_NAME = 2,
        ATTRIBUTE = 3,
        CONTENT = 4,
        NAMED_CONTENT = 5,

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
