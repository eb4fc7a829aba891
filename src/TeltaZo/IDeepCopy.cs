/*
 * Marker: an object of this type is copied deeply by ReflectUti's copy.
 */
namespace TeltaZo
{
    public interface IDeepCopy
    {
    }
}
