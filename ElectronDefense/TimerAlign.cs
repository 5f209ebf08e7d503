/*
 * Lists timer alignments: left, right, top and bottom.
 */
namespace TD
{
    public enum TimerAlign
    {
        Left,
        Right,
        Top,
        Bottom
    }
}
