/*
 * Declares OnChanged, a parameterless notification method with no result.
 */
namespace TeltaZo
{
    public interface IOnFieldChanged
    {
        void OnChanged();
    }
}
