/*
 * A popup screen shown while a level and its in-game screen are built on a background thread.
 * LoadContent loads the fonts and the timer strip, picks the level caption, and lays out the
 * caption, the message, a "Loading" label and an animated timer around Position. Once the screen
 * is fully on, Update starts LoadScreen on a thread. That thread waits until this is the only
 * screen, unloads the shared content, then builds the level and its screen step by step. The
 * content manager is also the lock shared by both threads: Draw and Update only try to take it,
 * and the finished screen is handed over through it. After that handover Update transitions off,
 * but not before the minimum display time has passed.
 */
using System;
using System.Threading;
using System.Diagnostics;
using NortaZo.Graphics;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using NortaZo.Core;

namespace TD
{
    public class LevelLoadScreen : GameScreen
    {
        #region Constants

        private const string CONTENT_MED_FONT = @"fonts\hud_zorque_medium"; // labels
        private const string CONTENT_LRG_FONT = @"fonts\hud_zorque_large"; // labels
        private const string CONTENT_XL_FONT = @"fonts\hud_zorque_XL";
        private const string CONTENT_TIMER = @"textures\loading_timer"; // timer animation
        private const string LOADING = "Loading";

        #endregion Constants

        #region Public Fields

        /// <summary>
        /// Alignment and TimerAlignment are read only in LoadContent, so they must be set before
        /// content is loaded.
        /// </summary>
        public Justification Alignment;
        public TimerAlign TimerAlignment;

        #endregion Public Fields

        #region Private Fields

        private Texture2D _timerStrip;
        /// <summary>
        /// The size of one frame in the timer strip, with frames laid side by side along X.
        /// </summary>
        private Point _frameSize;
        private int _frameIndex = 0;
        /// <summary>
        /// The source rectangle of the current frame within _timerStrip; Draw moves it along X.
        /// </summary>
        private Rectangle _frameRect; // frame number -> sub texture
        /// <summary>
        /// The destination of the timer on screen, built at the end of LoadContent from the timer's
        /// top-left corner and its 26x22 drawn size.
        /// </summary>
        private Rectangle _positionRect; // position

        /// <summary>
        /// Font used to draw the text.
        /// </summary>
        private SpriteFont _messageFont;
        /// <summary>
        /// Font used to draw the level number text.
        /// </summary>
        private SpriteFont _levelFont;
        /// <summary>
        /// Font used to draw the loading text.
        /// </summary>
        private SpriteFont _loadingFont;

        /// <summary>
        /// Placement of the message text.
        /// </summary>
        private Vector2 _messagePosition;
        /// <summary>
        /// Placement of the level text.
        /// </summary>
        private Vector2 _levelPosition;
        /// <summary>
        /// Placement of the loading text.
        /// </summary>
        private Vector2 _loadingPosition;

        /// <summary>
        /// Captured by the constructor for the background thread, which uses them to choose and
        /// build the level.
        /// </summary>
        private Player _player;
        private GameType _gameType;
        private int _gameLevel;

        /// <summary>
        /// Holds an instance of the InGameScreen
        /// </summary>
        private InGameScreen _inGameScreen = null;

        /// <summary>
        /// Allows us to run async to load screens
        /// </summary>
        private Thread _loadThread = null;

        #endregion

        #region Accessors

        /// <summary>
        /// May be null before we're finished loading.
        /// </summary>
        public InGameScreen InGameScreen
        {
            // The load thread writes this under the content-manager lock as its last step. Readers
            // on other threads should take the same lock, as Update does.
            get { return _inGameScreen; }
        }

        #endregion

        #region Public Properties

        /// <summary>
        /// Gets or sets the text to display on the load screen.
        /// </summary>
        public string Message = string.Empty;

        /// <summary>
        /// Before LoadContent this is the centre the layout is built around. LoadContent replaces
        /// it with the timer's top-left corner.
        /// </summary>
        public Vector2 Position = Vector2.Zero;

        /// <summary>
        /// Amount of time we wait before moving to the next frame.
        /// </summary>
        private TimeSpan _nextFrameTime = new TimeSpan(0, 0, 0, 0, 150);

