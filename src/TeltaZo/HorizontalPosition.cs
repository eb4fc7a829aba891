/*
 * Left, Center or Right placement; Left is zero and so the default value.
 */
namespace TeltaZo
{
    public enum HorizontalPosition
    {
        Left,
        Center,
        Right
    }
}
