/*
 * Declares a player's cash, health and score, integer damage, range, speed, payout and cost
 * upgrades, and a sell upgrade flag.
 */
using Microsoft.Xna.Framework.Storage;

namespace TD
{
    public interface IPlayerData
    {
        int Cash { get; set; }
        int Health { get; set; }
        int Score { get; set; }

        int DamageUpgrade { get; set; }
        int RangeUpgrade { get; set; }
        int SpeedUpgrade { get; set; }

        int PayoutUpgrade { get; set; }
        int CostUpgrade { get; set; }
        bool SellUpgrade { get; set; }
    }
}
