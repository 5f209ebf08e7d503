/*
 * Draws a digit value as HUD text, storing it in a StringableDigit so it can be read or set either
 * as a byte or as a string, and sizes itself from the font's measurement of that string times
 * Scale.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace TD
{
    public class HUDDigit : AbstractHUDLabel
    {
        StringableDigit _digit = new StringableDigit();

        public byte Value
        {
            get { return _digit.Value; }
            set { _digit.Value = value; }
        }

        public string ValueAsString
        {
            get { return _digit.ValueAsString; }
            set { _digit.ValueAsString = value; }
        }

        /// <summary>
        /// Width and Height re-measure the current string on every read, so they follow changes to
        /// the value or scale without any cache.
        /// </summary>
        public override float Width
        {
            get
            {
                return Font.MeasureString(ValueAsString).X * Scale.X;
            }
        }

        public override float Height
        {
            get
            {
                return Font.MeasureString(ValueAsString).Y * Scale.Y;
            }
        }

        public override void Draw(SpriteBatch spriteBatch)
        {
            spriteBatch.DrawString(Font, ValueAsString, Position, Color, 0,
                Vector2.Zero, Scale, SpriteEffects.None, 0);
        }

        public override string ToString()
        {
            return ValueAsString;
        }
    }
}