        /// <summary>
        /// The current level text.
        /// </summary>
        private string _levelText = string.Empty;

        /// <summary>
        /// How long we stay on screen at a minimum.
        /// </summary>
        private TimeSpan _minimumTime = new TimeSpan(0, 0, 0, 0, 2000);

        /// <summary>
        /// Frame 0 of the timer strip is selected first. The screen is a popup that takes 1.25 s to
        /// transition on and 1.25 s to transition off.
        /// </summary>
        public LevelLoadScreen(Player player, GameType gameType, 
            int gameLevel)
            : base(TDGame.Instance.Camera)
        {
            _player = player;
            _gameType = gameType;
            _gameLevel = gameLevel;

            _frameSize = new Point(51, 46);
            _frameRect = new Rectangle(0, 0, _frameSize.X, _frameSize.Y);

            IsPopup = true;
            TransitionOnTime = new TimeSpan(0, 0, 0, 0, 1250);
            TransitionOffTime = new TimeSpan(0, 0, 0, 0, 1250);
        }

        #endregion Properties/Constructors

        #region Methods

        /// <summary>
        /// Loads the content (only is called once, holds relevent content)
        /// </summary>
        public override void LoadContent()
        {
            // Message, Position and the alignments must be set before this runs, because the
            // layout below measures and places them once.
            base.LoadContent();

            _messageFont = GraphicsManager.Instance.Content.Load<SpriteFont>(CONTENT_MED_FONT);
            _levelFont = GraphicsManager.Instance.Content.Load<SpriteFont>(CONTENT_XL_FONT);
            _loadingFont = GraphicsManager.Instance.Content.Load<SpriteFont>(CONTENT_XL_FONT);
            _timerStrip = GraphicsManager.Instance.Content.Load<Texture2D>(CONTENT_TIMER);

            switch (_gameType)
            {
                case GameType.CampaignNormal:
                    // _gameLevel is zero-based and "D2" pads to two digits, so level 0 shows
                    // "Mission 01" and level 11 shows "Eternal 12". Game types not listed here
                    // keep an empty caption.
                    _levelText = "Mission " + (_gameLevel + 1).ToString("D2");
                    break;

                case GameType.EternalNormal:
                    _levelText = "Eternal " + (_gameLevel + 1).ToString("D2");
                    break;

                case GameType.Tutorial:
                    _levelText = "Tutorial";
                    break;

                case GameType.Trial:
                    _levelText = "Trial Mode";
                    break;
            }

            // "Loading" is measured with the message font because Draw draws it with that font.
            Vector2 loadingSize = _messageFont.MeasureString(LOADING);
            Vector2 messageSize = _messageFont.MeasureString(Message);
            Vector2 levelSize = _levelFont.MeasureString(_levelText);
            // The timer is drawn at 26x22, smaller than the 51x46 frame, so each frame is scaled
            // down when drawn.
            Vector2 timerSize = new Vector2(26, 22);

            float gap = 6;

            // The total height of the block, used to centre it vertically. Example: with caption
            // 200x60, message 100x30 and loading 80x30, the total is 30 + 60 + 30 + 22 + 6 = 148.
            float textHeight = messageSize.Y + levelSize.Y + loadingSize.Y + 
                timerSize.Y + gap;

            // Keeps the original centre, because Position is overwritten below with the timer's
            // corner.
            Vector2 positionCache = Position;

            switch (Alignment)
            {
                case Justification.Left:
                    switch(TimerAlignment)
                    {
                        case TimerAlign.Left:
                            break;

                        case TimerAlign.Right:
                            break;

                        case TimerAlign.Top:
                            break;

                        case TimerAlign.Bottom:
                            break;
                    }
                    break;

                case Justification.Right:
                    switch(TimerAlignment)
                    {
                        case TimerAlign.Left:
                            break;

                        case TimerAlign.Right:
                            break;

                        case TimerAlign.Top:
                            break;

                        case TimerAlign.Bottom:
                            break;
                    }
                    break;
                case Justification.Center:
                    switch (TimerAlignment)
                    {
                        case TimerAlign.Left:
                            // The caption is centred on the block's top, the message sits 16 px up
                            // into the caption's height, and the timer and label are centred
                            // together as one row below. With the example sizes around (640,360):
                            // caption (540,286) and message (590,330).
                            _levelPosition = new Vector2(
                                positionCache.X -
                                levelSize.X / 2,
                                positionCache.Y -
                                textHeight / 2);

                            _messagePosition = new Vector2(
                                positionCache.X -
                                messageSize.X / 2,
                                _levelPosition.Y + levelSize.Y - 16);

                            // The row is timer + 5 + label wide. Example: (26 + 80 + 5) / 2 =
                            // 55.5, so the timer goes at (584.5, 376).
                            Position = new Vector2(
                                positionCache.X - (timerSize.X + loadingSize.X + 5) / 2,
                                _messagePosition.Y + messageSize.Y + 16);

                            // The label sits 3 px right of the timer and 5 px higher. Example:
                            // (613.5, 371).
                            _loadingPosition = new Vector2(
                                Position.X + timerSize.X + 3,
                                Position.Y - 5);

                            break;

                        case TimerAlign.Right:
                            break;

                        case TimerAlign.Top:
                            // Caption, message, timer and label are stacked, each centred on X.
                            // With the example sizes around (640,360) this gives caption
                            // (540,286), message (590,340), timer (627,376) and label (600,398).
                            _levelPosition = new Vector2(
                                positionCache.X - 
                                levelSize.X / 2,
                                positionCache.Y -
                                textHeight / 2);

                            _messagePosition = new Vector2(
                                positionCache.X - 
                                messageSize.X / 2,
                                _levelPosition.Y + levelSize.Y - 6);

                           Position = new Vector2(
                               positionCache.X - timerSize.X / 2,
                               _messagePosition.Y + messageSize.Y + 6);

                            _loadingPosition = new Vector2(
                                positionCache.X - loadingSize.X / 2,
                                Position.Y + timerSize.Y);

                            break;

                        case TimerAlign.Bottom:
                            _levelPosition = new Vector2(
                                positionCache.X -
                                levelSize.X / 2,
                                positionCache.Y -
                                textHeight / 2);

                            _messagePosition = new Vector2(
                                positionCache.X -
                                messageSize.X / 2,
                                _levelPosition.Y + levelSize.Y - 6);

                            // The label comes before the timer here. Example: label (600,376),
                            // then timer (627,406) directly below it.
                            _loadingPosition = new Vector2(
                                positionCache.X -
                                loadingSize.X / 2,
                                _messagePosition.Y + messageSize.Y + 6);

                            Position = new Vector2(
                                positionCache.X -
                                timerSize.X / 2,
                                _loadingPosition.Y + loadingSize.Y);

                            break;
                    }
                    break;
            }
            // Every layout ends up here, taking the timer's final top-left corner from Position.
            _positionRect = new Rectangle((int)Position.X, (int)Position.Y,
                    (int)timerSize.X, (int)timerSize.Y);
        }

