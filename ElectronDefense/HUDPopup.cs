#region File Description
//-----------------------------------------------------------------------------
// HUDPopup
//
// Description: Description of the HUD popup window.
//-----------------------------------------------------------------------------
#endregion

#region Using Directives

using System;
using System.Collections.Generic;
using System.IO;
using System.Xml.Serialization;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using NortaZo.Graphics;

#endregion

namespace TD
{
    /// <summary>
    /// Animated HUD window. It slides in from a screen edge, or fades in place when its direction
    /// is None, holds for a duration and then leaves. Callers call PopIn, then Update and Render
    /// every frame; IsFinished turns true once the window is fully off again.
    /// </summary>
    public class HUDPopup : IDisposable
    {
        #region Constants and Fields

        /// <summary>
        /// Sound cue names passed to Sound.Play by PopIn and PopOut.
        /// </summary>
        string HUD_POPUP_IN = "HUD Popup In";
        string HUD_POPUP_OUT = "HUD Popup Out";

        Texture2D _background;
        Texture2D _textImage;
        /// <summary>
        /// Image for the continue or clear prompt drawn near the bottom-right corner.
        /// </summary>
        Texture2D _clear;

        protected SpriteFont _textFont;
        protected SpriteFont _titleFont;

        /// <summary>
        /// Resting position when fully shown.
        /// </summary>
        protected Vector2 _onScreenPosition;
        /// <summary>
        /// Start and end of the slide; LoadContent computes it from the direction and the
        /// background size.
        /// </summary>
        protected Vector2 _offScreenPosition;
        protected Vector2 _position;
        /// <summary>
        /// Offset of the title from _position; its Y includes _yTextOffset.
        /// </summary>
        protected Vector2 _contentOffset;
        protected Vector2 _clearPosition;

        /// <summary>
        /// Edge the popup slides from; None means it fades in place.
        /// </summary>
        protected PopupDirection _offScreenDirection;

        protected Color _color_Blue = new Color(0, 155, 255);
        protected Color _color_DarkBlue = new Color(0, 101, 167);
        protected Color _color_LightBlue = new Color(139, 210, 255);

        /// <summary>
        /// The constructor that shows no continue prompt sets this to false.
        /// </summary>
        protected bool _showClear = true;

        /// <summary>
        /// Extra vertical shift for the text, kept inside _contentOffset.Y.
        /// </summary>
        float _yTextOffset;

        /// <summary>
        /// Slide speed in pixels per second; LoadContent turns 0 into 1200.
        /// </summary>
        float _speed;
        /// <summary>
        /// Time held on screen before PopOut is called automatically; a negative value means it
        /// stays until PopOut.
        /// </summary>
        TimeSpan _duration;

        /// <summary>
        /// Opacity from 0 to 1, used only when _fade is set.
        /// </summary>
        float _alpha = 1.0f;
        bool _fade;
        /// <summary>
        /// A full fade lasts 300 ms in either direction.
        /// </summary>
        TimeSpan _fadeDuration = new TimeSpan(0, 0, 0, 0, 300);

        /// <summary>
        /// Defaults to 250 ms; the tip constructors change it to 200 ms or zero.
        /// </summary>
        TimeSpan _startDelay = new TimeSpan(0, 0, 0, 0, 250);

        Vector2 _titlePosition;
        Vector2 _textPosition;

        /// <summary>
        /// Title height minus 8 px, so the body text sits slightly into the title's line box.
        /// </summary>
        float _titleHeight;
        /// <summary>
        /// Line spacing for the body text; after layout it holds the height of the last measured
        /// line.
        /// </summary>
        float _textHeight;

        string _title;
        string _text;
        /// <summary>
        /// Body text split into lines at '|' or at a literal backslash-n.
        /// </summary>
        List<string> _wrappedText = new List<string>();

        // Transition offScreen <= 0 => onScreen >= 1
        int _transitionDirection;

        bool _visible = true;

        bool _isDisposed;
        /// <summary>
        /// Set once a transition out completes.
        /// </summary>
        bool _isFinished;

        #endregion

        #region Properties

        public PopupDirection Direction
        {
            get { return _offScreenDirection; }
        }

