/*
 * Shows a popup with a controls image and a button legend over the game screens, dimming whatever
 * is drawn beneath it. The constructor loads both textures and fixes their positions once from the
 * viewport and the safe area. Update polls input only while the screen is active, and Draw fades
 * both images with TransitionAlpha so they follow the 0.2 second transitions.
 */
#region Using Statements
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using NortaZo.Graphics;
using NortaZo.Core;
#endregion

namespace TD
{
    /// <summary>
    /// The help screen is brought up over the in-game screens. It is
    /// a semi-transparent screen that, for now at least, simply renders text
    /// in the center of the screen. The game behind it does not update, thus
    /// pausing the game.
    /// </summary>
    public class ControlsScreen : GameScreen
    {
        #region Initialization
        #region Fields (5)

        Texture2D _controls;
        Texture2D _buttons;
        Vector2 _controlsPosition;
        Vector2 _buttonPosition;
        #endregion


        #region Constructors (1)


        /// <summary>
        /// Constructor.
        /// </summary>
        public ControlsScreen()
            : base(TDGame.Instance.Camera)
        {
            IsPopup = true;

            float width = GraphicsManager.Instance.GraphicsDevice.Viewport.Width;
            float height =
                GraphicsManager.Instance.GraphicsDevice.Viewport.Height;
            float centerX = width / 2.0f;
            float centerY = height / 2.0f;

            _controls = GraphicsManager.Instance.Content.Load<Texture2D>("textures\\controls");
            _buttons = GraphicsManager.Instance.Content.Load<Texture2D>("textures\\controls_buttons");

            // Centers the controls image and raises it 20 pixels. For example, a 1280x720 viewport
            // and an 800x400 image give X = 640 - 400 = 240 and Y = 360 - 200 - 20 = 140.
            _controlsPosition = new Vector2(centerX - (_controls.Width / 2),
                                    centerY - (_controls.Height / 2) -20);

            // Pins the button legend to the bottom-right corner of the safe area, with a 10 pixel
            // margin on both sides.
            _buttonPosition = new Vector2((TDGame.Instance.SafeArea.Right) - _buttons.Width-10,
                                        TDGame.Instance.SafeArea.Bottom - _buttons.Height - 10);

            TransitionOnTime = TimeSpan.FromSeconds(0.2);
            TransitionOffTime = TimeSpan.FromSeconds(0.2);
        }


        #endregion
        #endregion
        #region Update and Draw
        #region Methods (3)


        /// <summary>
        /// Updates the menu.
        /// </summary>
        public override void Update(GameTime gameTime, bool otherScreenHasFocus,
                                                       bool coveredByOtherScreen)
        {
            // Update the menu.
            if (ScreenState == ScreenState.Active)
                HandleInput();

            base.Update(gameTime, otherScreenHasFocus, coveredByOtherScreen);
        }

        void HandleInput()
        {
            // Any of A, B or Back closes the popup, and each of them counts as acceptance.
            if (XInputHelper.ActiveGamePad.APressed ||
                XInputHelper.ActiveGamePad.BPressed ||
                XInputHelper.ActiveGamePad.BackPressed)
            {
                // Accepted is raised before ExitScreen, so handlers run while this screen is still
                // on the stack.
                OnAccepted(TDGame.Instance.ActivePlayer.Value);
                ExitScreen(false);
            }
        }


        /// <summary>
        /// Draws the help screen.
        /// </summary>
        public override void Draw(GameTime gameTime)
        {
            // Darken down any other screens that were drawn beneath the popup.
            ScreenManager.FadeBackBufferToBlack(TransitionAlpha * 3 / 4);

            // Both textures are tinted white with TransitionAlpha as alpha, so they fade in and
            // out together with the backdrop.
            GraphicsManager.Instance.SpriteBatch.Begin(SpriteBlendMode.AlphaBlend);
            
            GraphicsManager.Instance.SpriteBatch.Draw(_controls, _controlsPosition, new Color(Color.White, TransitionAlpha));
            GraphicsManager.Instance.SpriteBatch.Draw(_buttons, _buttonPosition, new Color(Color.White, TransitionAlpha));

            GraphicsManager.Instance.SpriteBatch.End();
        }


        #endregion
        #endregion
        #region Public Methods and Events (5)
        /// <summary>
        /// Only drops the texture references and does not dispose the textures, which came from the
        /// shared content manager. The base class is called even when this screen is already
        /// disposed.
        /// </summary>
        protected override void Dispose(bool all)
        {
            if (!_isDisposed)
            {
                if (_controls != null)
                {
                    _controls = null;
                }
                if (_buttons != null)
                {
                    _buttons = null;
                }
            }
            base.Dispose(all);
            _isDisposed = true;
        }
        /// <summary>
        /// Raised with the active player when the popup is dismissed from HandleInput.
        /// </summary>
        public event EventHandler<PlayerIndexEventArgs> Accepted;

        /// <summary>
        /// The null check skips raising the event when no handler is subscribed.
        /// </summary>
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


    }
}
