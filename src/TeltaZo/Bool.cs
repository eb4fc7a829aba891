/*
 * Three-valued flag with False, True and a separate Default; False is the zero value.
 */
namespace TeltaZo
{
    public enum Bool
    {
        False,
        True,
        Default
    }
}
