/*
 * Nine positions on a three-by-three grid, listed row by row, with implicit values 0 to 8.
 */
namespace TeltaZo
{
    public enum Position
    {
        UpperLeft,
        UpperCenter,
        UpperRight,
        MiddleLeft,
        MiddleCenter,
        MiddleRight,
        BottomLeft,
        BottomCenter,
        BottomRight

    }
}
