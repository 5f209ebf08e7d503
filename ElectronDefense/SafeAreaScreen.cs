/*
 * Lets the player fit an on-screen rectangle to the visible display area with the gamepad, then
 * stores it in the player profile. The constructor loads four textures and centres the
 * instructions. It places the title 80 pixels above them, the buttons 80 pixels below them, and
 * the safe-area image at the viewport centre. Input is handled only while the screen is active.
 * The left stick moves the area's centre, and the right stick or the triggers scale it between
 * 0.75 and 1.25. A computes the rectangle, saves it and raises Accepted. B or Back raises
 * Cancelled. Both exit the screen, and Draw fades every texture with TransitionAlpha.
 */
using System;
using NortaZo.Graphics;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using NortaZo.Core;

namespace TD
{
    public class SafeAreaScreen : GameScreen
    {
        /// <summary>
        /// Pixels per second, multiplied by the stick value and elapsed seconds. A stick value of
        /// 1.0 over 0.5 s moves the area 17.5 pixels.
        /// </summary>
        private const float _moveSpeed = 35.0f;
        /// <summary>
        /// Scale change per second. Growing from 1.0 to the 1.25 maximum takes 0.25 / 0.08 ≈ 3.1 s.
        /// </summary>
        private const float _scaleSpeed = 0.08f;

        private Texture2D _title;
        private Texture2D _instructions;
        private Texture2D _buttons;
        private Texture2D _safeArea;

        private Vector2 _center;
        private Vector2 _titlePosition;
        private Vector2 _instructionsPosition;
        private Vector2 _buttonPosition;
        private Vector2 _safeAreaPosition;
        private float _scale = 1.0f;
        private const float _scaleMax = 1.25f;
        private const float _scaleMin = 0.75f;

        #region Events

        public event EventHandler<PlayerIndexEventArgs> Accepted;
        private void OnAccepted(PlayerIndex playerIndex)
        {
            if (Accepted != null)
                Accepted(this, new PlayerIndexEventArgs(playerIndex));
        }

        public event EventHandler<PlayerIndexEventArgs> Cancelled;
        private void OnCancelled(PlayerIndex playerIndex)
        {
            if (Cancelled != null)
                Cancelled(this, new PlayerIndexEventArgs(playerIndex));
        }

        #endregion

        public SafeAreaScreen()
            : base(TDGame.Instance.Camera)
        {
            GameState = GameState.ExcludeFromPause;

            // define safe area positions
            float w = (float)GraphicsManager.Instance.GraphicsDevice.Viewport.Width;
            float h = (float)GraphicsManager.Instance.GraphicsDevice.Viewport.Height;

            float centerX = w / 2;
            float centerY = h / 2;

            _title = GraphicsManager.Instance.Content.Load<Texture2D>(@"textures\safe area\safe_area_title");
            _instructions = GraphicsManager.Instance.Content.Load<Texture2D>(@"textures\safe area\safe_area_text");
            _buttons = GraphicsManager.Instance.Content.Load<Texture2D>(@"textures\safe area\safe_area_buttons");
            _safeArea = GraphicsManager.Instance.Content.Load<Texture2D>(@"textures\safe area\safe_area");

            _center = new Vector2(centerX, centerY);

            // Texture widths and heights are ints, so halving them truncates. A 301-pixel-wide
            // texture is offset by 150.
            _instructionsPosition = new Vector2(centerX - _instructions.Width / 2, centerY - _instructions.Height / 2);
            _titlePosition = new Vector2(centerX - _title.Width / 2, _instructionsPosition.Y - 80 - _title.Height);
            _buttonPosition = new Vector2(centerX - _buttons.Width / 2, _instructionsPosition.Y + _instructions.Height + 80);
            _safeAreaPosition = new Vector2(centerX - _safeArea.Width / 2, centerY - _safeArea.Height / 2);

            TransitionOnTime = System.TimeSpan.FromSeconds(0.2);
            TransitionOffTime = System.TimeSpan.FromSeconds(0.2);
        }

        public override void Update(GameTime gameTime, bool otherScreenHasFocus, bool coveredByOtherScreen)
        {
            if (ScreenState == ScreenState.Active)
            {
                HandleInput(gameTime);
            }

            base.Update(gameTime, otherScreenHasFocus, coveredByOtherScreen);
        }

