/*
 * Names fade directions: none, out and in, in that order.
 */
namespace TD
{
    public enum FadeDirection
    {
        None,
        Out,
        In
    }
}
