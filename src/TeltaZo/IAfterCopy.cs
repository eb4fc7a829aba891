/*
 * Hook with one OnAfterCopy method for implementers to run after copying.
 */
namespace TeltaZo
{
    public interface IAfterCopy
    {
        void OnAfterCopy();
    }
}