        private void HandleInput(GameTime gameTime)
        {
            // move safe area up and down
            if (XInputHelper.ActiveGamePad.ThumbStickLeftY != 0)
            {
                // Subtracting means a positive stick Y moves the area toward the top of the
                // screen, where screen Y is smaller.
                _center.Y -= (float)gameTime.ElapsedGameTime.TotalSeconds * XInputHelper.ActiveGamePad.ThumbStickLeftY * _moveSpeed;
                // Only the centre is clamped to the viewport, so the scaled image's edges can
                // still extend past it.
                _center.Y = MathHelper.Clamp(_center.Y, 0, GraphicsManager.Instance.GraphicsDevice.Viewport.Height);

                // The top-left corner is rebuilt from the centre and the scaled size, because Draw
                // scales from a zero origin. For example, width 1000, scale 1.1 and centre X 640
                // give 640 - 550 = 90.
                _safeAreaPosition = new Vector2(_center.X - (_safeArea.Width * _scale) / 2, _center.Y - (_safeArea.Height * _scale) / 2);
            }
            // move safe area left and right
            else if (XInputHelper.ActiveGamePad.ThumbStickLeftX != 0)
            {
                _center.X += (float)gameTime.ElapsedGameTime.TotalSeconds * XInputHelper.ActiveGamePad.ThumbStickLeftX * _moveSpeed;
                _center.X = MathHelper.Clamp(_center.X, 0, GraphicsManager.Instance.GraphicsDevice.Viewport.Width);

                _safeAreaPosition = new Vector2(_center.X - (_safeArea.Width * _scale) / 2, _center.Y - (_safeArea.Height * _scale) / 2);
            }

            // grow safe area
            if (XInputHelper.ActiveGamePad.ThumbStickRightY > 0 || XInputHelper.ActiveGamePad.ThumbStickRightX > 0 || XInputHelper.ActiveGamePad.RightTrigger > 0)
            {
                _scale += (float)gameTime.ElapsedGameTime.TotalSeconds * _scaleSpeed;
                _scale = Math.Min(_scale, _scaleMax);

                _safeAreaPosition = new Vector2(_center.X - (_safeArea.Width * _scale) / 2, _center.Y - (_safeArea.Height * _scale) / 2);
            }
            // shrink safe area
            else if (XInputHelper.ActiveGamePad.ThumbStickRightY < 0 || XInputHelper.ActiveGamePad.ThumbStickRightX < 0 || XInputHelper.ActiveGamePad.LeftTrigger > 0)
            {
                _scale -= (float)gameTime.ElapsedGameTime.TotalSeconds * _scaleSpeed;
                _scale = Math.Max(_scale, _scaleMin);

                _safeAreaPosition = new Vector2(_center.X - (_safeArea.Width * _scale) / 2, _center.Y - (_safeArea.Height * _scale) / 2);
            }

            if (XInputHelper.ActiveGamePad.APressed)
            {
                // The saved rectangle matches the drawn image. For example, width 1000, scale 0.9
                // and centre X 640 give width 900, left 190 and right 1090, with fractions
                // truncated by the int casts.
                float width = _safeArea.Width * _scale;
                float height = _safeArea.Height * _scale;
                int left = (int)(_center.X - width / 2);
                int top = ((int)(_center.Y - height / 2));
                // The buffer insets only the top and bottom. At 0, the rectangle is exactly the
                // drawn image.
                int buffer = 0;

                // define the safe area
                TDGame.Instance.PlayerWrapper.Player.SafeAreaDefined = true;
                TDGame.Instance.PlayerWrapper.Player.SafeAreaTop = top + buffer;
                TDGame.Instance.PlayerWrapper.Player.SafeAreaBottom = top + (int)height - buffer;
                TDGame.Instance.PlayerWrapper.Player.SafeAreaLeft = left;
                TDGame.Instance.PlayerWrapper.Player.SafeAreaRight = left + (int)width;

                // save the safe area to disk
                TDGame.Instance.PlayerWrapper.Save();

                // Accepted is raised before ExitScreen, so handlers run while the screen is still
                // in place.
                OnAccepted(TDGame.Instance.ActivePlayer.Value);
                ExitScreen(true);
            }
            // This check is independent of the A branch above.
            if (XInputHelper.ActiveGamePad.BPressed || XInputHelper.ActiveGamePad.BackPressed)
            {
                OnCancelled(TDGame.Instance.ActivePlayer.Value);
                ExitScreen(true);
            }
        }

        public override void Draw(GameTime gameTime)
        {
            // Deferred mode draws in call order, so the safe-area image lands on top of the title,
            // instructions and buttons.
            GraphicsManager.Instance.SpriteBatch.Begin(SpriteBlendMode.AlphaBlend, SpriteSortMode.Deferred, SaveStateMode.None);

            // draw title, instructions and safe area
            GraphicsManager.Instance.SpriteBatch.Draw(_title, _titlePosition, new Color(Color.White, TransitionAlpha));
            GraphicsManager.Instance.SpriteBatch.Draw(_instructions, _instructionsPosition, new Color(Color.White, TransitionAlpha));
            GraphicsManager.Instance.SpriteBatch.Draw(_buttons, _buttonPosition, new Color(Color.White, TransitionAlpha));
            // Scaling about the zero origin grows the image from its top-left corner, which is why
            // every position update recomputes that corner from the centre.
            GraphicsManager.Instance.SpriteBatch.Draw(_safeArea, _safeAreaPosition, null, new Color(Color.White, TransitionAlpha), 0.0f, Vector2.Zero, _scale,
                SpriteEffects.None, 0.0f);

            GraphicsManager.Instance.SpriteBatch.End();
        }

        protected override void Dispose(bool all)
        {
            // Clears the instructions and buttons references. The guard limits this to the first
            // call.
            if (!_isDisposed)
            {
                if (_instructions != null)
                {
                    _instructions = null;
                }
                if (_buttons != null)
                {
                    _buttons = null;
                }
            }

            base.Dispose(all);
            _isDisposed = true;
        }
    }
}
