/*
 * Exposes a single modified flag that callers can both read and set.
 */
namespace TeltaZo
{
    public interface IHasModified
    {
        bool modified { get; set; }

    }
}