        public float VerticalTextOffset
        {
            get { return _yTextOffset; }
            // Swaps the old shift for the new one inside _contentOffset.Y; going from 10 to 4
            // moves the text up by 6. Text positions change only on the next PositionText call.
            set
            {
                _contentOffset.Y -= _yTextOffset;
                _yTextOffset = value;
                _contentOffset.Y += _yTextOffset;
            }
        }

        public bool Fade
        {
            get { return _fade; }
            set { _fade = value; }
        }

        bool DoneFading
        {
            // Without fading this is always true. With fading, an inbound transition ends only at
            // alpha 1 and an outbound one only at alpha 0, so a slide can't finish before its
            // fade.
            get
            {
                if (_fade)
                {
                    if (_transitionDirection != 1 || _alpha != 1.0f)
                    {
                        return _transitionDirection == -1 && _alpha == 0.0f;
                    }
                }

                return true;
            }
        }

        public bool IsVisible
        {
            get { return _visible; }
            set { _visible = value; }
        }

        public bool IsFinished
        {
            get { return _isFinished; }
        }
        
        /// <summary>
        /// Window is either transitioning on to screen, fully on screen, or transitioning off screen
        /// </summary>
        public bool IsOnScreen
        {
            // The window counts as on screen while moving, or when resting anywhere but the
            // off-screen spot.
            get { return _transitionDirection != 0 || _position != _offScreenPosition; }
        }

        /// <summary>
        /// Window is fully on screen and isn't doing anything
        /// </summary>
        public bool IsInOnScreenPosition
        {
            get { return _transitionDirection == 0 && _position == _onScreenPosition; }
        }

        /// <summary>
        /// Window is transitioning on to screen
        /// </summary>
        public bool IsMovingOnScreen
        {
            get { return _transitionDirection == 1; }
        }

        /// <summary>
        /// Window is transitioning off screen
        /// </summary>
        public bool IsMovingOffScreen
        {
            get { return _transitionDirection == -1; }
        }

        public TimeSpan StartDelay
        {
            get { return _startDelay; }
            set { _startDelay = value; }
        }

        #endregion

        #region Initialization

        /// <summary>
        /// Builds the popup from popup info. A non-empty Background only decides whether a texture
        /// is loaded; the texture itself depends on direction. None gets the tip background with
        /// fade, a 200 ms delay and a continue prompt, and other directions get the left
        /// background.
        /// </summary>
        public HUDPopup(HUDPopupInfo popupInfo, Vector2 onScreenPosition, PopupDirection popupDirection)
        {
            _onScreenPosition = onScreenPosition;
            _offScreenDirection = popupDirection;

            _speed = popupInfo.Speed;
            _duration = popupInfo.Duration;

            _title = popupInfo.Title;
            _text = popupInfo.Text;

            if (!string.IsNullOrEmpty(popupInfo.Background))
            {
                if (popupDirection == PopupDirection.None)
                {
                    _background = GraphicsManager.Instance.Content.Load<Texture2D>("textures\\HUD\\hud_popup_bg_tip");
                    _clear = GraphicsManager.Instance.Content.Load<Texture2D>("textures\\HUD\\hud_popup_hide_continue");
                    _startDelay = new TimeSpan(0, 0, 0, 0, 200);
                    _fade = true;
                }
                else
                {
                    _background = GraphicsManager.Instance.Content.Load<Texture2D>("textures\\HUD\\hud_popup_bg_left");
                }
            }

            if (!string.IsNullOrEmpty(popupInfo.TextImage))
            {
                // The text image name is a path under textures\HUD.
                _textImage = GraphicsManager.Instance.Content.Load<Texture2D>("textures\\HUD\\" + popupInfo.TextImage);
            }            
            
            LoadContent();
        }

        /// <summary>
        /// Uses the given textures and timings as they are; LoadContent fills in any that are
        /// unset.
        /// </summary>
        public HUDPopup(Vector2 onScreenPosition, PopupDirection offScreenDirection, int moveSpeed, TimeSpan onScreenDuration, Texture2D background, Texture2D textImage, string title, string text)
        {
            _onScreenPosition = onScreenPosition;
            _offScreenDirection = offScreenDirection;

            _speed = moveSpeed;
            _duration = onScreenDuration;

            _background = background;
            _textImage = textImage;
            _title = title;
            _text = text;
            
            LoadContent();
        }

