/*
 * Draws a screen-space mouse cursor on top of a Shape and tracks the mouse in pixel coordinates.
 * Update polls the mouse each frame into two integer fields, and MousePosition turns them into a
 * vector. Render draws the base shape and then the cursor texture at that position. Create must
 * load the texture before it can be drawn; until then, and whenever diagnostics are off, only the
 * shape is drawn. ScreenToWorld projects a screen point onto the grid's z plane through the
 * camera.
 */
using System;
using Microsoft.Xna.Framework;
using NortaZo.Core;
using Microsoft.Xna.Framework.Storage;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using NortaZo.Graphics;
using NortaZo.HexGrid;

namespace TD
{
    public class SimpleCursor : Shape
    {
        private Vector2 _cursorPosition = new Vector2(0,0);
        /// <summary>
        /// The value lives on the game's player object rather than in this class, so it is shared
        /// with anything that reads it there.
        /// </summary>
        public float CursorSpeed
        {
            get
            {
                return TDGame.Instance.Player.CursorSpeed;
            }
            set
            {
                TDGame.Instance.Player.CursorSpeed = value;
            }
        }
        public Vector2 CursorPosition
        {
            get { return _cursorPosition; }
        }
        private Color _cursorColor = Color.Yellow;
        public Color CursorColor
        {
            get { return _cursorColor; }
            set { _cursorColor = value; }
        }
        private Texture2D _mouseCursorTexture;
        private SpriteFont _hudFont;
        private Vector2 _textureCenter;
        private int _mouseX;
        private int _mouseY;
        public Vector2 MousePosition
        {
            get { return new Vector2(_mouseX, _mouseY); }
        }
        private bool _visible = true;
        public bool Visible
        {
            get { return _visible; }
            set { _visible = value; }
        }

        /// <summary>
        /// The mouse fields start at the cursor position, (0, 0), until the first Update reads the
        /// real mouse.
        /// </summary>
        public SimpleCursor() : base(TDGame.Instance, TDGame.Instance.Camera)
        {
            _mouseX = (int)_cursorPosition.X;
            _mouseY = (int)_cursorPosition.Y;
        }

        public override void Create()
        {
            _mouseCursorTexture = GraphicsManager.Instance.Content.Load<Texture2D>("textures\\cursor2");
            _hudFont = GraphicsManager.Instance.Content.Load<SpriteFont>("fonts\\diagnostics");
            // A zero origin puts the texture's top-left corner at the mouse point, so the image
            // extends down and to the right of it.
            _textureCenter = new Vector2(0, 0);
        }

        public override void Render()
        {
            // A hidden cursor skips the base shape as well as the texture.
            if (!_visible) return;

            base.Render();
            // let's have our own cursor
            RenderMouseCursor();
        }

        public void RenderMouseCursor()
        {
            if (TDGame.Instance.ShowDiagnostics == false || _mouseCursorTexture == null)
            {
                return;
            }
            GraphicsManager.Instance.SpriteBatch.Draw(_mouseCursorTexture, MousePosition, null, Color.White, 0, _textureCenter, 1.0f, SpriteEffects.None, 0);
        }

        public override void Update(ref TimeSpan time, ref TimeSpan elapsedTime)
        {
            MouseState mouseState = Mouse.GetState();
            // The mouse is polled before base.Update, so this frame's position is already stored
            // when the base update runs.
            _mouseX = mouseState.X;
            _mouseY = mouseState.Y;
            base.Update(ref time, ref elapsedTime);
        }

        private void ScreenToWorld(ref Vector2 screenCoordinate, out Vector3 world)
        {
            world = Vector3.Zero;

            // this section computes the intersection of the mouse ray with the zplane
            Viewport viewport = GraphicsManager.Instance.GraphicsDevice.Viewport;
            Ray ray;
            _camera.CalculateCursorRay(ref screenCoordinate, ref viewport, out ray);
            // Intersects returns the distance t along the ray to the plane, or null when the ray
            // does not meet it.
            float? intersection = ray.Intersects(Grid.ZPlane);

            // When there is no hit, world keeps the Vector3.Zero set above.
            if (intersection != null) // then we actually hit the z plane
            {
                Vector3 rayIntersection = new Vector3();
                // The hit point is Position + Direction * t; for example, a ray from (0, 0, 10)
                // with direction (0, 0, -1) meets a plane at z = 0 at t = 10, giving (0, 0, 0).
                rayIntersection.X = ray.Position.X + ray.Direction.X * intersection.Value;
                rayIntersection.Y = ray.Position.Y + ray.Direction.Y * intersection.Value;
                rayIntersection.Z = ray.Position.Z + ray.Direction.Z * intersection.Value;
                world = rayIntersection;
            }
        }

        protected override void Dispose(bool all)
        {
            // This only drops references to the content-loaded assets; the ContentManager that
            // loaded them owns them, so nothing is disposed here.
            if (!_isDisposed)
            {
                if (_mouseCursorTexture != null)
                {
                    _mouseCursorTexture = null;
                }
                if (_hudFont != null)
                {
                    _hudFont = null;
                }
            }
            base.Dispose(all);
            // The flag is set after base.Dispose, so the guard above skips the clearing on repeat
            // calls.
            _isDisposed = true;
        }
    }
}
