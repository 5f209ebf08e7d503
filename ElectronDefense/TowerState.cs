/*
 * Lists tower states: building, active, upgrading, selling and sold.
 */
namespace TD
{
    public enum TowerState
    {
        Building,
        Active,
        Upgrading,
        Selling,
        Sold
    }
}
