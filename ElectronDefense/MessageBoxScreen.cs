using System;

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using NortaZo.Core;
using NortaZo.Graphics;

namespace TD
{

    /// <summary>
    /// A popup message box screen, used to display "are you sure?"
    /// confirmation messages.
    /// </summary>
    public class MessageBoxScreen : GameScreen
    {
        #region Constants

        private const string CONTENT_FONT = @"Fonts/hud_zorque_medium";
        private const string CONTENT_BACK = @"Textures/message_box_bg";
        private const string CONTENT_BUTTON_A = "Textures/button_a";
        private const string CONTENT_BUTTON_B = "Textures/button_b";
        private const string CONTENT_CURSOR = @"textures\cursor2";
        private const string YES = "Yes";
        private const string NO = "No";

        #endregion

        #region Fields

        TDGame _tdGame;
        string message;
        SpriteFont font;
        Texture2D _gradientTexture;
        Color _textColor = new Color(98, 194, 255);
        Color _buttonTextColor = new Color(76, 150, 197);
        StandardMenu _standardMenu;
        bool _useOkButton;

        #endregion

        #region Events

        public event EventHandler<PlayerIndexEventArgs> Accepted;
        public event EventHandler<PlayerIndexEventArgs> Cancelled;

        void OnAccepted(PlayerIndex playerIndex)
        {
            if (Accepted != null)
                Accepted(this, new PlayerIndexEventArgs(playerIndex));
        }

        void OnCancelled(PlayerIndex playerIndex)
        {
            if (Cancelled != null)
                Cancelled(this, new PlayerIndexEventArgs(playerIndex));
        }

        #endregion

        #region Initialization

        /// <summary>
        /// Constructor shows the "Yes" and "No" buttons.
        /// </summary>
        public MessageBoxScreen(string message, Cursor cursor)
            : this(message, cursor, false)
        {
        }


        /// <summary>
        /// Constructor lets the caller specify whether to show a single "OK"
        /// button instead of the "Yes" and "No" buttons.
        /// </summary>
        public MessageBoxScreen(string message, Cursor cursor, bool useOkButton)
            : base(TDGame.Instance.Camera)
        {
            this.message = message;

            IsPopup = true;

            // 0.2 s matches the menu FadeTime set in LoadContent, so the box and its buttons fade
            // together.
            TransitionOnTime = TimeSpan.FromSeconds(0.2);
            TransitionOffTime = TimeSpan.FromSeconds(0.2);
            _tdGame = TDGame.Instance;
            _useOkButton = useOkButton;
        }


        /// <summary>
        /// Loads graphics content for this screen. This uses the shared ContentManager
        /// of the GraphicsManager, so the content will remain loaded forever.
        /// Whenever a subsequent MessageBoxScreen tries to load this same content,
        /// it will just get back another reference to the already loaded data.
        /// </summary>
        public override void LoadContent()
        {
            font = GraphicsManager.Instance.Content.Load<SpriteFont>(CONTENT_FONT);
            _gradientTexture = GraphicsManager.Instance.Content.Load<Texture2D>(CONTENT_BACK);

            Viewport viewport = GraphicsManager.Instance.GraphicsDevice.Viewport;

            Vector2 viewportSize = Vector2.Zero;
            viewportSize.X = viewport.Width;
            viewportSize.Y = viewport.Height;

            // Centres the message. With a 1280x720 viewport and 400x40 text, textPosition is
            // (440,340).
            Vector2 textSize = font.MeasureString(message);

            Vector2 textPosition = Vector2.Zero;
            textPosition.X = (viewportSize.X - textSize.X) / 2f;
            textPosition.Y = (viewportSize.Y - textSize.Y) / 2f;

            Texture2D buttonATexture = GraphicsManager.Instance.Content.Load<Texture2D>(CONTENT_BUTTON_A);
            Texture2D buttonBTexture = GraphicsManager.Instance.Content.Load<Texture2D>(CONTENT_BUTTON_B);

            Vector2 position = Vector2.Zero;
            // This is textPosition scaled by 1.5, (660,510) in the example. It only seeds the
            // menu; each item below gets its own absolute position.
            position.X = textPosition.X + (textPosition.X / 2);
            position.Y = textPosition.Y + (textPosition.Y / 2);

            _standardMenu = new StandardMenu(ref position, MenuOrientation.Horizontal, MenuBackgroundType.Fixed);
            _standardMenu.FadeTime = TimeSpan.FromSeconds(.2);
            _standardMenu.Fade = true;
            _standardMenu.FadeIn(false);

            // Centre plus half the text size is the text's bottom-right corner. Adding half a line
            // puts the buttons below it: (840,400) in the example.
            position = (viewportSize + textSize) * .5f;
            position.Y += textSize.Y / 2;

            MenuItem item;
            if (_useOkButton)
            {
                // Buttons are laid out right to left, starting from the text's right edge. Each
                // label sits left of its icon, 2 px lower.
                position.X -= buttonATexture.Width;

                item = new MenuItem("OK", position, buttonATexture, null, buttonATexture, font, _buttonTextColor, _textColor);

                textPosition = position;
                // The label's right edge ends 2 px before the icon.
                textPosition.X -= font.MeasureString("OK").X + 2;
                textPosition.Y += 2;
                item.TextPosition = textPosition;

                _standardMenu.Items.Add(item);
            }
            else
            {
                position.X -= buttonATexture.Width;

                //Cancel Button
                MenuItem cancelItem = new MenuItem(NO, position, buttonBTexture, null, buttonBTexture, font, _buttonTextColor, _textColor);

                textPosition = position;
                textPosition.X -= font.MeasureString(NO).X + 2;
                textPosition.Y += 2;
                cancelItem.TextPosition = textPosition;

                // Undoes the label's 2 px drop so both buttons share a row. It then steps left
                // past the Yes icon plus a 20 px gap.
                position = textPosition;
                position.Y -= 2;
                position.X -= buttonBTexture.Width + 20;

                //Confirm Button
                item = new MenuItem(YES, position, buttonATexture, null, buttonATexture, font, _buttonTextColor, _textColor);

                textPosition = position;
                textPosition.X -= font.MeasureString(YES).X + 3;
                textPosition.Y += 2;
                item.TextPosition = textPosition;

                // No is added before Yes, so it comes first in Items even though it is drawn to
                // the right.
                _standardMenu.Items.Add(cancelItem);
                _standardMenu.Items.Add(item);
            }
        }


