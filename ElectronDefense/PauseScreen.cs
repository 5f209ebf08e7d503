/*
 * Shows the in-game pause menu as a popup over the level screen and routes each choice to a
 * sub-screen or back to play. LoadContent builds the menu items and creates the controls, options
 * and two confirmation screens up front, wiring their Accepted and Cancelled events to handlers on
 * the parent InGameScreen, so the parent must be an InGameScreen. Each Update keeps the Purchase
 * item in step with trial mode, then, only while this screen is active, updates the menu and
 * handles input. Choosing a sub-menu closes this screen, hides the parent's HUD and cursor, and
 * pushes the sub-screen while the game stays paused.
 */
#region

using System;
using S = Microsoft.Xna.Framework.Vector2;
using M = Microsoft.Xna.Framework.GamerServices.Guide;

#endregion

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.GamerServices;
using NortaZo.Core;
using NortaZo.Graphics;
using System.Linq;

namespace TD
{
    public class PauseScreen : GameScreen
    {
        #region Static Variables
        /// <summary>
        /// Asset names for the shared content manager, written with backslash separators.
        /// </summary>
        private const string CONTENT_MENU_BACK = "textures\\menu\\menu_item_background";
        private const string CONTENT_MENU_HIGH = "textures\\menu\\menu_item_highlight";
        private const string CONTENT_MENU_LOCK = "textures\\menu\\menu_item_highlight";
        private const string CONTENT_FONT = "fonts\\hud_zorque_medium";
        private const string CONTENT_BUTTONS = "textures\\menu\\menu_buttons_return";

        /// <summary>
        /// Labels double as identifiers: HandleInput and the Purchase sync in Update match items by
        /// these names, so changing a label also changes which branch runs.
        /// </summary>
        private const string RESUME = "Resume";
        private const string RESTART = "Restart Level";
        private const string CONTROLS = "Controls";
        private const string OPTIONS = "Options";
        private const string PURCHASE = "Purchase Game";
        private const string QUIT = "Quit to Main";
        private const string MESSAGE_QUIT = "Are you sure you want to quit?";
        private const string MESSAGE_RESTART = "Are you sure you want to restart?";
        private const string EXIT = "Exit";
        #endregion

        #region Fields

        private StandardMenu _pauseMenu;
        private Cursor _cursor;
        private Texture2D _background;
        private Vector2 _center;
        private Texture2D _menuItemBackground;
        private Texture2D _menuItemHighlight;
        private Texture2D _menuItemLocked;
        private SpriteFont _menuItemFont;
        private Vector2 _menuItemTextOffset = Vector2.Zero;

        private Texture2D _buttons;
        private Vector2 _buttonPosition;

        // screens
        private ControlsScreen _controlScreen;
        /// <summary>
        /// Created in LoadContent and reused each time their item is chosen, so their state carries
        /// over between visits.
        /// </summary>
        private OptionsScreen _optionsScreen;
        private MessageBoxScreen _messageBoxScreenQuit;
        private MessageBoxScreen _messageBoxScreenRestart;


        // Colors
        Color _textColor = new Color(6, 42, 66);
        /// <summary>
        /// Dark text marks normal items and light blue text marks the highlighted one.
        /// </summary>
        Color _highlightTextColor = new Color(98, 194, 255);

        #endregion

        #region Construction

        /// <summary>
        /// A popup with 0.2 second fades; the cursor is the caller's, and this screen only keeps a
        /// reference to it.
        /// </summary>
        public PauseScreen(GameScreen parentScreen, Cursor cursor) : base(TDGame.Instance.Camera)
        {
            IsPopup = true;
            TransitionOnTime = TimeSpan.FromSeconds(0.2);
            TransitionOffTime = TimeSpan.FromSeconds(0.2);
            _parent = parentScreen;
            _cursor = cursor;
        }

        public override void LoadContent()
        {
            LoadContent(true);
        }