        /// <summary>
        /// Help popup laid out from the viewport. With showContinue it is a centred tip that fades;
        /// otherwise it slides in from the left, ending 278 px left of centre and 28 px below the
        /// player's safe-area top. A duration of -1 s keeps it up until PopOut.
        /// </summary>
        public HUDPopup(Texture2D textImage, string title, string text, bool showContinue)
        {
            float width = TDGame.Instance.GraphicsDevice.Viewport.Width;
            float height = TDGame.Instance.GraphicsDevice.Viewport.Height;
            Vector2 screenCenter = new Vector2(width / 2f, height / 2f);

            _startDelay = TimeSpan.Zero;
            _duration = new TimeSpan(0, 0, -1);

            _textImage = textImage;
            _title = title;
            _text = text;

            if (showContinue)
            {
                _clear = GraphicsManager.Instance.Content.Load<Texture2D>("textures\\HUD\\hud_popup_continue");
                _offScreenDirection = PopupDirection.None;
                _background = GraphicsManager.Instance.Content.Load<Texture2D>("textures\\HUD\\hud_popup_bg_tip");
                // Centres the background: a 1280x720 viewport with a 600x300 background gives
                // (340, 210).
                _onScreenPosition = new Vector2(screenCenter.X - (_background.Width / 2), screenCenter.Y - (_background.Height / 2));
                _fade = true;

                _textFont = GraphicsManager.Instance.Content.Load<SpriteFont>("fonts\\agency_medium");
                _titleFont = GraphicsManager.Instance.Content.Load<SpriteFont>("fonts\\hud_zorque_medium");
            }
            else
            {
                _showClear = false;
                _offScreenDirection = PopupDirection.Left;
                _background = GraphicsManager.Instance.Content.Load<Texture2D>("textures\\HUD\\hud_popup_bg_left");
                _onScreenPosition = new Vector2(screenCenter.X - 278 - _background.Width, TDGame.Instance.Player.SafeAreaTop + 28);

                _textFont = GraphicsManager.Instance.Content.Load<SpriteFont>("fonts\\agency_small");
                _titleFont = GraphicsManager.Instance.Content.Load<SpriteFont>("fonts\\hud_zorque_small");
            }
                        
            LoadContent();
        }

        #endregion

        #region LoadContent

