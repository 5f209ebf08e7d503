/*
 * Adds a settable sprite font to a HUD component.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace TD
{
    public interface IHUDLabel : IHUDComponent
    {
        SpriteFont Font { get; set; }
    }
}
