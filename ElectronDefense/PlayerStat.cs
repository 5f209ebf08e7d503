/*
 * Holds the per-level values behind IPlayerData as plain auto-properties, and gives a copy
 * constructor that duplicates them one by one.
 */
namespace TD
{
    // One level's record for the player: cash, score, medal and upgrades.
    public class PlayerStat : IPlayerData
    {
        public int Cash { get; set; }
        public int Health { get; set; }
        public int Score { get; set; }
        public bool Medal { get; set; }

        public int DamageUpgrade { get; set; }
        public int RangeUpgrade { get; set; }
        public int SpeedUpgrade { get; set; }

        public int PayoutUpgrade { get; set; }
        public int CostUpgrade { get; set; }
        public bool SellUpgrade { get; set; }

        public PlayerStat()
        {
        }

        /// <summary>
        /// Copies each of the ten properties; a property added to the class must be added here too,
        /// or copies will leave it at its default.
        /// </summary>
        public PlayerStat(PlayerStat other)
        {
            Cash = other.Cash;
            Health = other.Health;
            Score = other.Score;
            Medal = other.Medal;
            DamageUpgrade = other.DamageUpgrade;
            RangeUpgrade = other.RangeUpgrade;
            SpeedUpgrade = other.SpeedUpgrade;
            PayoutUpgrade = other.PayoutUpgrade;
            CostUpgrade = other.CostUpgrade;
            SellUpgrade = other.SellUpgrade;
        }
    }
}
