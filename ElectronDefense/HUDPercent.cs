/*
 * Composes a percentage readout from a HUDInteger followed by a "%" label. Value reads and writes
 * the integer part, and the default width is three digits.
 */
namespace TD
{
    public class HUDPercent : CompositeHUDLabel
    {
        private HUDInteger _value;
        private HUDLabel _percent;

        public int Value
        {
            get { return _value.Value; }
            set { _value.Value = value; }
        }

        public HUDPercent()
            : this( 3 )
        {
        }

        public HUDPercent( int digitCount )
        {
            _value = new HUDInteger( digitCount );
            _percent = new HUDLabel( "%" );

            Components.Add( _value );
            Components.Add( _percent );
        }
    }
}
