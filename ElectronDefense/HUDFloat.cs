/*
 * Shows a float as a row of three labels: a whole-number integer label, a dot label and a decimal
 * integer label.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using System;

namespace TD
{
    public class HUDFloat : CompositeHUDLabel
    {
        private float _value;
        protected HUDInteger _wholeNumber;
        protected HUDLabel _dot = new HUDLabel(".");
        protected HUDInteger _decimal;
        private int _decimalDigitCount;

        /// <summary>
        /// Write-only; passes the same flag to both integer labels.
        /// </summary>
        public bool Extend
        {
            set
            {
                _wholeNumber.Extend = value;
                _decimal.Extend = value;
            }
        }

        public float Value
        {
            get
            {
                return _value;
            }
            set
            {
                // Rounds to the decimal digit count, then splits the value. With one decimal
                // digit, 12.345 becomes 12.3, which gives a whole part of 12 and a decimal part of
                // round(0.3 × 10) = 3.
                _value = (float)Math.Round(value, _decimalDigitCount);
                float wholeNumberValue = (int)_value;
                _wholeNumber.Value = (int)wholeNumberValue;
                _decimal.Value = (int)Math.Round((_value - wholeNumberValue) * Math.Pow(10, _decimalDigitCount));
            }
        }

        /// <summary>
        /// Defaults to three whole digits and one decimal digit.
        /// </summary>
        public HUDFloat() : this(3, 1) { }

        public HUDFloat(int wholeDigitCount, int decimalDigitCount) 
        {
            _decimalDigitCount = decimalDigitCount;
            _wholeNumber = new HUDInteger(wholeDigitCount);
            _decimal = new HUDInteger(decimalDigitCount);
            Components.Add(_wholeNumber);
            Components.Add(_dot);
            Components.Add(_decimal);
        }
    }
}
