/*
 * Lists radial menu slots: center plus six around it, clockwise from top.
 */
namespace TD
{
    public enum RadialMenuPosition
    {
        Center,
        Top,
        TopRight,
        BottomRight,
        Bottom,
        BottomLeft,
        TopLeft
    }
}
