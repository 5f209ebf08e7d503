/*
 * Lists anchor points for positioning: left, center and right.
 */
namespace TD
{
    public enum PositionAnchor
    {
        Left, Center, Right
    }
}