        /// <summary>
        /// Passing false rebuilds the menu and sub-screens without reloading base content, and each
        /// call creates new menu items and new sub-screen instances.
        /// </summary>
        public void LoadContent(bool loadBase)
        {
            if(loadBase)
                base.LoadContent();

            // Integer halves of the viewport, e.g. 1280x720 gives (640, 360), and the menu is
            // centered on this point.
            _center = new Vector2(
                    GraphicsManager.Instance.GraphicsDevice.Viewport.Width / 2,
                    GraphicsManager.Instance.GraphicsDevice.Viewport.Height / 2
            );
            _menuItemBackground =
                GraphicsManager.Instance.Content.Load<Texture2D>(CONTENT_MENU_BACK);

            _menuItemHighlight =
                GraphicsManager.Instance.Content.Load<Texture2D>(CONTENT_MENU_HIGH);

            _menuItemLocked =
                GraphicsManager.Instance.Content.Load<Texture2D>(CONTENT_MENU_LOCK);

            _menuItemFont =
                GraphicsManager.Instance.Content.Load<SpriteFont>(CONTENT_FONT);

            // Item text is drawn 2 pixels lower inside each item background.
            _menuItemTextOffset = new S(0, 2);

            _pauseMenu = new StandardMenu(ref _center, MenuOrientation.Vertical, MenuBackgroundType.Fixed);
            _pauseMenu.Items.Add(new MenuItem(
                RESUME, S.Zero,
                _menuItemBackground,
                _menuItemHighlight,
                _menuItemLocked,
                _menuItemFont,
                _textColor,
                _highlightTextColor));
            _pauseMenu.Items.Add(new MenuItem(
                RESTART, S.Zero,
                _menuItemBackground,
                _menuItemHighlight,
                _menuItemLocked,
                _menuItemFont,
                _textColor,
                _highlightTextColor));
            _pauseMenu.Items.Add(new MenuItem(
                CONTROLS, S.Zero,
                _menuItemBackground,
                _menuItemHighlight,
                _menuItemLocked,
                _menuItemFont,
                _textColor,
                _highlightTextColor));
            _pauseMenu.Items.Add(new MenuItem(
                    OPTIONS, S.Zero,
                    _menuItemBackground,
                    _menuItemHighlight,
                    _menuItemLocked,
                    _menuItemFont,
                    _textColor,
                    _highlightTextColor));
            // Purchase is listed only in trial mode, just before Quit, and Update adds or removes
            // it later if trial mode changes.
            if (Guide.IsTrialMode)
            {
                _pauseMenu.Items.Add(new MenuItem(
                    PURCHASE, S.Zero,
                    _menuItemBackground,
                    _menuItemHighlight,
                    _menuItemLocked,
                    _menuItemFont,
                    _textColor,
                    _highlightTextColor));
            }
            _pauseMenu.Items.Add(new MenuItem(
                QUIT, S.Zero,
                _menuItemBackground,
                _menuItemHighlight,
                _menuItemLocked,
                _menuItemFont,
                _textColor,
                _highlightTextColor));
            // Lays out the finished item list around the center, and must run again after any item
            // is added or removed, as Update does.
            _pauseMenu.CenterItems(ref _center, 0, ref _menuItemTextOffset);
            _pauseMenu.ActiveIndex = 0;
            // Resume, the first item, starts highlighted so the menu shows a selection at once.
            _pauseMenu.Items[_pauseMenu.ActiveIndex].Highlighted = true;

            _buttons = GraphicsManager.Instance.Content.Load<Texture2D>(CONTENT_BUTTONS);
            // The button hint sits 10 pixels in from the bottom-right corner of the title-safe
            // area.
            _buttonPosition = new Vector2(TDGame.Instance.SafeArea.Right - _buttons.Width - 10, 
                TDGame.Instance.SafeArea.Bottom - _buttons.Height - 10);

            //sub-menu screens
            _controlScreen = new ControlsScreen();
            // Both accepting and cancelling the controls and options screens lead to the same
            // parent handler; for a parent that is not an InGameScreen the cast yields null and
            // this line throws.
            _controlScreen.Accepted += (_parent as InGameScreen).PauseScreen_SubMenuCancelled;
            _controlScreen.Cancelled += (_parent as InGameScreen).PauseScreen_SubMenuCancelled;
            _controlScreen.LoadContent();
            _optionsScreen = new OptionsScreen(true, true);
            _optionsScreen.Accepted += (_parent as InGameScreen).PauseScreen_SubMenuCancelled;
            _optionsScreen.Cancelled += (_parent as InGameScreen).PauseScreen_SubMenuCancelled;
            _optionsScreen.LoadContent();
            _messageBoxScreenQuit = new MessageBoxScreen(MESSAGE_QUIT, _cursor);
            // Only the quit and restart confirmations send Accepted to their own parent handlers,
            // while their Cancelled goes through SubMenuCancelled like the other sub-menus.
            _messageBoxScreenQuit.Accepted += (_parent as InGameScreen).PauseScreen_ExitAccepted;
            _messageBoxScreenQuit.Cancelled += (_parent as InGameScreen).PauseScreen_SubMenuCancelled;
            _messageBoxScreenQuit.LoadContent();
            TDGame.Instance.AddScreenEvents(_messageBoxScreenQuit);

            _messageBoxScreenRestart = new MessageBoxScreen(MESSAGE_RESTART, _cursor);
            _messageBoxScreenRestart.Accepted += (_parent as InGameScreen).PauseScreen_RestartAccepted;
            _messageBoxScreenRestart.Cancelled += (_parent as InGameScreen).PauseScreen_SubMenuCancelled;
            _messageBoxScreenRestart.LoadContent();
        }

