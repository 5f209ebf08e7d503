/*
 * Runs a timed splash sequence of five phases: a black pause, a logo fade-in, a hold, a fade-out
 * and a final black pause. It then sets GameState to level picking when a level-edit file is set,
 * or to the intro otherwise. Update advances only the first phase whose countdown is still above
 * zero. As each phase ends, Update sets _perSecondDelta from the next phase's length so that a
 * fade moves alpha by one over its duration. LoadContent must run before Update and Draw, since it
 * loads and centers the logo and zeroes alpha.
 */
#region Using Statements
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Net;
using Microsoft.Xna.Framework.Storage;
using NortaZo.Core;
using NortaZo.Graphics;
#endregion

namespace TD
{
    /// <summary>
    /// Shows the logo: fades in from black, holds it, then fades it out
    /// before moving on to the intro.
    /// </summary>
    public class SplashScreen : GameScreen
    {
        #region Fields (10)

        Texture2D _logo;
        Vector2 _logoPosition;
        Color _bgColor = Color.Black;
        /// <summary>
        /// Logo tint; only W, the alpha, changes, and LoadContent starts it at zero.
        /// </summary>
        Vector4 _alphaColor = Color.White.ToVector4();
        TimeSpan _blackInDuration = new TimeSpan(0, 0, 0, 0, 500);
        TimeSpan _fadeInDuration = new TimeSpan(0, 0, 0, 0, 500);
        TimeSpan _displayDuration = new TimeSpan(0, 0, 0, 0, 2500);
        TimeSpan _fadeOutDuration = new TimeSpan(0, 0, 0, 0, 500);
        /// <summary>
        /// Zero, so the final black pause is skipped and the state switch follows the fade-out
        /// directly.
        /// </summary>
        TimeSpan _blackOutDuration = new TimeSpan(0, 0, 0, 0, 0);
        /// <summary>
        /// Alpha change per second for the current fade, set to one over the phase length; a 500 ms
        /// fade gives 2 per second.
        /// </summary>
        double _perSecondDelta = 1;

        #endregion Fields

        #region Constructors (1)

        public SplashScreen()
            : base(TDGame.Instance.Camera)
        {
            TransitionOnTime = new TimeSpan(0, 0, 1);
            TransitionOffTime = new TimeSpan(0, 0, 1);
            GameState = GameState.Menu;
        }

        #endregion Constructors

        #region EventHandlers (1)

        public override void LoadContent()
        {
            base.LoadContent();


            Vector2 center = new Vector2(
            GraphicsManager.Instance.GraphicsDevice.Viewport.Width / 2,
            ScreenManager.GraphicsDevice.Viewport.Height / 2);

            _logo = GraphicsManager.Instance.Content.Load<Texture2D>("textures/pa_logo");
            // Centers the logo; for example, a 1280-wide viewport and a 400-wide logo give X = 640
            // - 200 = 440.
            _logoPosition = new Vector2(center.X - _logo.Width / 2, center.Y - _logo.Height / 2);

            _alphaColor.W = 0;

            _perSecondDelta = 1f / _blackInDuration.TotalSeconds;
        }

        #endregion EventHandlers

        #region Methods (4)

        // Public Methods (3) 

        public void HandleInput()
        {
        }
        public override void Update(GameTime gameTime, bool otherScreenHasFocus, bool coveredByOtherScreen)
        {
            base.Update(gameTime, otherScreenHasFocus, coveredByOtherScreen);

            HandleInput();

            // Each duration doubles as its phase's countdown, so a later phase starts only once
            // every earlier one is at or below zero. Time that runs past zero in a frame is not
            // carried into the next phase.
            if (_blackInDuration > TimeSpan.Zero)
            {
                _blackInDuration -= gameTime.ElapsedGameTime;
                if (_blackInDuration <= TimeSpan.Zero)
                {
                    _perSecondDelta = 1f / _fadeInDuration.TotalSeconds;
                }
            }
            else if (_fadeInDuration > TimeSpan.Zero)
            {
                // Raises alpha by elapsed seconds times the rate, capped at 1; at 2 per second, a
                // 1/60 s frame adds about 0.033.
                _alphaColor.W = Math.Min(_alphaColor.W + (float)(gameTime.ElapsedGameTime.TotalSeconds * _perSecondDelta), 1);
                _fadeInDuration -= gameTime.ElapsedGameTime;
                if (_fadeInDuration <= TimeSpan.Zero)
                {
                    _perSecondDelta = 1f / _displayDuration.TotalSeconds;
                }
            }
            else if (_displayDuration > TimeSpan.Zero)
            {
                _displayDuration -= gameTime.ElapsedGameTime;
                if (_displayDuration <= TimeSpan.Zero)
                {
                    _perSecondDelta = 1f / _fadeOutDuration.TotalSeconds;
                }
            }
            else if (_fadeOutDuration > TimeSpan.Zero)
            {
                // Lowers alpha by the same rule, floored at 0.
                _alphaColor.W = Math.Max(_alphaColor.W - (float)(gameTime.ElapsedGameTime.TotalSeconds * _perSecondDelta), 0);
                _fadeOutDuration -= gameTime.ElapsedGameTime;
                if (_fadeOutDuration <= TimeSpan.Zero)
                {
                    _perSecondDelta = 1f / _blackOutDuration.TotalSeconds;
                }
            }
            else if (_blackOutDuration > TimeSpan.Zero)
            {
                _blackOutDuration -= gameTime.ElapsedGameTime;
            }
            else
            {
                // All phases are done. This runs on every later Update, choosing level picking
                // when a level-edit file is set and the intro otherwise.
                GameState = TDGame.Instance.LevelEditFile != null ? GameState.PickLevel : GameState.ActiveIntro;
            }
        }
        public override void Draw(GameTime gameTime)
        {
            GraphicsManager.Instance.SpriteBatch.Begin(SpriteBlendMode.AlphaBlend, SpriteSortMode.Deferred, SaveStateMode.None);

            GraphicsDevice gd = TDGame.Instance.GraphicsDevice;
            gd.Clear(_bgColor);
            RenderState rs = gd.RenderState;

            rs.DepthBufferWriteEnable = false;

            rs.AlphaBlendEnable = true;
            rs.DepthBufferEnable = false;
            rs.SourceBlend = Blend.SourceAlpha;
            rs.DestinationBlend = Blend.InverseSourceAlpha;
            rs.CullMode = CullMode.None;
            rs.PointSpriteEnable = false; // Text does not have point sprite and we reset it 
            //in case previously on
            rs.PointSizeMax = 64;
            rs.AlphaBlendOperation = BlendFunction.Add;
            rs.AlphaTestEnable = false;
            rs.AlphaFunction = CompareFunction.Always;

            // Drawing over the black clear with a white tint whose alpha is W makes the logo's
            // opacity follow the fade.
            GraphicsManager.Instance.SpriteBatch.Draw(_logo, _logoPosition, new Color(_alphaColor));

            GraphicsManager.Instance.SpriteBatch.End();
        }

        protected override void Dispose(bool all)
        {
            if (!_isDisposed)
            {
                // Only the reference is dropped, and only on the first Dispose; base.Dispose still
                // runs on every call.
                if (_logo != null)
                {
                    _logo = null;
                }
            }
            base.Dispose(all);
            _isDisposed = true;
        }
        #endregion Methods
    }
}
