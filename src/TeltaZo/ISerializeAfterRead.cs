/*
 * Declares one parameterless void hook, OnAfterRead, for implementers to supply.
 */
namespace TeltaZo
{
    public interface ISerializeAfterRead
    {
        void OnAfterRead();
    }
}
