/*
 * Lists popup directions: the four sides plus None.
 */
namespace TD
{
    public enum PopupDirection
    {
        Top, Right, Bottom, Left, None
    }
}
