/*
 * Assign receives a T, so an implementer can take its values from another object.
 */
namespace TeltaZo
{
    public interface IAssignable<T>
    {
        void Assign(T o);
    }
}
