/*
 * Lists menu background types: individual or fixed.
 */
namespace TD
{
    public enum MenuBackgroundType
    {
        Individual, Fixed
    }
}
