/*
 * Lists the seven tower types, from wall to teleport.
 */
namespace TD
{
    public enum TowerType
    {
        Wall,
        Gun,
        Freeze,
        Laser,
        Boost,
        Burn,
        Teleport
    }
}
