using System;
using Microsoft.Xna.Framework;

namespace TD
{
    /// <summary>
    /// Base class for a HUDLabelValue. The Label and Value can be
    /// HUD components of any type, however, they must implement
    /// their respective interfaces.
    /// </summary>
    /// <typeparam name="K">Type of label.</typeparam>
    /// <typeparam name="V">Type of value.</typeparam>
    public abstract class HUDPair<K, V> : CompositeHUDLabel, IHUDLabelValue
        where K : IHUDLabel, new() where V : IHUDLabel, new()
    {
        /// <summary>
        /// Label of the component.
        /// </summary>
        public K Label;

        /// <summary>
        /// Value of the component.
        /// </summary>
        public V Value;

        /// <summary>
        /// Offset of the value relative to the label.
        /// </summary>
        public float ValueOffset { get; set; }

        /// <summary>
        /// Overrides the base position by repositioning the 
        /// label and the value.
        /// </summary>
        public override Vector2 Position
        {
            get { return base.Position; }
            set 
            { 
                // Set the base first, because the label and value positions below are read back
                // from Position.
                base.Position = value;
                Label.Position = Position;
                // ValueOffset is in unscaled units and is multiplied by Scale.X. For example, X
                // 10, label width 40, offset 5 and scale 2 put the value at X 60.
                Value.Position = new Vector2(Position.X + Label.Width + 
                    ValueOffset * Scale.X, Position.Y);
            }
        }

        /// <summary>
        /// Overrides to include the offset.
        /// </summary>
        public override float Width
        {
            // Adds the same scaled gap that Position leaves between the label and the value.
            get { return base.Width + ValueOffset * Scale.X; }
        }

        /// <summary>
        /// Creates a new HUDPair instance.
        /// </summary>
        public HUDPair()
        {
            Label = new K();
            Value = new V();
            // Both parts go into Components so the composite base handles them together.
            Components.Add(Label);
            Components.Add(Value);
        }

        /// <summary>
        /// Creates a new HUDPair instance.
        /// </summary>
        public HUDPair(K label, V value)
        {
            // The given instances are stored as they are.
            Label = label;
            Value = value;
            Components.Add(Label);
            Components.Add(Value);
        }
        #region IHUDLabelValue Members

        /// <summary>
        /// These explicit members expose the typed fields through the non-generic interface.
        /// </summary>
        IHUDComponent IHUDLabelValue.Label
        {
            get { return Label; }
        }

        IHUDComponent IHUDLabelValue.Value
        {
            get { return Value; }
        }

        float IHUDLabelValue.ValueOffset
        {
            get
            {
                return ValueOffset;
            }
            set
            {
                ValueOffset = value;
            }
        }
        #endregion
    }
}
