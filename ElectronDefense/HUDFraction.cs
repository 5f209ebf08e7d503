/*
 * Shows two integers separated by " / " as one composite label, with Numerator and Denominator
 * passing straight through to the integer parts.
 */
using Microsoft.Xna.Framework.Graphics;
using NortaZo.Core;
using NortaZo.Graphics;

namespace TD
{
    public class HUDFraction : CompositeHUDLabel
    {
        private HUDInteger _numerator = new HUDInteger(2);
        private HUDLabel _slash = new HUDLabel(" / ");
        private HUDInteger _denominator = new HUDInteger(2);
        public int Numerator
        {
            get { return _numerator.Value; }
            set { _numerator.Value = value; }
        }

        public int Denominator
        {
            get { return _denominator.Value; }
            set { _denominator.Value = value; }
        }

        public override float Width
        {
            // The width is the sum of the three parts, so part widths of 20, 15 and 20 give 55.
            get { return _numerator.Width + _slash.Width + _denominator.Width; }
        }

        public HUDFraction()
        {
            Components.Add(_numerator);
            Components.Add(_slash);
            Components.Add(_denominator);
        }
    }
}
