/*
 * Draws a single text string on the HUD using the font, position, color and scale kept by
 * AbstractHUDLabel.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;

namespace TD
{
    public class HUDLabel : AbstractHUDLabel
    {
        #region Fields

        /// <summary>
        /// Public and settable at any time. Width, Height and Draw read it afresh, so a change
        /// shows on the next frame.
        /// </summary>
        public string Value = string.Empty;

        #endregion // Fields

        #region Properties

        public string ValueAsString
        {
            get { return Value; }
        }

        public override float Width
        {
            // Measured from the font on every read and then scaled: text 40 pixels wide at a
            // Scale.X of 2 reports 80.
            get { return Font.MeasureString(ValueAsString).X * Scale.X; }
        }

        public override float Height
        {
            get { return Font.MeasureString(ValueAsString).Y * Scale.Y; }
        }

        #endregion // Properties

        #region Initialization

        public HUDLabel()
        {
        }

        public HUDLabel(string value)
        {
            Value = value;
        }

        #endregion // Initialization

        #region Drawing
        
        public override void Draw(SpriteBatch spriteBatch)
        {
            spriteBatch.DrawString(Font, ValueAsString, Position, Color, 0, Vector2.Zero, Scale, SpriteEffects.None, 0);
        }

        #endregion // Drawing

        #region Overrides

        public override string ToString()
        {
            return ValueAsString;
        }

        #endregion // Overrides
    }
}
