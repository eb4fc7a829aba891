/*
 * Three vertical alignments from top to bottom, with implicit values 0 to 2.
 */
namespace TeltaZo
{
    public enum VerticalPosition
    {
        Top,
        Middle,
        Bottom
    }
}