        #endregion

        #region Tick

        public override void Update(GameTime gameTime, bool otherScreenHasFocus,
            bool coveredByOtherScreen)
        {
            #region Timespan Capture

            var total = gameTime.TotalGameTime;
            var elapsed = gameTime.ElapsedGameTime;

            #endregion

            // to refresh rich-presence, passing in a screen which doesnt
            // have a corresponding rich-presence token, leaves the previous
            // screen's token up (as long as it has one)
            foreach (var gamer in Gamer.SignedInGamers)
            {
                gamer.Presence.PresenceMode = GamerPresenceMode.GameScreen;
            }

            // The cursor updates even during transitions, before the menu accepts input.
            _cursor.Update(ref total, ref elapsed);

            // crazy paytwall check
            MenuItem item = null;
            // Finds the current Purchase item, if any, to compare with trial mode, which can end
            // while the game is paused once the game is bought.
            foreach (var i in _pauseMenu.Items)
            {
                if (i.Name == PURCHASE)
                {
                    item = i;
                    break;
                }
            }

            if(Guide.IsTrialMode && item == null)
            {
                MenuItem mquit = _pauseMenu.Items.FirstOrDefault(i => i.Name == QUIT);
                // Inserting before Quit keeps Quit last, and if Quit is absent the item goes at
                // the end.
                int index = mquit == null ? _pauseMenu.Items.Count : _pauseMenu.Items.IndexOf(mquit);
                _pauseMenu.Items.Insert(index, new MenuItem(
                    PURCHASE, S.Zero,
                    _menuItemBackground,
                    _menuItemHighlight,
                    _menuItemLocked,
                    _menuItemFont,
                    _textColor,
                    _highlightTextColor));
                _pauseMenu.CenterItems(ref _center, 0, ref _menuItemTextOffset);
            }
            else if (!Guide.IsTrialMode && item != null)
            {
                // The item is dropped once the full game is owned, then the list is re-centered.
                _pauseMenu.Items.RemoveAt(_pauseMenu.Items.IndexOf(item));
                _pauseMenu.CenterItems(ref _center, 0, ref _menuItemTextOffset);
            }

            // Menu and input run only when the screen is fully active, so presses during the 0.2
            // second fades are ignored.
            if (ScreenState == ScreenState.Active)
            {
                _pauseMenu.Update(ref total, ref elapsed);
                HandleInput();
            }

            base.Update(gameTime, otherScreenHasFocus, coveredByOtherScreen);
        }

