/*
 * Base class for a screen that fades on and off under a ScreenManager. Each Update moves a
 * transition position between 1 (fully off) and 0 (fully on), at a rate set by TransitionOnTime or
 * TransitionOffTime. It chooses the screen state by whether the screen is exiting, covered or
 * uncovered. ExitScreen starts the exit, and the removal request to ScreenManager follows either
 * at once or when the fade-off ends. Draw darkens the back buffer in step with the position.
 * Opening, Opened, Closing and Closed are raised at LoadContent, on reaching Active, at ExitScreen
 * and after removal.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Content;
using NortaZo.Core;

namespace NortaZo.Graphics
{
    public abstract class GameScreen : IDisposable
    {
        protected bool _isDisposed;

        #region Fields

        bool _isPopup;
        TimeSpan _transitionOnTime = TimeSpan.Zero;
        TimeSpan _transitionOffTime = TimeSpan.Zero;
        /// <summary>
        /// Starts at 1, so a new screen begins fully off and fades in.
        /// </summary>
        float _transitionPosition = 1;
        ScreenState _screenState;
        GameState _gameState;
        bool _isExiting;
        bool _otherScreenHasFocus;
        ScreenManager _screenManager;
        protected Camera _camera;
        protected GameScreen _parent;
        public bool DisposeWhenRemoving = true;

        #endregion

        #region Events

        public event StateChangeEventHandler Closing;
        public event StateChangeEventHandler Closed;
        public event StateChangeEventHandler Opening;
        public event StateChangeEventHandler Opened;

        public delegate void StateChangeEventHandler(GameScreen screen);

        #endregion

        #region Properties

        public bool IsPopup
        {
            get { return _isPopup; }
            protected set { _isPopup = value; }
        }
        public TimeSpan TransitionOnTime
        {
            get { return _transitionOnTime; }
            protected set { _transitionOnTime = value; }
        }
        public TimeSpan TransitionOffTime
        {
            get { return _transitionOffTime; }
            protected set { _transitionOffTime = value; }
        }

        public float TransitionPosition
        {
            get { return _transitionPosition; }
            protected set { _transitionPosition = value; }
        }
        /// <summary>
        /// The position inverted and scaled to a byte. Position 0.25 gives (byte)191.25 = 191;
        /// position 0 gives 255 and position 1 gives 0.
        /// </summary>
        public byte TransitionAlpha
        {
            get { return (byte)(255 - TransitionPosition * 255); }
        }
        public ScreenState ScreenState
        {
            get { return _screenState; }
            set { _screenState = value; }
        }
        public GameState GameState
        {
            get { return _gameState; }
            set 
            { 
                // The value travels up the whole parent chain, because each parent's setter
                // repeats this step.
                _gameState = value; 
                if (_parent != null)
                    _parent.GameState = value;
            }
        }        
        public bool IsExiting 
        {
            get { return _isExiting; }
            protected set { _isExiting = value; }
        }
        /// <summary>
        /// A screen that is fading off or hidden is never active, even when nothing else has focus.
        /// </summary>
        public bool IsActive
        {
            get
            {
                return !_otherScreenHasFocus &&
                       (_screenState == ScreenState.TransitionOn ||
                        _screenState == ScreenState.Active);
            }
        }
        public ScreenManager ScreenManager
        {
            get { return _screenManager; }
            set { _screenManager = value; }
        }

        #endregion

        public GameScreen(Camera camera)
        {
            this._camera = camera;
        }

        #region Virtual Methods
        
        public virtual void LoadContent()
        {
            OnOpening();
        }

        public virtual void UnloadContent()
        {
        }
                
        public virtual void Update(GameTime gameTime, bool otherScreenHasFocus, bool coveredByOtherScreen)
        {
            _otherScreenHasFocus = otherScreenHasFocus;

            // Exiting takes precedence over being covered. Once the flag is set, the screen keeps
            // fading toward 1 until it is removed.
            if (_isExiting)
            {
                _screenState = ScreenState.TransitionOff;

                if (!UpdateTransition(gameTime, _transitionOffTime, 1))
                {
                    // Removal is requested from inside this update when the position reaches 1,
                    // and Closed is raised after it.
                    ScreenManager.RemoveScreen(this);
                    _isExiting = false;
                    OnClosed();
                }
            }
            else if (coveredByOtherScreen)
            {
                // A covered screen fades toward 1 and ends Hidden, but is not removed.
                if (UpdateTransition(gameTime, _transitionOffTime, 1))
                {                    
                    _screenState = ScreenState.TransitionOff;
                }
                else
                {                    
                    _screenState = ScreenState.Hidden;
                }
            }
            else
            {
                if (UpdateTransition(gameTime, _transitionOnTime, -1))
                {
                    _screenState = ScreenState.TransitionOn;
                }
                else
                {
                    // Opened fires on every arrival at Active, including a return from Hidden or
                    // TransitionOff.
                    if (_screenState != ScreenState.Active)
                    {
                        OnOpened();
                    }
                    _screenState = ScreenState.Active;
                }
            }
        }

        /// <summary>
        /// Moves the position by elapsed/time in the given direction. Returns false once the
        /// position reaches or passes an end, clamped to [0, 1], and true while it is still in
        /// between. For example, 16 ms elapsed with a 500 ms time moves 0.032, about 31 frames from
        /// end to end. A zero time moves a full 1, so the transition completes in a single call.
        /// </summary>
        bool UpdateTransition(GameTime gameTime, TimeSpan time, int direction)
        {
            float transitionDelta;
            if (time == TimeSpan.Zero)
            {
                transitionDelta = 1;
            }
            else
            {
                transitionDelta = (float)(gameTime.ElapsedGameTime.TotalMilliseconds / time.TotalMilliseconds);
            }
            _transitionPosition += transitionDelta * direction;
            if ((_transitionPosition <= 0) || (_transitionPosition >= 1))
            {
                _transitionPosition = MathHelper.Clamp(_transitionPosition, 0, 1);
                return false;
            }            
            return true;
        }

        public virtual void Draw(GameTime gameTime)
        {
            // Both branches pass 255 - TransitionAlpha, which grows with the position. Position
            // 0.25 gives 255 - 191 = 64.
            if (ScreenState == ScreenState.TransitionOn && TransitionPosition > 0)
                this.ScreenManager.FadeBackBufferToBlack(255 - TransitionAlpha);
            if (ScreenState == ScreenState.TransitionOff && TransitionPosition > 0)
                this.ScreenManager.FadeBackBufferToBlack(255 - TransitionAlpha);
        }

        public override string ToString()
        {
            return this.GetType().FullName;
        }
                
        /// <summary>
        /// The choice is stored before RemoveScreen can run. With no off-time the screen is removed
        /// and Closed is raised at once. Otherwise only the exiting flag is set, and Update
        /// finishes over TransitionOffTime. Closing is raised first in both cases.
        /// </summary>
        public virtual void ExitScreen(bool disposeWhenRemoving)
        {
            DisposeWhenRemoving = disposeWhenRemoving;
            OnClosing();

            if (_transitionOffTime == TimeSpan.Zero)
            {
                ScreenManager.RemoveScreen(this);
                OnClosed();
            }
            else
            {
                _isExiting = true;
            }
        }

        #endregion

        #region IDisposable Members
                
        /// <summary>
        /// The base version only marks the screen disposed.
        /// </summary>
        protected virtual void Dispose(bool all)
        {
            _isDisposed = true;
        }

        public virtual void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }
                
        #endregion


        /// <summary>
        /// Each raiser checks for a null delegate, so it does nothing when no handler is attached.
        /// </summary>
        public void OnClosing()
        {
            if (Closing != null)
                Closing(this);
        }
        public void OnClosed()
        {
            if (Closed != null)
                Closed(this);
        }
        public void OnOpening()
        {
            if (Opening != null)
                Opening(this);
        }
        public void OnOpened()
        {
            if (Opened != null)
                Opened(this);
        }
    }
}
