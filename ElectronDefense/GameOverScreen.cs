/*
 * Shows a popup game-over panel over the in-game screen, with a two-item menu: Retry Level and
 * Main Menu. The constructor takes the level's cursor from the parent screen. LoadContent centers
 * the panel, the title image and the menu on the viewport. Update runs the menu each frame and
 * turns a chosen item into a GameState change. Draw fades the panel in and out along with the
 * screen transition. The grid cursor stays frozen while this screen updates and is released only
 * when an item is chosen.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Graphics;
using NortaZo.Core;
using NortaZo.Graphics;

namespace TD
{
    public class GameOverScreen : GameScreen
    {
        #region Properties
        #region Fields
        /// <summary>
        /// Background Image
        /// </summary>
        private Texture2D _background;
        private Texture2D _gameOver;
        private GameCursor _cursor;
        private float _height;
        private float _width;
        private float _centerY;
        private float _centerX;
        private Vector2 _backgroundPosition;
        private Vector2 _gameOverPosition;
        private StandardMenu _mainMenu;
        #endregion
        #endregion

        #region Constructors
        /// <summary>
        /// The parent must be an InGameScreen; with any other screen the cast yields null and
        /// reading Level throws.
        /// </summary>
        public GameOverScreen(GameScreen parentScreen)
            : base(TDGame.Instance.Camera)//default to InGameScreen camera
        {
            //shut off buddy request thing when pausing game
            foreach (SignedInGamer gamer in SignedInGamer.SignedInGamers)
            {
                // Sets each signed-in gamer's presence to AtMenus while the game-over panel is up.
                gamer.Presence.PresenceMode = GamerPresenceMode.AtMenus;
            }
            _parent = parentScreen;
            _cursor = (parentScreen as InGameScreen).Level.Cursor;
            TransitionOnTime = TimeSpan.FromMilliseconds(500);
            TransitionOffTime = TimeSpan.FromSeconds(1);
            IsPopup = true;
        }
        #endregion

        #region Methods
        #region Protected Methods

        #region GameScreen Specific
        /// <summary>
        /// Loads the game over screen content
        /// </summary>
        public override void LoadContent()
        {
            base.LoadContent();

            // Viewport size is cached here and every position below comes from its center. For
            // example, a 1280 by 720 viewport gives a center of (640, 360).
            _width = GraphicsManager.Instance.GraphicsDevice.Viewport.Width;
            _height = GraphicsManager.Instance.GraphicsDevice.Viewport.Height;
            _centerX = _width / 2;
            _centerY = _height / 2;

            _background = GraphicsManager.Instance.Content.Load<Texture2D>(@"textures\level_summary_bg");
            _gameOver = GraphicsManager.Instance.Content.Load<Texture2D>(@"textures\game_over");
            // Centers the background on the viewport. Continuing the example, an 800 pixel wide
            // texture lands at x = 640 - 400 = 240; the halving is integer division, so an odd
            // width drops half a pixel.
            _backgroundPosition.X = _centerX - (_background.Width / 2);
            _backgroundPosition.Y = (_centerY - (_background.Height / 2));
            _gameOverPosition.X = _centerX - (_gameOver.Width / 2);
            // The title is centered across the screen but sits a fixed 85 pixels above the
            // vertical center; the menu anchor sits 70 pixels below it.
            _gameOverPosition.Y = _centerY - 85;

            Texture2D _menuBackground = GraphicsManager.Instance.Content.Load<Texture2D>(@"textures\menu\menu_item_background");
            Texture2D _menuHighlight = GraphicsManager.Instance.Content.Load<Texture2D>(@"textures\menu\menu_item_highlight");
            SpriteFont _font = GraphicsManager.Instance.Content.Load<SpriteFont>(@"fonts\hud_zorque_large");
            Vector2 _location = Vector2.Zero;
            _location.X = _centerX;
            _location.Y = _centerY + 70;

            // RGB tints for items in their normal and highlighted states.
            Color _itemBackground = new Color(0, 155, 255);
            Color _itemHighlight = new Color(139, 210, 255);
            _mainMenu = new StandardMenu(ref _location, MenuOrientation.Vertical, MenuBackgroundType.Individual);
            _mainMenu.Items.Add(new MenuItem("Retry Level", Vector2.Zero, _menuBackground, _menuHighlight, null, _font, _itemBackground, _itemHighlight));
            _mainMenu.Items.Add(new MenuItem("Main Menu", Vector2.Zero, _menuBackground, _menuHighlight, null, _font, _itemBackground, _itemHighlight));

            Vector2 padding = Vector2.Zero;
            padding.X = 0;
            // Works out to 2 pixels of vertical gap between items.
            padding.Y = 8*.25f;
            _mainMenu.CenterItems(ref _location, 0, ref padding);
            // Highlights whatever ActiveItem was, then makes the first item active and highlighted
            // too, so the menu opens on Retry Level.
            _mainMenu.ActiveItem.Highlighted = true;
            _mainMenu.ActiveIndex = 0;
            _mainMenu.Items[_mainMenu.ActiveIndex].Highlighted = true;
        }

        /// <summary>
        /// Allows the game screen to run logic, such as updating the transition position.
        /// Unlike HandleInput, this method is called regardless of whether the game screen is selected or not.
        /// </summary>
        /// <param name="gameTime"></param>
        /// <param name="otherScreenHasFocus"></param>
        /// <param name="coveredByOtherScreen"></param>
        public override void Update(GameTime gameTime, bool otherScreenHasFocus, bool coveredByOtherScreen)
        {
            // Set on every frame so the grid cursor stays frozen while this screen is updating.
            _cursor.FreezeGridCursor = true;
            // Keeps the game unpaused while this popup is showing.
            TDGame.Instance.Paused = false;
            TimeSpan time = gameTime.TotalGameTime;
            TimeSpan elapsedTime = gameTime.ElapsedGameTime;

            _mainMenu.Update(ref time, ref elapsedTime);
            if (_mainMenu.SelectedItem != null)
            {
                // Items are matched by their text, so these strings must stay identical to the
                // names given in LoadContent.
                if (_mainMenu.SelectedItem.Name == "Retry Level")
                {
                    _cursor.FreezeGridCursor = false;
                    GameState = GameState.RestartLevel;
                }
                else if (_mainMenu.SelectedItem.Name == "Main Menu")
                {
                    _cursor.FreezeGridCursor = false;
                    GameState = GameState.MainMenu;
                }
            }

            // The cursor updates after the menu, so releasing it on a selection takes effect in
            // the same frame.
            _cursor.Update(ref time, ref elapsedTime);
            base.Update(gameTime, otherScreenHasFocus, coveredByOtherScreen);
        }

        /// <summary>
        /// Draws the game over screen
        /// </summary>
        /// <param name="gameTime"></param>
        public override void Draw(GameTime gameTime)
        {
            // Scales TransitionAlpha to 0..1 for the draw color. Only the background and title use
            // it; the menu renders with its own colors.
            float fade = TransitionAlpha / 255f;
            Color _fadeColor = new Color(Color.White, fade);

            GraphicsManager.Instance.SpriteBatch.Begin(SpriteBlendMode.AlphaBlend, SpriteSortMode.Deferred, SaveStateMode.None);
            GraphicsManager.Instance.SpriteBatch.Draw(_background, _backgroundPosition, _fadeColor);
            GraphicsManager.Instance.SpriteBatch.Draw(_gameOver, _gameOverPosition, _fadeColor);
            _mainMenu.Render();
            GraphicsManager.Instance.SpriteBatch.End();
        }

        /// <summary>
        /// Dispose of resources
        /// </summary>
        /// <param name="all"></param>
        protected override void Dispose(bool all)
        {
            // This guard skips the release on repeated calls, but base.Dispose still runs every
            // time.
            if (!_isDisposed)
            {
                if (_cursor != null)
                {
                    // The cursor and textures are only dropped, not disposed: the cursor came from
                    // the parent's level and the textures from the content manager. Only the menu
                    // is disposed here.
                    _cursor = null;
                }
                if (_background != null)
                {
                    _background = null;
                }
                if (_gameOver != null)
                {
                    _gameOver = null;
                }
                if (_mainMenu != null)
                {
                    _mainMenu.Dispose();
                    _mainMenu = null;
                }
            }
            base.Dispose(all);
            _isDisposed = true;
        }
        #endregion
        #endregion
        #endregion
    }
}
