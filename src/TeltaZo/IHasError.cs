/*
 * Data field that reports through a read-only hasError flag whether it is in error.
 */
namespace TeltaZo
{
    public interface IHasError : IRWDataField
    {
        bool hasError { get; }
    }
}
