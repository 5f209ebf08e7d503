/*
 * Lists input modes: build, nothing, selected and sell.
 */
namespace TD
{
    public enum InputMode
    {
        Build,
        Nothing,
        Selected,
        Sell
    }
}
