/*
 * Draws one texture as a HUD element and reports its size as the texture's pixel size times Scale,
 * so layout code can place it.
 */
using NortaZo.Core;
using NortaZo.Graphics;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework;

namespace TD
{
    public class HUDIcon : AbstractHUDComponent
    {
        private Texture2D _texture;
        public Texture2D Texture
        {
            get { return _texture; }
            set { _texture = value; }
        }
        /// <summary>
        /// Width and Height read the texture, so Texture must be set before layout when the
        /// parameterless constructor is used.
        /// </summary>
        public override float Width
        {
            get { return _texture.Width*Scale.X; }
        }

        public override float Height
        {
            get { return _texture.Height*Scale.Y; }
        }

        public HUDIcon() : base() { }
        public HUDIcon(Texture2D texture) : base()
        {
            _texture = texture;
        }

        public override void Draw(SpriteBatch spriteBatch)
        {
            spriteBatch.Draw(_texture, Position, null, Color, 0f, Vector2.Zero, Scale, SpriteEffects.None, 0f);
        }
    }
}