        /// <summary>
        /// Handle user's menu input.
        /// </summary>
        private void HandleInput()
        {
            // handle back, pause is allowed to continue
            if (XInputHelper.ActiveGamePad.BPressed ||
                XInputHelper.ActiveGamePad.StartPressed)
            {
                // Back or Start resumes play directly, clearing the paused flag before closing.
                TDGame.Instance.Paused = false;
                // Exit the screen.
                ExitScreen(false);
            }
            else if (_pauseMenu.SelectedItem != null)
            {
                switch (_pauseMenu.SelectedItem.Name)
                {
                    case RESUME:
                        ExitScreen(false);
                        TDGame.Instance.Paused = false;
                        break;
                    case RESTART:
                        // Each sub-menu branch closes the pause screen, hides the parent's HUD and
                        // cursor, freezes grid cursor movement, and pushes the prebuilt
                        // sub-screen; Paused is left set, so play stays frozen while the
                        // sub-screen is shown.
                        ExitScreen(false);
                        (_parent as InGameScreen).HUD.IsVisible = false;
                        (_parent as InGameScreen).Cursor.FreezeGridCursor = true;
                        (_parent as InGameScreen).Cursor.Visible = false;
                        ScreenManager.AddScreen(_messageBoxScreenRestart);
                        break;
                    case CONTROLS:
                        ExitScreen(false);
                        (_parent as InGameScreen).HUD.IsVisible = false;
                        (_parent as InGameScreen).Cursor.FreezeGridCursor = true;
                        (_parent as InGameScreen).Cursor.Visible = false;
                        ScreenManager.AddScreen(_controlScreen);
                        break;
                    case OPTIONS:
                        ExitScreen(false);
                        (_parent as InGameScreen).HUD.IsVisible = false;
                        (_parent as InGameScreen).Cursor.FreezeGridCursor = true;
                        (_parent as InGameScreen).Cursor.Visible = false;
                        ScreenManager.AddScreen(_optionsScreen);
                        break;
                    case PURCHASE:
                        // If trial mode has ended since the item was listed, choosing it does
                        // nothing.
                        if (!Guide.IsTrialMode)
                            break;
                        // With no active player nothing happens, and the pause screen stays open
                        // for every purchase outcome.
                        if(TDGame.Instance.ActivePlayer != null)
                        {
                            var gamer = Gamer.SignedInGamers[(PlayerIndex)TDGame.Instance.ActivePlayer];
                            if (gamer != null)
                            {
                                // The marketplace needs a Live sign-in, so a local-only profile
                                // gets a message naming its gamertag instead.
                                if (gamer.IsSignedInToLive)
                                {
                                    M.ShowMarketplace((PlayerIndex)TDGame.Instance.ActivePlayer);
                                }
                                else
                                {
                                    var message = new MessageBoxScreen(
                            string.Format("{0} must be signed into Xbox Live\nto purchase this game.", gamer.Gamertag), null, true);
                                    ScreenManager.AddScreen(message);
                                }
                            }
                            else
                            {
                                // No profile is signed in at that index, so the sign-in guide
                                // opens with one pane and without requiring an online profile.
                                M.ShowSignIn(1, false); 
                            }
                        }
                        break;
                    case QUIT:
                        ExitScreen(false);
                        (_parent as InGameScreen).HUD.IsVisible = false;
                        (_parent as InGameScreen).Cursor.FreezeGridCursor = true;
                        (_parent as InGameScreen).Cursor.Visible = false;
                        ScreenManager.AddScreen(_messageBoxScreenQuit);
                        break;
                }
                // Clearing the selection stops the same choice from being handled again on the
                // next frame.
                _pauseMenu.ClearSelection();
            }
        }

        #endregion

        #region Draw and Dispose

        /// <summary>
        /// Draw the screen.
        /// </summary>
        public override void Draw(GameTime gameTime)
        {
            // Fade the popup alpha during transitions.
            ScreenManager.FadeBackBufferToBlack(TransitionAlpha * 3 / 4);

            // The screen below has just been darkened by three quarters of the transition alpha;
            // menu and button hint are then tinted white with that alpha so they fade in and out
            // together.
            GraphicsManager.Instance.SpriteBatch.Begin(SpriteBlendMode.AlphaBlend);

            var color = new Color(Color.White, TransitionAlpha);
            _pauseMenu.AlphaColor = color.ToVector4();
            _pauseMenu.Render();

            GraphicsManager.Instance.SpriteBatch.Draw(_buttons, _buttonPosition, null, color);

            GraphicsManager.Instance.SpriteBatch.End();
        }

        protected override void Dispose(bool all)
        {
            // Guarded so a second Dispose skips the cleanup, though base.Dispose still runs on
            // every call.
            if (!_isDisposed)
            {
                if (_pauseMenu != null)
                {
                    _pauseMenu.Dispose();
                    _pauseMenu = null;
                }

                // The cursor came from the caller, so only this reference is dropped and it is not
                // disposed.
                if (_cursor != null)
                {
                    _cursor = null;
                }

                if (_background != null)
                {
                    _background = null;
                }
            }
            base.Dispose(all);
            _isDisposed = true;
        }

        #endregion
    }
}
