/*
 * A shape for creeps that carries an alpha (default 1) and a colour (default gray) for other code
 * to read or set; creating it builds nothing, and rendering and disposal defer to the base Shape.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using NortaZo.Core;

namespace TD
{
    class CreepShape : Shape
    {
        private static Color white = Color.White;
        private float _alpha = 1;
        public float Alpha
        {
            get
            {
                return _alpha;
            }
            set
            {
                _alpha = value;
            }
        }

        private Color _color = Color.Gray;
        public Color Color
        {
            get
            {
                return _color;
            }
            set
            {
                _color = value;
            }
        }


        public CreepShape()
            : base(TDGame.Instance, TDGame.Instance.Camera)
        {
        }

        public override void Create()
        {
        }

        public override void Render()
        {            
            base.Render();
        }



        protected override void Dispose(bool all)
        {
            // The disposed flag is set only after the base class has run its disposal.
            base.Dispose(all);
            _isDisposed = true;
        }
    }
}
