/*
 * Exposes a read-only unit text and a decimal count for a numeric field.
 */
namespace TeltaZo
{
    public interface INumericField
    {
        string unit { get; }
        int decimalsCount { get; }
    }
}
