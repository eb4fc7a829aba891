/*
 * Typed Copy contract returning a T, declared separately from Clone.
 */
namespace TeltaZo
{
    public interface ICopyable<T>
    {
        T Copy();
    }
}
