/*
 * Game component that keeps a stack of GameScreen objects and drives their content loading,
 * updating and drawing each frame. AddScreen gives each screen a back reference and loads its
 * content at once if a graphics device exists; LoadContent loads screens that are already present.
 * Update walks a copy of the list from last to first, telling each screen whether a screen above
 * it has focus or covers it, and raises StateChanged when a screen's GameState changes during its
 * update. Draw paints every screen that is not hidden, in list order, so later screens are drawn
 * after earlier ones.
 */
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Graphics.PackedVector;

namespace NortaZo.Graphics
{
    public class ScreenManager : DrawableGameComponent
    {
        /// <summary>
        /// Texture that FadeBackBufferToBlack stretches over the whole viewport.
        /// </summary>
        private const string CONTENT_BLANK = "Textures/blank";

        public List<GameScreen> Screens { get { return _screens; } }

        private bool _isDisposed = false;

        private GraphicsManager _graphicsManager;
        private List<GameScreen> _screens = new List<GameScreen>();
        /// <summary>
        /// Working copies refilled each frame, so AddScreen or RemoveScreen called by a screen
        /// during Update or Draw does not change the list being walked.
        /// </summary>
        private List<GameScreen> _screensToUpdate = new List<GameScreen>();
        private List<GameScreen> _screensToDraw = new List<GameScreen>();
        private Texture2D _blankTexture;
        /// <summary>
        /// Backing delegate for StateChanged; it is null while nobody has subscribed.
        /// </summary>
        private StateChangeEventHandler _stateChanged;

        public ScreenManager(Game game, GraphicsManager graphicsManager)
            : base(game)
        {
            _graphicsManager = graphicsManager;
        }

        #region Content Handling

        protected override void LoadContent()
        {
            // Screens added while no graphics device existed did not load content in AddScreen, so
            // they load here.
            _blankTexture = GraphicsManager.Instance.Content.Load<Texture2D>(CONTENT_BLANK);

            foreach (GameScreen screen in _screens)
            {
                screen.LoadContent();
            }
        }

        protected override void UnloadContent()
        {
            // Unload any cached assets
            GraphicsManager.Instance.Content.Unload();

            // Unload all the screens
            if (_screens != null)
            {
                foreach (GameScreen screen in _screens)
                {
                    screen.UnloadContent();
                }
            }
        }

        #endregion

        #region Public Methods

        public override void Update(GameTime gameTime)
        {
            if(!this.Game.IsActive)
                return; // Don't update the game when it's inactive

            // Snapshot of the screens; the loop below pops from its end, so the most recently
            // added screen updates first.
            _screensToUpdate.Clear();
            foreach (GameScreen screen in _screens)
            {
                _screensToUpdate.Add(screen);
            }

            // Starts false because an inactive game already returned above. It turns true at the
            // first active or transitioning screen, so every screen below that one is told another
            // screen has focus.
            bool otherScreenHasFocus = !this.Game.IsActive;
            bool coveredByOtherScreen = false;

            // Allow each screen to run logic.
            while (_screensToUpdate.Count > 0)
            {
                GameScreen screen = _screensToUpdate[_screensToUpdate.Count - 1];

                _screensToUpdate.RemoveAt(_screensToUpdate.Count - 1);

                // Captured before Update so that a GameState change made during this frame's
                // update can be detected afterwards.
                GameState state = screen.GameState;
                screen.Update(gameTime, otherScreenHasFocus, coveredByOtherScreen);

                // Only screens that are active or transitioning on affect the screens below;
                // screens going off or hidden do not.
                if (screen.ScreenState == ScreenState.Active || screen.ScreenState == ScreenState.TransitionOn)
                {
                    if (!otherScreenHasFocus)
                    {
                        otherScreenHasFocus = true;
                    }

                    // A popup takes focus but leaves the screens below uncovered, unless a
                    // non-popup screen above them already covered them.
                    if (!screen.IsPopup)
                    {
                        coveredByOtherScreen = true;
                    }
                }

                // Raised after the screen's own update, passing the screen whose state changed.
                if(state != screen.GameState && _stateChanged != null)
                    _stateChanged(screen);
            }
        }

