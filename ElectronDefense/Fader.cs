/*
 * Drives a repeating fade cycle of Off, FadingIn, On and FadingOut, and produces an alpha in 0..1
 * along with a Color whose A byte matches it. Each phase has its own length (OffTime, then
 * FadeTime, OnTime and FadeTime again), and _currentTime counts it down on every Update call. When
 * a call finds the countdown at or below zero, the fader moves to the next phase and reloads the
 * countdown. Callers run Update once per frame and then read Alpha, Color or StateJustChanged.
 * With Repeat false the cycle stops for good in Off.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace TD
{
    public class Fader
    {
        #region Fields

        private FadeState _currentState;

        private TimeSpan _fadeTime = TimeSpan.FromSeconds(2);
        private TimeSpan _onTime = TimeSpan.FromSeconds(8);
        private TimeSpan _offTime = TimeSpan.FromSeconds(2);

        private double _currentAlpha;
        private Color _currentColor = Color.White;
        private bool _stateChanged;
        private bool _repeat = true;
        /// <summary>
        /// Time left in the current phase. It can go below zero by up to one frame's elapsed time
        /// before the next Update notices.
        /// </summary>
        private TimeSpan _currentTime = TimeSpan.Zero;
        #endregion

        #region Properties
        public TimeSpan FadeTime
        {
            get { return _fadeTime; }
            set { _fadeTime = value; }
        }

        public TimeSpan OnTime
        {
            get { return _onTime; }
            set { _onTime = value; }
        }

        public TimeSpan OffTime
        {
            get { return _offTime; }
            set { _offTime = value; }
        }

        public FadeState FadeState
        {
            get { return _currentState; }
            set { _currentState = value; }
        }

        public double Alpha
        {
            get { return _currentAlpha; }
            internal set { _currentAlpha = value; }
        }

        public Color Color
        {
            get { return _currentColor; }
            set
            {
                _currentColor = value;
                // The A byte is always overwritten from the current alpha, so any alpha in the
                // assigned color is ignored. For example, alpha 0.5 gives 127, because the cast
                // truncates 127.5.
                _currentColor.A = (byte)(_currentAlpha*255);
            }
        }

        public bool Repeat
        {
            get { return _repeat; }
            set { _repeat = value; }
        }

        public bool StateJustChanged
        {
            get { return _stateChanged; }
        }

        public TimeSpan CurrentTime
        {
            get { return _currentTime; }
            internal set { _currentTime = value; }
        }
        #endregion

        #region Constructors
        public Fader()
        {
        }

        public Fader(TimeSpan onTime, TimeSpan offTime, TimeSpan fadeTime, Color color, bool startOn, bool repeat)
        {
            _onTime = onTime;
            _offTime = offTime;
            _fadeTime = fadeTime;
            // Starting off begins in FadingIn rather than Off, with the countdown set to one full
            // fade.
            _currentTime = startOn ? _onTime : _fadeTime;
            _currentState = startOn ? FadeState.On : FadeState.FadingIn;
            _currentAlpha = startOn ? 1 : 0;
            _repeat = repeat;
            // Assigned through the property after _currentAlpha is set, so the A byte matches the
            // starting alpha.
            Color = color;
        }
        #endregion

        #region Methods

        #region Public Methods
        public void Update(GameTime gameTime)
        {
            TimeSpan elapsedTime = gameTime.ElapsedGameTime;
            // Copied into a local because the other overload takes the value by ref.
            Update(ref elapsedTime);
        }

        public void Update(ref TimeSpan elapsedTime)
        {
            FadeState previousState = _currentState;
            switch (_currentState)
            {
                case FadeState.Off:
                    // Without Repeat the fader stays in Off once it gets here.
                    if (_currentTime <= TimeSpan.Zero && _repeat)
                    {
                        _currentState = FadeState.FadingIn;
                        _currentTime = _fadeTime;
                        _currentAlpha = 0;
                        _currentColor.A = 0;
                    }
                    break;
                case FadeState.FadingIn:
                    // Alpha rises by the share of the fade that this frame covers. With a 2 s fade
                    // and 1/60 s frames that is about 0.0083 per frame, which reaches 1 after
                    // about 120 frames. A zero FadeTime makes the step infinite, and the clamp
                    // then sets alpha to 1 at once.
                    _currentAlpha += (elapsedTime.TotalSeconds / _fadeTime.TotalSeconds);
                    _currentAlpha = Math.Min(_currentAlpha, 1);
                    _currentColor.A = (byte)(_currentAlpha * 255);
                    if (_currentTime <= TimeSpan.Zero)
                    {
                        _currentState = FadeState.On;
                        _currentTime = _onTime;
                        // Alpha is forced to exactly 1 so that rounding in the per-frame steps
                        // never leaves it short of full.
                        _currentAlpha = 1;
                        _currentColor.A = 255;
                    }
                    break;
                case FadeState.On:
                    if (_currentTime <= TimeSpan.Zero)
                    {
                        _currentState = FadeState.FadingOut;
                        _currentTime = _fadeTime;
                        _currentAlpha = 1;
                        _currentColor.A = 255;
                    }
                    break;
                case FadeState.FadingOut:
                    _currentAlpha -= (elapsedTime.TotalSeconds / _fadeTime.TotalSeconds);
                    // Mirrors the fade-in: the same step is subtracted and clamped at 0.
                    _currentAlpha = Math.Max(_currentAlpha, 0);
                    _currentColor.A = (byte)(_currentAlpha * 255);
                    if (_currentTime <= TimeSpan.Zero)
                    {
                        _currentState = FadeState.Off;
                        _currentTime = _offTime;
                        _currentAlpha = 0;
                        _currentColor.A = 0;
                    }
                    break;
            }
            // Runs after the switch, so on the frame that changes phase this frame's elapsed time
            // also comes off the new phase's countdown.
            _currentTime -= elapsedTime;
            // True only for the Update call in which a transition happened, and false again on the
            // next call.
            _stateChanged = (previousState != _currentState);
        }
        #endregion

        #endregion
    }
}