        /// <summary>
        /// Updates the screen
        /// </summary>
        public override void Update(GameTime gameTime, bool otherScreenHasFocus,
                                                        bool coveredByOtherScreen)
        {
            // This counts down from the first update, transition included, so a level that loads
            // in 1.2 s still keeps the screen up until 2 s have passed.
            _minimumTime -= gameTime.ElapsedGameTime;

            // Loading waits until the transition on has reached full alpha, 255.
            if (TransitionAlpha == 255f)
            {
                // The thread is started once, because _loadThread stays set afterwards. As a
                // background thread it does not keep the process alive.
                if (_loadThread == null)
                {
                    _loadThread = new Thread(new ThreadStart(LoadScreen));
                    _loadThread.IsBackground = true;
                    _loadThread.Start();
                }

                // If the load thread holds the content lock, this frame skips the check instead of
                // blocking. _inGameScreen is read under the same lock it is written under.
                if (Monitor.TryEnter(GraphicsManager.Instance.Content)) try
                {
                    // Both conditions are needed: the loaded screen must be published, and the
                    // minimum display time must be used up.
                    if (_inGameScreen != null && _minimumTime <= TimeSpan.Zero)
                    {
                        GameState = GameState.TransitioningOff;
                    }
                }
                finally { Monitor.Exit(GraphicsManager.Instance.Content); }
            }

            base.Update(gameTime, otherScreenHasFocus, coveredByOtherScreen);
        }