        /// <summary>
        /// Fills in anything not supplied and computes the start position and the text layout. It
        /// appends to _wrappedText, so that list must be cleared before a second call, as SetText
        /// does.
        /// </summary>
        public void LoadContent()
        {
            if (!string.IsNullOrEmpty(_text))
            {
                // "\\n" here is a backslash followed by n in the text itself, not a newline
                // character; both it and '|' split lines.
                _text = _text.Replace("\\n", "|");
                _wrappedText.AddRange(_text.Split('|'));
            }

            if (_textFont == null)
            {
                _textFont = GraphicsManager.Instance.Content.Load<SpriteFont>("fonts\\agency_medium");
            }

            if (_titleFont == null)
            {
                if (_offScreenDirection == PopupDirection.None)
                {
                    _titleFont = GraphicsManager.Instance.Content.Load<SpriteFont>("fonts\\hud_zorque_medium");
                }
                else
                {
                    _titleFont = GraphicsManager.Instance.Content.Load<SpriteFont>("fonts\\hud_zorque_thin_small");
                }
            }

            if (_background == null)
            {
                _background = GraphicsManager.Instance.Content.Load<Texture2D>(_offScreenDirection == PopupDirection.None ? "textures\\HUD\\hud_popup_bg_tip" : "textures\\HUD\\hud_popup_bg_left");
            }

            if (_clear == null)
            {
                _clear = GraphicsManager.Instance.Content.Load<Texture2D>("textures\\HUD\\hud_popup_clear");
            }

            // Default speed of 1200 px/s.
            if (_speed == 0)
            {
                _speed = 1200;
            }

            if (_duration == TimeSpan.Zero)
            {
                // Tips stay up until dismissed, while sliding popups hold for 6 s.
                _duration = _offScreenDirection == PopupDirection.None ? new TimeSpan(0, 0, -1) : new TimeSpan(0, 0, 6);
            }

            if (_fade)
            {
                // Fading popups start fully transparent.
                _alpha = 0.0f;
            }

            switch (_offScreenDirection)
            {
                case PopupDirection.Top:
                    // Starts just above the top edge, at the final X.
                    _position = new Vector2(_onScreenPosition.X, -_background.Height);
                    break;

                case PopupDirection.Right:
                    // Starts one pixel past the right edge.
                    _position = new Vector2(GraphicsManager.Instance.GraphicsDevice.Viewport.Width + 1, _onScreenPosition.Y);
                    break;

                case PopupDirection.Bottom:
                    _position = new Vector2(_onScreenPosition.X, GraphicsManager.Instance.GraphicsDevice.Viewport.Height + 1);
                    break;

                case PopupDirection.Left:
                    _position = new Vector2(-_background.Width, _onScreenPosition.Y);
                    if (_clear != null)
                    {
                        // The continue prompt sits 82 px in from the right and 18 px up from the
                        // bottom of the background at its resting place.
                        _clearPosition = new Vector2(_onScreenPosition.X + _background.Width - _clear.Width - 82, _onScreenPosition.Y + _background.Height - _clear.Height - 18);
                    }
                    break;

                case PopupDirection.None:
                    if (_clear != null)
                    {
                        _clearPosition = new Vector2(_onScreenPosition.X + _background.Width - _clear.Width - 78, _onScreenPosition.Y + _background.Height - _clear.Height - 20);
                    }
                    // For None the off-screen spot is left of the screen, but Update pins the
                    // position to the resting place while the fade runs.
                    _position = new Vector2(-_background.Width, _onScreenPosition.Y);
                    break;

                default:
                    // An unlisted direction starts at rest, so nothing slides.
                    _position = _onScreenPosition;
                    break;
            }
            // Saved as the point the slide-out returns to.
            _offScreenPosition = _position;

            // Width starts as the title width; height adds up the title and every body line.
            Vector2 textSize = _title != null ? _titleFont.MeasureString(_title) : Vector2.Zero;
            // The height of "X" stands in for empty lines.
            _textHeight = _textFont.MeasureString("X").Y;
            Vector2 emptyLine = new Vector2(0f, _textHeight);

            _titleHeight = Math.Max(textSize.Y - 8, 0);

            foreach (string line in _wrappedText)
            {
                Vector2 lineSize = string.IsNullOrEmpty(line) ? emptyLine : _textFont.MeasureString(line);

                _textHeight = lineSize.Y;
                // A 40 px title and three 20 px lines give a total height of 100 px.
                textSize.Y += _textHeight;

                if (lineSize.X > textSize.X)
                {
                    textSize.X = lineSize.X;
                }
            }

            if (_offScreenDirection == PopupDirection.None)
            {
                // Centres the block and nudges it 5 px right: a 600 px background with 400 px of
                // text gives X = 105.
                _contentOffset = new Vector2((_background.Width - textSize.X) / 2 + 5, (_background.Height - textSize.Y) / 2);
            }
            else
            {
                // Sliding popups indent their text a fixed 100 px.
                _contentOffset = new Vector2(100, (_background.Height - textSize.Y) / 2);
            }
            PositionText();
        }

        public void PopIn()
        {
            PopIn(false);
        }

        public void PopIn(bool silent)
        {
            // Position isn't reset here; LoadContent already placed the popup off screen.
            _transitionDirection = 1;

            if (!silent)
            {
                Sound.Play(HUD_POPUP_IN);
            }

            if (_fade)
            {
                // Restarts the fade from zero.
                _alpha = 0.0f;
            }
        }

        public void PopOut()
        {
            PopOut(false);
        }

