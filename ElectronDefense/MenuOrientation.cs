/*
 * Lists menu orientations: horizontal or vertical.
 */
namespace TD
{
    public enum MenuOrientation
    {
        Horizontal,
        Vertical
    }
}
