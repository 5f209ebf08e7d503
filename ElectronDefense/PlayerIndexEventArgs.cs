using System;


using Microsoft.Xna.Framework;


namespace TD
{
    /// <summary>
    /// Custom event argument which includes the index of the player who
    /// triggered the event. This is used by the MessageBoxScreen events.
    /// </summary>
    public class PlayerIndexEventArgs : EventArgs
    {
        #region Fields

        /// <summary>
        /// Assigned only in the constructor and exposed without a setter, so every handler sees the
        /// index the event was raised with.
        /// </summary>
        PlayerIndex playerIndex;

        #endregion

        #region Initialization

        /// <summary>
        /// The index is stored as given, with no range check.
        /// </summary>
        public PlayerIndexEventArgs(PlayerIndex playerIndex)
        {
            this.playerIndex = playerIndex;
        }


        #endregion

        #region Properties


        /// <summary>
        /// Gets the index of the player who triggered this event.
        /// </summary>
        public PlayerIndex PlayerIndex
        {
            get { return playerIndex; }
        }


        #endregion
    }
}