        /// <summary>
        /// Alpha is left as it is, so the fade out starts from the current opacity.
        /// </summary>
        public void PopOut(bool silent)
        {
            _transitionDirection = -1;

            if (!silent)
            {
                Sound.Play(HUD_POPUP_OUT);
            }
        }

        public void SetTextTexture(Texture2D textImage)
        {
            _textImage = textImage;
        }

        public void SetText(string title, string text)
        {
            _title = title;
            _text = text;

            // Lay the new lines out again, keeping where the popup is and how far it has faded
            Vector2 position = _position;
            float alpha = _alpha;
            _wrappedText.Clear();
            // LoadContent moves the popup back off screen, resets alpha and rebuilds
            // _contentOffset without the vertical shift; the lines after it put those back.
            LoadContent();
            _position = position;
            _alpha = alpha;
            _contentOffset.Y += _yTextOffset;
            PositionText();
        }
        
        public void SetClearTexture(Texture2D clearImage)
        {
            _clear = clearImage;
        }
        
        /// <summary>
        /// The title goes at _position plus _contentOffset, raised 5 px, and the body starts
        /// _titleHeight below it. Update calls this every animated frame so the text moves with the
        /// window.
        /// </summary>
        public void PositionText()
        {
            if (!string.IsNullOrEmpty(_title))
            {
                _titlePosition = _position + _contentOffset;
                _titlePosition.Y -= 5;
            }

            if (!string.IsNullOrEmpty(_text))
            {
                _textPosition.X = _position.X + _contentOffset.X;
                _textPosition.Y = _position.Y + _contentOffset.Y + _titleHeight;
            }
        }

        #endregion

        #region Update

        /// <summary>
        /// Update popup animation
        /// </summary>
        /// <param name="gameTime">Time</param>
        public virtual void Update(GameTime gameTime)
        {
            if (_transitionDirection != 0)
            {
                if (_fade)
                {
                    // With a 300 ms fade and 1/60 s frames, alpha changes by about 0.056 a frame,
                    // so a full fade takes about 18 frames.
                    _alpha += (float)(gameTime.ElapsedGameTime.TotalSeconds / _fadeDuration.TotalSeconds) * _transitionDirection;
                    _alpha = MathHelper.Clamp(_alpha, 0f, 1f);
                }

                switch (_offScreenDirection)
                {
                    case PopupDirection.Top:
                        // Y increases when coming in and decreases when going out.
                        _position.Y += _speed * (float)gameTime.ElapsedGameTime.TotalSeconds * _transitionDirection;

                        // Once the window passes the resting place it snaps there, so overshoot
                        // never shows; with fading on, it also waits for full opacity.
                        if (_transitionDirection == 1 && _position.Y > _onScreenPosition.Y && DoneFading)
                        {
                            _position = _onScreenPosition;
                            _transitionDirection = 0;
                        }
                        else if (_position.Y < _offScreenPosition.Y && DoneFading)
                        {
                            _position = _offScreenPosition;
                            _transitionDirection = 0;
                            _isFinished = true;
                        }
                        break;

                    case PopupDirection.Bottom:
                        // Mirrors Top: moving in decreases Y.
                        _position.Y -= _speed * (float)gameTime.ElapsedGameTime.TotalSeconds * _transitionDirection;

                        if (_transitionDirection == 1 && _position.Y < _onScreenPosition.Y && DoneFading)
                        {
                            _position = _onScreenPosition;
                            _transitionDirection = 0;
                        }
                        else if (_position.Y > _offScreenPosition.Y && DoneFading)
                        {
                            _position = _offScreenPosition;
                            _transitionDirection = 0;
                            _isFinished = true;
                        }
                        break;

                    case PopupDirection.Left:
                        _position.X += _speed * (float)gameTime.ElapsedGameTime.TotalSeconds * _transitionDirection;

                        if (_transitionDirection == 1 && _position.X > _onScreenPosition.X && DoneFading)
                        {
                            _position = _onScreenPosition;
                            _transitionDirection = 0;
                        }
                        else if (_position.X < _offScreenPosition.X && DoneFading)
                        {
                            _position = _offScreenPosition;
                            _transitionDirection = 0;
                            _isFinished = true;
                        }
                        break;

                    case PopupDirection.Right:
                        // Mirrors Left: moving in decreases X.
                        _position.X -= _speed * (float)gameTime.ElapsedGameTime.TotalSeconds * _transitionDirection;

                        if (_transitionDirection == 1 && _position.X < _onScreenPosition.X && DoneFading)
                        {
                            _position = _onScreenPosition;
                            _transitionDirection = 0;
                        }
                        else if (_position.X > _offScreenPosition.X && DoneFading)
                        {
                            _position = _offScreenPosition;
                            _transitionDirection = 0;
                            _isFinished = true;
                        }
                        break;

                    case PopupDirection.None:
                        // Nothing slides; the window stays at the resting place while it fades.
                        if (_position != _onScreenPosition)
                        {
                            _position = _onScreenPosition;
                        }

                        if (_transitionDirection == 1 && DoneFading)
                        {
                            _position = _onScreenPosition;
                            _transitionDirection = 0;
                        }
                        else if (_transitionDirection == -1 && DoneFading)
                        {
                            // Jumps to the off-screen spot so IsOnScreen becomes false.
                            _position = _offScreenPosition;
                            _transitionDirection = 0;
                            _isFinished = true;
                        }
                        break;

                    default:
                        break;
                }

                PositionText();
            }
            else
            {
                // See if we should start transitioning offscreen
                if (_duration > TimeSpan.Zero && IsInOnScreenPosition)
                {
                    // Counts down only while idle at rest, so time spent sliding or fading isn't
                    // included.
                    _duration -= gameTime.ElapsedGameTime;

                    if (_duration <= TimeSpan.Zero)
                    {
                        // PopOut plays the out sound.
                        PopOut();
                    }
                }
            }
        }

