#region File Description
//-----------------------------------------------------------------------------
// LevelInfo
//
// Description: Stores starting cash, health, and target bank for each level.
//-----------------------------------------------------------------------------
#endregion

namespace TD
{
    /// <summary>
    /// Plain value holder for per-level starting values. Each constructor assigns every field, as
    /// struct constructors must.
    /// </summary>
    public struct LevelInfo
    {
        #region Fields

        public string LevelName;

        public int StartingCash;
        public int StartingHealth;
        public int TargetBank;
        
        #endregion

        #region Initialization

        public LevelInfo(string levelName)
        {
            LevelName = levelName;

            StartingCash = 0;
            StartingHealth = 0;
            TargetBank = 0;
        }

        public LevelInfo(int startingCash)
        {
            LevelName = string.Empty;

            StartingCash = startingCash;
            StartingHealth = 0;
            TargetBank = 0;
        }

        /// <summary>
        /// Maps payout to StartingCash and score to TargetBank, and leaves StartingHealth at 0. A
        /// call with one string or one int binds to the constructors above, and new LevelInfo()
        /// gives the zeroed default with a null LevelName.
        /// </summary>
        public LevelInfo(string levelName = "", int score = 0, int highScore = 0, int payout = 0)
        {
            LevelName = levelName;

            StartingCash = payout;
            StartingHealth = 0;
            TargetBank = score;
        }

        #endregion
    }
}
