/*
 * Pairs a text label with a percent display, so the caption and its number are placed and sized as
 * one HUD element.
 */
using Microsoft.Xna.Framework;

namespace TD
{
    public class HUDLabelPercent : HUDPair<HUDLabel, HUDPercent>
    {
        /// <summary>
        /// Number of the percent.
        /// </summary>
        public int Number
        {
            get
            {
                // Number reads and writes the percent component's Value directly, so setting it
                // here is the same as setting Value.Value.
                return Value.Value;
            }
            set
            {
                Value.Value = value;
            }
        }

        public HUDLabelPercent()
        {

        }

        public HUDLabelPercent(string label)
        {
            Label.Value = label;
        }

        public HUDLabelPercent(string label, int value)
        {
            Label.Value = label;
            Value.Value = value;
        }
    }
}