        public override void Draw(GameTime gameTime)
        {
            try
            {
                // The copy is taken before drawing so that screens added or removed inside a Draw
                // call do not modify the list being enumerated.
                _screensToDraw.Clear();
                foreach (GameScreen screen in _screens)
                    _screensToDraw.Add(screen);

                foreach (GameScreen screen in _screensToDraw)
                {
                    // Hidden screens are skipped; screens in every other state, including both
                    // transitions, are drawn.
                    if (screen.ScreenState != ScreenState.Hidden)
                    {
                        try
                        {
                            screen.Draw(gameTime);
                        }
                        catch (Exception ex)
                        {
                            // Wraps the failure with the screen's type name and keeps the original
                            // exception as the inner exception.
                            throw new Exception("Exception while drawing: " + screen.GetType().Name, ex);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        #endregion

        #region Public Methods

        public void AddScreen(GameScreen screen)
        {
            // The back reference is set before LoadContent so the screen can reach the manager
            // while loading.
            screen.ScreenManager = this;

            // Add the screen to the screens list.
            _screens.Add(screen);

            // If we have a graphics device, tell the screen to load content.
            if (_graphicsManager.GraphicsDevice != null)
            {
                // Without a device, content loading waits for this component's LoadContent.
                screen.LoadContent();
            }
        }

        public void RemoveScreen(GameScreen screen)
        {
            // Content is unloaded and the screen disposed only when the screen asks for it and a
            // device exists; otherwise the screen is just dropped from the lists.
            if (screen.DisposeWhenRemoving && _graphicsManager.GraphicsDevice != null)
            {
                screen.UnloadContent();
                screen.Dispose();
            }

            _screens.Remove(screen);
            // Also removed from the update snapshot, so a screen removed mid-frame is not updated
            // later in the same pass.
            _screensToUpdate.Remove(screen);
        }

        public void ExitAllScreens()
        {
            // Walks backwards so the remaining indices stay valid if ExitScreen removes the screen
            // from the list.
            for (int i = _screens.Count - 1; i >= 0; i--)
            {
                _screens[i].ExitScreen(true);
            }
        }

        /// <summary>
        /// alpha is cast to a byte, so 0 leaves the scene unchanged and 255 covers it with solid
        /// black; values above 255 wrap, for example 256 becomes 0.
        /// </summary>
        public void FadeBackBufferToBlack(int alpha)
        {
            Viewport viewport = this.GraphicsDevice.Viewport;

            // Opens its own batch on the shared SpriteBatch, so it must not be called while that
            // batch is already between Begin and End.
            GraphicsManager.Instance.SpriteBatch.Begin(SpriteBlendMode.AlphaBlend, SpriteSortMode.Deferred, SaveStateMode.None);

            //Fix for Memory exception issue with blank texture.
            if (_blankTexture == null || _blankTexture.IsDisposed)
            {
                // Loaded again through the content manager when the texture is missing or
                // disposed, for example after UnloadContent unloaded the cached assets.
                _blankTexture = GraphicsManager.Instance.Content.Load<Texture2D>(CONTENT_BLANK);
            }
            GraphicsManager.Instance.SpriteBatch.Draw(_blankTexture,
                                 new Rectangle(0, 0, viewport.Width, viewport.Height),
                                 new Color((byte)0, (byte)0, (byte)0, (byte)alpha));

            GraphicsManager.Instance.SpriteBatch.End();
        }

        #endregion

        #region IDisposable

        protected override void Dispose(bool all)
        {
            // The guard limits disposal of the screens to the first call; later calls go straight
            // to base.Dispose.
            if (!_isDisposed)
            {
                if (_blankTexture != null)
                {
                    _blankTexture = null;
                }

                if (_screens != null)
                {
                    for (int i = _screens.Count - 1; i >= 0; i--)
                    {
                        _screens[i].Dispose();
                    }
                    _screens = null;
                }

                if (_screensToUpdate != null)
                {
                    for (int i = _screensToUpdate.Count - 1; i >= 0; i--)
                    {
                        _screensToUpdate[i].Dispose();
                    }
                    _screensToUpdate = null;
                }

                if (_screensToDraw != null)
                {
                    for (int i = _screensToDraw.Count - 1; i >= 0; i--)
                    {
                        _screensToDraw[i].Dispose();
                    }
                    _screensToDraw = null;
                }
            }

            base.Dispose(all);
            _isDisposed = true;
        }

        #endregion

        #region Event Handling

        /// <summary>
        /// The handler receives the screen whose GameState changed during its update.
        /// </summary>
        public delegate void StateChangeEventHandler(GameScreen screen);

        /// <summary>
        /// lock (this) serializes subscribing and unsubscribing, so concurrent += and -= calls
        /// cannot drop a handler.
        /// </summary>
        public event StateChangeEventHandler StateChanged
        {
            add
            {
                lock (this)
                {
                    _stateChanged += value;
                }
            }
            remove
            {
                lock (this)
                {
                    _stateChanged -= value;
                }
            }
        }

        #endregion

    }
}
