/*
 * Shows a non-negative integer on the HUD as a row of digit labels, with the least significant
 * digit in the last component. Setting Value first clears every digit, to 0 when Extend is on or
 * to blank otherwise, then writes the digits from the right.
 */
namespace TD
{
    using Microsoft.Xna.Framework;
    using Microsoft.Xna.Framework.Graphics;

    public class HUDInteger : CompositeHUDLabel
    {
        public bool Extend;
        int _value;

        public int Value
        {
            get
            {
                return _value;
            }
            set
            {
                _value = value;
                foreach (var digit in Components)
                {
                    if (Extend)
                    {
                        (digit as HUDDigit).Value = 0;
                    }
                    else
                    {
                        (digit as HUDDigit).ValueAsString = string.Empty;
                    }
                }
                // With four digits and value 42, Extend off shows blank, blank, 4, 2 and Extend on
                // shows 0, 0, 4, 2. Zero still shows one 0 in the last slot. Longer values keep
                // only their lowest digits, so 12345 shows 2345, and negative values write no
                // digits.
                int digitIndex = Components.Count - 1;
                if (value == 0)
                {
                    (Components[digitIndex] as HUDDigit).Value = 0;
                }
                else
                {
                    int remainingValue = value;
                    byte digitValue = 0;

                    for (; (remainingValue > 0) && (digitIndex >= 0); remainingValue /= 10)
                    {
                        digitValue = (byte)(remainingValue % 10);
                        (Components[digitIndex--] as HUDDigit).Value = digitValue;
                    }
                }
            }
        }

        /// <summary>
        /// Value writes into exactly the HUDDigit slots added here, four by default or digitCount
        /// in the other constructor.
        /// </summary>
        public HUDInteger()
            : base(4)
        {
            for (var i = 0; i < 4; i++)
            {
                Components.Add(new HUDDigit());
            }
        }
        public HUDInteger(int digitCount)
            : base(digitCount)
        {
            for (var i = 0; i < digitCount; i++)
            {
                Components.Add(new HUDDigit());
            }
        }
    }
}
