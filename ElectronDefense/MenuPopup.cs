/*
 * Base menu popup that draws one background texture at an absolute position, or at an offset from
 * a parent menu item. When flicker is on, Update recalculates a pulsing alpha from the game time,
 * and Render multiplies the caller's alpha by it. Subclasses override Render, call the base first
 * for the background, then draw their own content over it. Dispose drops the background reference
 * and marks the popup disposed.
 */
using System;
using NortaZo.HexGrid;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using NortaZo.Graphics;
using NortaZo.Core;

namespace TD
{
    public class MenuPopup : IDisposable
    {
        public Vector2 Position
        {
            get { return _position; }
            set { _position = value; }
        }
        public PositionType PositionType
        {
            get { return _positionType; }
            set { _positionType = value; }
        }
        public Texture2D Background
        {
            get { return _background; }
            set { _background = value; }
        }
        /// <summary>
        /// Setting this resets the pulse to full opacity, so turning flicker back on starts at 1
        /// until the next Update.
        /// </summary>
        public bool Flicker
        {
            get { return _flicker; }
            set { _flicker = value; _alpha = 1f; }
        }
        public bool Visible
        {
            get { return _visible; }
            set { _visible = value; }
        }

        private MenuItem _parentItem;
        private bool _isDisposed;

        private PositionType _positionType;
        private Texture2D _background;
        private bool _flicker;
        /// <summary>
        /// This defaults to false, so a new popup draws nothing until Visible is set.
        /// </summary>
        private bool _visible;
        private Vector2 _position = Vector2.Zero;
        private float _alpha = 1.0f;

        public MenuPopup( Vector2 position )
        {
            _position = position;
        }

        public MenuPopup( PositionType positionType, MenuItem menuItem, Vector2 position, Texture2D background, bool flicker )
        {
            _positionType = positionType;
            _parentItem = menuItem;
            _position = position;
            _background = background;
            _flicker = flicker;
        }

        /// <summary>
        /// The name is relative to textures\menu, and the texture is loaded through the shared
        /// content manager.
        /// </summary>
        public MenuPopup( PositionType positionType, MenuItem menuItem, Vector2 position, string background, bool flicker )
        {
            _positionType = positionType;
            _parentItem = menuItem;
            _position = position;
            _flicker = flicker;

            _background = GraphicsManager.Instance.Content.Load<Texture2D>( "textures\\menu\\" + background );
        }

        public virtual void Update( ref TimeSpan time, ref TimeSpan elapsedTime )
        {
            // 0.2·sin(1.5t) + 0.8 keeps alpha between 0.6 and 1.0, with a period of 2π/1.5, about
            // 4.19 seconds.
            if( _flicker && _visible )
                _alpha = 0.2f * (float) Math.Sin( time.TotalSeconds * 1.5 ) + 0.8f;
        }

        public void Render()
        {
            this.Render( 1.0f );
        }

        public virtual void Render( float alpha )
        {
            if( !Visible ) return;

            // The pulse scales the caller's alpha, so a popup fading in at 0.5 while the pulse is
            // at 0.6 draws at 0.3.
            if( _flicker ) alpha *= _alpha;

            Color color = Color.White;
            if( alpha < 1.0f )
                color = new Color( color, alpha );

            Vector2 position = _position;
            // Relative positioning with no parent item falls back to the stored position.
            if( _positionType == PositionType.Relative && _parentItem != null )
            {
                position.X = _parentItem.Position.X + _position.X;
                position.Y = _parentItem.Position.Y + _position.Y;
            }

            GraphicsManager.Instance.SpriteBatch.Draw( _background, position, color );
        }

        /// <summary>
        /// Only clears the reference and does not call Dispose on the texture. The flag is set
        /// whether or not a background existed.
        /// </summary>
        protected virtual void Dispose( bool all )
        {
            if( ( !_isDisposed ) && ( _background != null ) )
            {
                _background = null;
            }

            _isDisposed = true;
        }

        #region IDisposable Members

        /// <summary>
        /// Runs the virtual overload, so subclass cleanup runs before this class sets its flag.
        /// </summary>
        public void Dispose()
        {
            this.Dispose( true );
            GC.SuppressFinalize( this );
        }

        #endregion
    }
}