        #endregion

        #region Render

        /// <summary>
        /// Render popup window
        /// </summary>
        public virtual void Render()
        {
            if (!_visible)
            {
                return;
            }

            Color fadeWhite = Color.White;
            if (_fade)
            {
                // An alpha of 0.5 gives 127.
                byte fadeAlpha = (byte)(_alpha * 255);
                // Writes the alpha into the color fields themselves, so the title and text colors
                // keep the last faded alpha between frames; dark blue is not changed.
                fadeWhite.A = _color_Blue.A = _color_LightBlue.A = fadeAlpha;
            }
            
            SpriteBatch spriteBatch = GraphicsManager.Instance.SpriteBatch;

            spriteBatch.Draw(_background, _position, fadeWhite);

            if (_textImage != null)
            {
                spriteBatch.Draw(_textImage, _position, fadeWhite);
            }

            if (!string.IsNullOrEmpty(_title))
            {
                spriteBatch.DrawString(_titleFont, _title, _titlePosition, _color_Blue);
            }

            if (!string.IsNullOrEmpty(_text))
            {
                Vector2 offset = _textPosition;

                foreach (var line in _wrappedText)
                {
                    spriteBatch.DrawString(_textFont, line, offset, _color_LightBlue);
                    // Every line is spaced by the last measured line's height.
                    offset.Y += _textHeight;
                }
            }

            if (_showClear)
            {
                // Sliding popups show the prompt only at rest; tips show it the whole time, fading
                // with the window.
                if (IsInOnScreenPosition || _offScreenDirection == PopupDirection.None)
                {
                    spriteBatch.Draw(_clear, _clearPosition, fadeWhite);
                }
            }
        }

        #endregion
        
        #region Disposable

        /// <summary>
        /// Cleanup teh Image
        /// </summary>
        /// <param name="all">Disposing or just doing a reset call</param>
        protected void Dispose(bool all)
        {
            // Only drops the references; the textures and fonts aren't disposed here.
            if (!_isDisposed)
            {
                if (_background != null)
                {
                    _background = null;
                }
                
                if (_textImage != null)
                {
                    _textImage = null;
                }

                if (_textFont != null)
                {
                    _textFont = null;
                }

                if (_titleFont != null)
                {
                    _titleFont = null;
                }
            }

            _isDisposed = true;
        }

        /// <summary>
        /// Release managed and unmanaged resources
        /// </summary>
        public virtual void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        #endregion
    }
}
