/*
 * Pairs a text label with a float value through HUDPair. Number reads and writes straight through
 * to the paired HUDFloat's Value, and the constructors fill in the label text and optionally the
 * starting number.
 */
using Microsoft.Xna.Framework;
using NortaZo.Core;
using NortaZo.Graphics;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Content;

namespace TD
{
    public class HUDLabelFloat : HUDPair<HUDLabel, HUDFloat>
    {
        #region Properties

        #region Public Properties
        public float Number
        {
            get
            {
                return Value.Value;
            }
            set
            {
                Value.Value=value;
            }
        }
        #endregion
        #endregion

        #region Constructors
        public HUDLabelFloat()
        {
        }

        public HUDLabelFloat(string label)
        {
            Label.Value=label;
        }

        public HUDLabelFloat(string label, float value)
        {
            Label.Value = label;
            Value.Value = value;
        }
        #endregion
    }
}
