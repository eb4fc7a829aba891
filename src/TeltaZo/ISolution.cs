/*
 * Marker: ReflectUti's dumps show every member of a type that implements it.
 */
namespace TeltaZo
{
    public interface ISolution
    {
    }
}
