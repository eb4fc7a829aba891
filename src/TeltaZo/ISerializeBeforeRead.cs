/*
 * Declares one parameterless void hook, OnBeforeRead, for implementers to supply.
 */
namespace TeltaZo
{
    public interface ISerializeBeforeRead
    {
        void OnBeforeRead();
    }
}
