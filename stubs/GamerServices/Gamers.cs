// Stands in for Xbox Live gamers (Microsoft.Xna.Framework.GamerServices). No sign-in service exists here,
// so SignedInGamers stays empty and its PlayerIndex indexer answers null.
using System.Collections.Generic;

namespace Microsoft.Xna.Framework.GamerServices
{
    public enum GamerPresenceMode
    {
        AtMenu,
        AtMenus,
        GameScreen,
        InGameplayMenus,
        Level,
        Playing,
    }

    public sealed class GamerPresence
    {
        public GamerPresenceMode PresenceMode { get; set; }

        public int PresenceValue { get; set; }
    }

    public abstract class Gamer
    {
        public static SignedInGamerCollection SignedInGamers { get; } = new SignedInGamerCollection();

        /// <summary>
        /// Never set in this stub, so always null; XNA gives the gamer's tag.
        /// </summary>
        public string Gamertag { get; }
    }

    public sealed class SignedInGamer : Gamer
    {
        public PlayerIndex PlayerIndex { get; }

        public bool IsSignedInToLive { get; }

        public GamerPresence Presence { get; } = new GamerPresence();
    }

    public sealed class SignedInGamerCollection : List<SignedInGamer>
    {
        /// <summary>The gamer signed in on that controller, or null.</summary>
        public SignedInGamer this[PlayerIndex index]
        {
            get { return Find(gamer => gamer.PlayerIndex == index); }
        }
    }
}
