/*
 * One scrolling layer in the scene tree. It draws a texture at Position, which Update moves by
 * Velocity and wraps with a modulo so the value stays bounded. Render draws the texture and,
 * depending on the scroll direction, a second copy one texture-width away to fill the gap left
 * behind. Alpha tints every draw through a white colour whose alpha byte follows the Alpha value.
 */
using System;
using NortaZo.Core;
using NortaZo.Graphics;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Storage;
using Microsoft.Xna.Framework.Graphics;

namespace TD
{
    public class ScrollingBackground : HierarchicalSceneItem
    {
        private Texture2D _backgroundTexture;
        /// <summary>
        /// The texture size is cached by the BackgroundTexture setter. The screen size is captured
        /// once, at construction.
        /// </summary>
        private int _height, _width, _screenHeight, _screenWidth;
        private bool _visible = true;
        private float _alpha = 1.0f;
        private Color _alphaColor = Color.White;

        public bool Visible
        {
            get { return _visible; }
            set
            {
                _visible = value;
            }
        }
        /// <summary>
        /// A null value throws, because the setter reads Height and Width immediately.
        /// </summary>
        public Texture2D BackgroundTexture
        {
            get { return _backgroundTexture; }
            set
            {
                _backgroundTexture = value;
                _height = _backgroundTexture.Height;
                _width = _backgroundTexture.Width;
            }
        }

        /// <summary>
        /// Expected to be in the range 0 to 1. For example, 0.5 gives 255 * 0.5 = 127.5, which
        /// truncates to an alpha of 127.
        /// </summary>
        public float Alpha
        {
            get { return _alpha; }
            set
            {
                _alpha = value;
                _alphaColor.A = (byte)(255 * _alpha);
            }
        }

        /// <summary>
        /// The ref arguments are only read. Their X and Y are copied, and Z is forced to 0.
        /// </summary>
        public ScrollingBackground(ref Vector2 position, ref Vector2 velocity, Texture2D backgroundTexture)
            : base(TDGame.Instance.Camera)
        {

            _screenWidth = TDGame.Instance.GraphicsDevice.Viewport.Width;
            _screenHeight = TDGame.Instance.GraphicsDevice.Viewport.Height;
            Position.X = position.X;
            Position.Y = position.Y;
            Position.Z = 0;
            Velocity.X = velocity.X;
            Velocity.Y = velocity.Y;
            Velocity.Z = 0;
            BackgroundTexture = backgroundTexture;
        }

        /// <summary>
        /// Movement is velocity times elapsed seconds, so 30 px/s over 0.5 s moves 15 px. The wrap
        /// period is the larger of the texture width and the screen width: with 2048 and 1280, X =
        /// 2050 becomes 2. C# % keeps the dividend's sign, so negative positions stay between minus
        /// the period and 0.
        /// </summary>
        public override void Update(ref TimeSpan time, ref TimeSpan elapsedTime)
        {
            float dX = Velocity.X * (float)elapsedTime.TotalSeconds;
            float dY = Velocity.Y * (float)elapsedTime.TotalSeconds;

            Position.X += dX;
            Position.X = Position.X % Math.Max(_width, _screenWidth);
            Position.Y += dY;
            Position.Y = Position.Y % Math.Max(_height, _screenHeight);
        }

        public override void Render()
        {
            if(!_visible)
            {
                return;
            }
            
            Vector2 position = Vector2.Zero;
            position.X = Position.X;
            position.Y = Position.Y;
            //This renders the background
            NortaZo.Graphics.GraphicsManager.Instance.SpriteBatch.Draw(_backgroundTexture, position, _alphaColor);
            // When moving right with the left edge past 0, a gap opens on the left. For example, X
            // = 300 with width 2048 draws a copy at -1748, which covers 0 to 300.
            if (Velocity.X > 0 && Position.X > 0)
            {
                position.X -= _width;
                NortaZo.Graphics.GraphicsManager.Instance.SpriteBatch.Draw(_backgroundTexture, position, _alphaColor);
            }
            // When moving left with the right edge inside the screen, a copy is drawn to the
            // right. For example, X = -900, width 2048 and screen 1280 give a right edge of 1148,
            // so a copy is drawn at 1148.
            if (Velocity.X < 0 && (Position.X + _width) < _screenWidth)
            {
                position.X += _width;
                NortaZo.Graphics.GraphicsManager.Instance.SpriteBatch.Draw(_backgroundTexture, position, _alphaColor);
            }
        }

        /// <summary>
        /// Only drops the texture reference. The texture itself is not disposed here.
        /// </summary>
        protected override void Dispose(bool all)
        {
            if (!_isDisposed)
            {
                if (_backgroundTexture != null)
                {
                    _backgroundTexture = null;
                }
            }
            base.Dispose(all);
            _isDisposed = true;
        }
    }
}