        public override void Draw(GameTime gameTime)
        {
            // Handle Animation
            _nextFrameTime -= gameTime.ElapsedGameTime;
            
            // The frame moves once its delay runs out and wraps after six frames. Example: frame 5
            // is at X = 255, and the next one is frame 0 at X = 0.
            if (_nextFrameTime <=  TimeSpan.Zero)
            {
                _frameIndex++;
                _frameIndex %= 6;
                _frameRect = new Rectangle(_frameSize.X * _frameIndex, 0, _frameSize.X, _frameSize.Y);
                // Later frames last 100 ms, while the first frame lasts 150 ms from the field's
                // initial value.
                _nextFrameTime = new TimeSpan(0, 0, 0, 0, 100);
            }

            Color bottomColor;
            Colors.TitleTextColor(out bottomColor);

            Color topColor;
            Colors.TitleStartTextColor(out topColor);

            Color topMiddleColor;
            Colors.TitleHighlightTextColor(out topMiddleColor);

            Color animationColor = Color.Gray;

            // The chained assignment gives all four colours the title text colour's alpha, so
            // every element shares one alpha.
            animationColor.A = topColor.A = topMiddleColor.A = bottomColor.A;

            SpriteBatch spriteBatch;

            // If the load thread holds the content lock, nothing is drawn this frame, so Draw
            // never waits on loading.
            if (Monitor.TryEnter(GraphicsManager.Instance.Content)) try
            {
                // LoadScreen's Content.Unload disposes the assets loaded earlier, so they are
                // loaded again before drawing.
                if (_timerStrip.IsDisposed)
                {
                    _timerStrip = GraphicsManager.Instance.Content.Load<Texture2D>(CONTENT_TIMER);
                    _messageFont = GraphicsManager.Instance.Content.Load<SpriteFont>(CONTENT_MED_FONT);
                    _levelFont = GraphicsManager.Instance.Content.Load<SpriteFont>(CONTENT_XL_FONT);
                    _loadingFont = GraphicsManager.Instance.Content.Load<SpriteFont>(CONTENT_XL_FONT);
                }

                spriteBatch = GraphicsManager.Instance.SpriteBatch;
                spriteBatch.Begin(SpriteBlendMode.AlphaBlend,
                                SpriteSortMode.Immediate,
                                SaveStateMode.None);

                spriteBatch.Draw(_timerStrip, _positionRect, _frameRect, 
                                                                animationColor);

                spriteBatch.DrawString(_messageFont, LOADING, _loadingPosition,
                                                                bottomColor);

                spriteBatch.DrawString(_levelFont, _levelText, _levelPosition,
                                                                topColor);

                spriteBatch.DrawString(_messageFont, Message, _messagePosition,
                                                            topMiddleColor);
                spriteBatch.End();
            
                base.Draw(gameTime);
            }
            finally { Monitor.Exit(GraphicsManager.Instance.Content); }
        }

