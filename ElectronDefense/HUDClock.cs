/*
 * Lays out a clock readout from the base number display: setting Position centres the dot on the
 * given X and puts the whole-number part to its left and the decimal part to its right.
 */
using NortaZo.Graphics;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework;

namespace TD
{
    public class HUDClock : HUDFloat
    {
        public override Vector2 Position
        {
            get { return _position; }
            set
            {
                _position = value;
                _dot.Position = new Vector2(value.X - _dot.Width / 2.0f, value.Y);
                _wholeNumber.Position = new Vector2(_dot.Position.X - _wholeNumber.Width, value.Y);
                _decimal.Position = new Vector2(_dot.Position.X + _dot.Width, value.Y);
            }
        }

        public HUDClock() : base(2, 2) { }
    }
}
