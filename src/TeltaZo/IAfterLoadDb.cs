/*
 * Declares OnAfterLoad, a parameterless hook method with no return value.
 */
namespace TeltaZo
{
    public interface IAfterLoadDb
    {
        void OnAfterLoad();
    }
}
