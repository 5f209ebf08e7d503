/*
 * Adds a virtual, settable font to the anchored HUD component base.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace TD
{
    public abstract class AbstractHUDLabel : AbstractHUDComponent, IHUDLabel
    {
        public virtual SpriteFont Font { get; set; }
    }
}
