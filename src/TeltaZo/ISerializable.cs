/*
 * Lets an object write and read itself through serializer writer and reader.
 */
namespace TeltaZo
{
    public interface ISerializable
    {
        void Write(ISerializerWriter writer);
        void Read(ISerializerReader reader);
    }
}