        #endregion

        #region Update and Draw


        public override void Update(GameTime gameTime, bool otherScreenHasFocus, bool coveredByOtherScreen)
        {
            // let menu update so it can fade
            TimeSpan totalTimeSpan = gameTime.TotalGameTime;
            TimeSpan elapsedTimeSpan = gameTime.ElapsedGameTime;

            // Runs every frame, even while not active, so the menu's fade keeps advancing during
            // screen transitions.
            _standardMenu.Update(ref totalTimeSpan, ref elapsedTimeSpan);

            // if we (the message box) are exiting and the menu isn't in fade out, start the fade out
            if (IsExiting && _standardMenu.Fading != Fading.Out)
                _standardMenu.FadeOut();

            // if we're the active screen, handle our own input
            if (ScreenState == ScreenState.Active)
                HandleInput();
            base.Update(gameTime, otherScreenHasFocus, coveredByOtherScreen);
        }

        void HandleInput()
        {
            // If A and B register on the same frame, A wins.
            if (XInputHelper.ActiveGamePad.APressed)
            {
                // Raise the accepted event, then exit the message box and take the press (the screens under it update next).
                OnAccepted(_tdGame.ActivePlayer.Value);

                ExitScreen(false);
                XInputHelper.Update(_tdGame);
            }
            else if (XInputHelper.ActiveGamePad.BPressed)
            {
                // Raise the cancelled event, then exit the message box and take the press (the screens under it update next).
                OnCancelled(_tdGame.ActivePlayer.Value);
                ExitScreen(false);
                XInputHelper.Update(_tdGame);
            }
        }


        #region Draw & Support Methods

        /// <summary>
        /// Draws the darkened backdrop, the message box, its text and its buttons.
        /// </summary>
        public override void Draw(GameTime gameTime)
        {
            // TransitionAlpha is a byte, so this is integer math. Fully shown, 255*3/4 gives 191.
            ScreenManager.FadeBackBufferToBlack(TransitionAlpha * 3 / 4);

            Viewport viewport = ScreenManager.GraphicsDevice.Viewport;
            Vector2 viewportSize = new Vector2(viewport.Width, viewport.Height);

            Vector2 textSize = font.MeasureString(message);

            Vector2 textPosition = (viewportSize - textSize) / 2;
            // The box extends 100 px past the text on every side. The 400x40 example gives
            // (340,240,600,240).
            Rectangle bkgndPosition = new Rectangle((int)textPosition.X - 100,
                (int)textPosition.Y - 100,
                (int)textSize.X + 200, (int)textSize.Y + 200);

            // The text and the box both take TransitionAlpha, so they fade with the screen.
            Color textColor = new Color(_textColor.R, _textColor.G, _textColor.B, TransitionAlpha);
            Color bkgndColor = Color.White;
            bkgndColor.A = TransitionAlpha;

            // Draw the message box text.
            GraphicsManager.Instance.SpriteBatch.Begin(SpriteBlendMode.AlphaBlend, SpriteSortMode.Deferred, SaveStateMode.None);

            GraphicsManager.Instance.SpriteBatch.Draw(_gradientTexture, bkgndPosition, bkgndColor);

            GraphicsManager.Instance.SpriteBatch.DrawString(font, message, textPosition, textColor);

            // Deferred sorting draws in call order, so the buttons land on top of the box and the
            // text.
            _standardMenu.Render();
            GraphicsManager.Instance.SpriteBatch.End();
        }

        #endregion

        #region Disposal

        protected override void Dispose(bool all)
        {
            base.Dispose(all);
            _isDisposed = true;
        }

        #endregion

        #endregion
    }
    
}
