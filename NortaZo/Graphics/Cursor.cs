/*
 * A cursor shape bound to a game and camera. Create loads a cursor texture through the shared
 * GraphicsManager content manager. MousePosition exposes the stored mouse coordinates as a vector,
 * and Update defers entirely to Shape. Both render methods return without drawing anything.
 * Dispose drops the texture reference before handing off to the base class.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Storage;
using Microsoft.Xna.Framework.Input;
using NortaZo.Core;

namespace NortaZo.Graphics
{
    public class Cursor : Shape
    {
        #region Fields

        private Texture2D _mouseCursorTexture;
        private Vector2 _texturePosition = Vector2.Zero;

        protected int _mouseX;
        protected int _mouseY;

        public Vector2 CursorPosition = Vector2.Zero;
        public Vector2 MousePosition 
        { 
            get 
            {
                // A new Vector2 is built on every read, so changing the returned value never moves
                // _mouseX or _mouseY.
                return new Vector2(_mouseX, _mouseY);
            } 
        }

        public bool ShowMouseCursor;
        public bool Visible = true; 

        #endregion

        #region Constructor

        public Cursor(Game game, Camera camera)
            : base(game, camera)
        {

        }

        #endregion

        #region Drawing and Content Methods

        public override void Create()
        {
            // Needs the GraphicsManager singleton and its content manager to exist before Create
            // is called.
            _mouseCursorTexture = GraphicsManager.Instance.Content.Load<Texture2D>("textures\\cursor2");
        }
      
        public override void Render()
        {
            return;
        }

        public void RenderMouseCursor()
        {
            return;
        }


        #endregion

        #region IShape Methods and Properties

        public override void Update(ref TimeSpan time, ref TimeSpan elapsedTime)
        {
            base.Update(ref time, ref elapsedTime);
        }


        #endregion

        #region IDisposable

        protected override void Dispose(bool all)
        {
            if (!_isDisposed && _mouseCursorTexture != null)
            {
                _mouseCursorTexture = null;
            }

            base.Dispose(all);
            // Set after base.Dispose, so a repeated call skips the texture branch but still
            // reaches the base.
            _isDisposed = true;
        }

        #endregion
    }
}