        /// <summary>
        /// Runs on the background thread. Each build step takes the content-manager lock on its own
        /// and sleeps 5 ms between steps, so Draw and Update can take the lock between steps.
        /// </summary>
        private void LoadScreen()
        {
            bool waitingForScreens = true;

            // wait for all the other screens to unload.
            while (waitingForScreens)
            {
                // A count of one means every other screen has gone and only this one remains, so
                // the shared content can be unloaded.
                if (ScreenManager.Screens.Count == 1)
                {
                    // otherwise we might be unloading stuff we need and the
                    // gameplayscreen will crash from needing stuff we destroyed.
                    lock (GraphicsManager.Instance.Content)
                    {
                        GraphicsManager.Instance.Content.Unload();

                        // breaks free the loop so that the screen can be set
                        waitingForScreens = false;
                    }
                }

                // Polls every 5 ms. After the unload, the loop ends once this last sleep is over.
                Thread.Sleep(5);
            }

                Stopwatch watch = new Stopwatch();
            watch.Start();

            LevelProperties levelProperties;
            lock (GraphicsManager.Instance.Content)
            {
                // Eternal levels are generated from the level index, while every other game type
                // is looked up by type and index.
                if (_gameType == GameType.EternalNormal)
                {
                    levelProperties = Levels.GenerateLevel(_gameLevel);
                }
                else
                {
                    levelProperties = Levels.GetLevel(_gameType, _gameLevel);
                }
            }
    System.Threading.Thread.Sleep(5); watch.Stop(); watch.Reset(); watch.Start();

            Level level;
            lock (GraphicsManager.Instance.Content)
            {
                level = new Level(levelProperties, _player);
            }
            System.Threading.Thread.Sleep(5); watch.Stop(); watch.Reset(); watch.Start();

            InGameScreen inGameScreen;
            lock (GraphicsManager.Instance.Content)
            {
                // The tutorial gets a TutorialScreen and every other game type gets a plain
                // InGameScreen. The Init steps below then run in this order on the same screen.
                inGameScreen = 
                    _gameType != GameType.Tutorial ?
                    new InGameScreen(level) : new TutorialScreen(level);
            }
            System.Threading.Thread.Sleep(5); watch.Stop(); watch.Reset(); watch.Start();

            lock (GraphicsManager.Instance.Content)
            {
                inGameScreen.InitModels();
            }
            System.Threading.Thread.Sleep(5); watch.Stop(); watch.Reset(); watch.Start();

            lock (GraphicsManager.Instance.Content)
            {
                inGameScreen.InitTowerBases();
            }
            System.Threading.Thread.Sleep(5); watch.Stop(); watch.Reset(); watch.Start();

            lock (GraphicsManager.Instance.Content)
            {
                inGameScreen.InitGunTowers();
            }
            System.Threading.Thread.Sleep(5); watch.Stop(); watch.Reset(); watch.Start();

            lock (GraphicsManager.Instance.Content)
            {
                inGameScreen.InitFreezeTowers();
            }
            System.Threading.Thread.Sleep(5); watch.Stop(); watch.Reset(); watch.Start();

            lock (GraphicsManager.Instance.Content)
            {
                inGameScreen.InitLaserTowers();
            }
            System.Threading.Thread.Sleep(5); watch.Stop(); watch.Reset(); watch.Start();

            lock (GraphicsManager.Instance.Content)
            {
                inGameScreen.InitBurnTowers();
            }
            System.Threading.Thread.Sleep(5); watch.Stop(); watch.Reset(); watch.Start();

            lock (GraphicsManager.Instance.Content)
            {
                inGameScreen.InitTeleportTowers();
            }
            System.Threading.Thread.Sleep(5); watch.Stop(); watch.Reset(); watch.Start();

            lock (GraphicsManager.Instance.Content)
            {
                inGameScreen.InitBoostTowers();
            }
            System.Threading.Thread.Sleep(5); watch.Stop(); watch.Reset(); watch.Start();

            lock (GraphicsManager.Instance.Content)
            {
                inGameScreen.InitTeleporter();
            }
            System.Threading.Thread.Sleep(5); watch.Stop(); watch.Reset(); watch.Start();

            lock (GraphicsManager.Instance.Content)
            {
                inGameScreen.InitParticles();
            }
            System.Threading.Thread.Sleep(5); watch.Stop(); watch.Reset(); watch.Start();

            lock (GraphicsManager.Instance.Content)
            {
                inGameScreen.InitTiles();
            }
            System.Threading.Thread.Sleep(5); watch.Stop(); watch.Reset(); watch.Start();

            lock (GraphicsManager.Instance.Content)
            {
                inGameScreen.InitOther();
            }
            System.Threading.Thread.Sleep(5); watch.Stop(); watch.Reset(); 

            // The screen manager is set before the screen is published, so it is ready by the time
            // Update can see the screen.
            inGameScreen.ScreenManager = base.ScreenManager;

            // this is our trick to allow the screen to not close while we're still
            // loading, which would split the game in half...
            lock(GraphicsManager.Instance.Content)
            {
                // Publishing is the final step and is done under the lock, so Update's check
                // passes only after every Init step has finished.
                _inGameScreen = inGameScreen;
            }
        }
        #endregion
    }
}
