/*
 * Declares what every HUD component exposes: anchor, position, read-only end position and size,
 * scale, color, drawing to a sprite batch, and shifting by integer offsets.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace TD
{
    public interface IHUDComponent
    {
        PositionAnchor PositionAnchor { get; set; }
        Vector2 Position { get; set; }
        Vector2 EndPosition { get; }
        float Width { get; }
        float Height { get; }
        Vector2 Scale { get; set; }
        Color Color { get; set; }
        void Draw(SpriteBatch spriteBatch);
        void AdjustPosition(int deltaX, int deltaY);
    }
}
