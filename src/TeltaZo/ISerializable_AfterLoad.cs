/*
 * Declares one parameterless void hook, OnAfterLoad, for implementers to supply.
 */
namespace TeltaZo
{
    public interface ISerializable_AfterLoad
    {
        void OnAfterLoad();
    }
}
