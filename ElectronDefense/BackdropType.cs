/*
 * Lists the two backdrop kinds: Shifting and Scrolling.
 */
namespace TD
{
    public enum BackdropType
    {
        Shifting,
        Scrolling
    }
}
