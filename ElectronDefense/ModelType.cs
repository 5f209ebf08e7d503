/*
 * Lists model kinds: Nothing at 0, four bases by leg count, then gun, freeze, laser, burn,
 * teleport, boost and coin.
 */
namespace TD
{
    public enum ModelType
    {
        Nothing = 0,
        Base3Leg,
        Base4Leg,
        Base5Leg,
        Base6Leg,
        Gun,
        Freeze,
        Laser,
        Burn,
        Teleport,
        Boost,
        Coin
    }
}
