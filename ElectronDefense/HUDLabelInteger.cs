/*
 * Pairs a text label with an integer display; Number and the constructors write through to the
 * Label and Value parts inherited from HUDPair.
 */
using Microsoft.Xna.Framework;

namespace TD
{
    public class HUDLabelInteger : HUDPair<HUDLabel, HUDInteger>
    {
        /// <summary>
        /// Number shown as the value.
        /// </summary>
        public int Number
        {
            get
            {
                // Reads the integer part directly, so no copy of the number is kept here.
                return Value.Value;
            }
            set
            {
                Value.Value = value;
            }
        }

        public HUDLabelInteger()
        {

        }

        public HUDLabelInteger(string label)
        {
            Label.Value = label;
        }

        public HUDLabelInteger(string label, int value)
        {
            Label.Value = label;
            Value.Value = value;
        }
    }
}
