/*
 * Lists None, Male and Female, with None as the zero default.
 */
namespace TeltaZo
{
    public enum Gender
    {
        None,
        Male,
        Female
    }
}
