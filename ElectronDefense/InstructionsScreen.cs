/*
 * Shows a popup screen that pages through a list of instruction textures under a header, and can
 * fade the whole screen in or out. A forward or back request slides the new page in from one
 * screen edge while the old page slides out. The constructor lays out the header, arrows, button
 * prompt and page counter from the viewport and the game's safe area, using the first page's size.
 * Each Update first advances any fade, then either moves a running slide or, when idle, reads
 * gamepad input to start a slide or finish the screen. Draw renders both pages while a slide runs,
 * and otherwise the resting page with its button prompt and arrows, all tinted by the shared
 * opacity.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Media;

using NortaZo.Graphics;
using NortaZo.Core;

namespace TD
{
	/// <summary>
	/// Marked as a popup and set Active as soon as it is built; it ends by setting GameState to
	/// Completed, which HandleInput does on B, Back, or A on the last page.
	/// </summary>
	public class InstructionsScreen : GameScreen
	{
        #region Fields

        #region Members

        /// <summary>
        /// Page textures in display order; valid indices run from 0 to _lastPage, and the
        /// constructor reads _pages[0], so the list must not be empty.
        /// </summary>
        private IList<Texture2D> _pages;
        private Texture2D _buttons;
        private SpriteFont _largeFont;
        private SpriteFont _smallFont;
        private HUDLabel _header = new HUDLabel();
        private MenuItem _previousArrow, _nextArrow;

        private float _height;                              
        private float _width;                               
        private float _centerY;
        private float _centerX;

        /// <summary>
        /// Resting top-left of the current page, or of the target page once a slide has begun; each
        /// page is centred on the screen by its own size.
        /// </summary>
        private Vector2 _pagePosition;                      
        /// <summary>
        /// Where the page sliding in is drawn; it starts at _leftPageX (one first-page width left
        /// of zero) or at _rightPageX (the screen width) and moves toward _pagePosition.
        /// </summary>
        private Vector2 _incomingPagePosition;              
        /// <summary>
        /// Where the page sliding out is drawn; it moves by the same amount as the incoming page
        /// each frame and is snapped to _pagePosition when the slide ends, so the next slide starts
        /// from rest.
        /// </summary>
        private Vector2 _outgoingPagePosition;              
        private Vector2 _pageNumberPosition;                
        private float _leftPageX;                           
        private float _rightPageX;                          

        private Vector2 _buttonPosition;                    
        private Vector2 _buttonTextPosition;                

        private string _buttonText = "Next Page";           

        private int _currentPage, _lastPage;                
        /// <summary>
        /// -1 while sliding back, 1 while sliding forward, 0 when idle; during a slide the incoming
        /// page index is _currentPage plus this value.
        /// </summary>
        private int _transitionDirection;                   
        private TimeSpan _transitionTime = new TimeSpan(0, 0, 0, 0, 250);   
        /// <summary>
        /// Pixels per second for a slide, set in the constructor so a page crosses its full
        /// distance in _transitionTime.
        /// </summary>
        private double _perSecondDelta = 1.0f;              

        private string _pageNumber;                         

        private Color _color_DarkBlue = new Color(0, 111, 184);
        private Color _color_LightBlue = new Color(139, 210, 255);

        // fading stuff
        private bool _fade;                                 
        private Fading _fading;                             
        private TimeSpan _fadeTime = new TimeSpan(0, 0, 0, 0, 250);
        /// <summary>
        /// White, with W as the opacity of the whole screen; pages, button and arrows use it
        /// directly, and the text colours scale their own alpha by it.
        /// </summary>
        private Vector4 _alphaColor = Color.White.ToVector4();

        #endregion

        #endregion

        #region Properties
        /// <summary>
        /// Jumps straight to a page with no slide: re-centres both rest positions on that page's
        /// size, parks the incoming position off the left edge and refreshes the counter. The value
        /// must be a valid index into _pages.
        /// </summary>
        public int CurrentPage
        {
            get { return _currentPage; }
            set
            {
                _currentPage = value;
                _pagePosition = _outgoingPagePosition = new Vector2(_centerX - _pages[_currentPage].Width / 2, _centerY - _pages[_currentPage].Height / 2);
                _incomingPagePosition = new Vector2(_leftPageX, _pagePosition.Y);
                SetPageNumber();
            }
        }

        public bool Fade
        {
            get { return _fade; }
            set { _fade = value; }
        }

        public TimeSpan FadeTime
        {
            get { return _fadeTime; }
            set { _fadeTime = value; }
        }

        public Fading Fading
        {
            get { return _fading; }
            protected set { _fading = value; }
        }

        public Vector4 AlphaColor
        {
            get { return _alphaColor; }
            protected set { _alphaColor = value; }
        }
        #endregion

        #region Constructor
        public InstructionsScreen(bool fade, string header, IList<Texture2D> pages) : base(TDGame.Instance.Camera)
		{
            IsPopup = true;

            this.Fade = fade;

            // get the window dimensions from the graphics device
            _width = GraphicsManager.Instance.GraphicsDevice.Viewport.Width;
            _height = GraphicsManager.Instance.GraphicsDevice.Viewport.Height;
            _centerX = _width / 2.0f;
            _centerY = _height / 2.0f;
            
            _pages = pages;
            _lastPage = _pages.Count - 1;
            _largeFont = GraphicsManager.Instance.Content.Load<SpriteFont>("fonts\\hud_zorque_large");
            _smallFont = GraphicsManager.Instance.Content.Load<SpriteFont>("fonts\\hud_zorque_small_medium");

            Color _headerTextColor;
            Colors.TitleStartTextColor(out _headerTextColor);
            _header.Font = GraphicsManager.Instance.Content.Load<SpriteFont>("fonts\\hud_zorque_XL");
            _header.Color = _headerTextColor;
            _header.Value = header;
            _header.PositionAnchor = PositionAnchor.Center;

            // The header is anchored at its centre, so offsetting by half its height puts its top
            // edge on the safe area's top.
            _header.Position = new Vector2(TDGame.Instance.SafeArea.Center.X, TDGame.Instance.SafeArea.Top + _header.Height / 2.0f);

            Texture2D _previousArrowTexture = GraphicsManager.Instance.Content.Load<Texture2D>(@"textures\Instructions\help_left_arrow");
            Texture2D _previousArrowTextureHL = GraphicsManager.Instance.Content.Load<Texture2D>(@"textures\Instructions\help_left_arrow_hl");
            // The left arrow's right side sits 35 pixels left of the first page's left edge,
            // pushed right if the arrow would cross the safe area's left edge; both arrows are
            // placed once from page 0's width, so pages of other widths do not move them.
            float _previousArrowX = (_centerX - (_pages[0].Width / 2)) - 35.0f;
            _previousArrowX = MathHelper.Max(_previousArrowX - _previousArrowTexture.Width, TDGame.Instance.SafeArea.Left);
	        _previousArrow = new MenuItem(
                "Left",
		        new Vector2(_previousArrowX, _centerY), 
		        _previousArrowTexture,
		        null,
		        _previousArrowTextureHL,
		        _previousArrowTextureHL);

            Texture2D _nextArrowTexture = GraphicsManager.Instance.Content.Load<Texture2D>(@"textures\Instructions\help_right_arrow");
            Texture2D _nextArrowTextureHL = GraphicsManager.Instance.Content.Load<Texture2D>(@"textures\Instructions\help_right_arrow_hl");
            float _nextArrowX = _centerX + (_pages[0].Width / 2) + 35.0f;
            // Mirrors the left arrow: 35 pixels right of the page, clamped so the arrow's right
            // side stays inside the safe area.
            _nextArrowX = MathHelper.Min(_nextArrowX, TDGame.Instance.SafeArea.Right - _nextArrowTexture.Width);
	        _nextArrow = new MenuItem(
                "Right",
                new Vector2(_nextArrowX, _centerY), 
                _nextArrowTexture,
		        null,
		        _nextArrowTextureHL,
		        _nextArrowTextureHL);

            _buttons = GraphicsManager.Instance.Content.Load<Texture2D>(@"textures\Instructions\help_buttons");

            _leftPageX = -_pages[0].Width;
            _rightPageX = _width;
            _pagePosition = _outgoingPagePosition = new Vector2(_centerX - _pages[0].Width / 2, _centerY - _pages[0].Height / 2);
            _incomingPagePosition = new Vector2(_leftPageX, _pagePosition.Y);

            // _currentPage is still 0 here, so a single-page list starts with Continue.
            _buttonText = (_currentPage == _lastPage ? "Continue" : "Next Page");

            _buttonPosition = new Vector2(TDGame.Instance.SafeArea.Right - _buttons.Width - 5, TDGame.Instance.SafeArea.Bottom - _buttons.Height - 5);
            // The text is right-aligned to a point 72 pixels into the button image, so its right
            // edge stays fixed whichever label is shown.
            _buttonTextPosition = new Vector2(_buttonPosition.X + 72.0f - _smallFont.MeasureString(_buttonText).X, _buttonPosition.Y + 4.0f);

            // Distance from the rest X to the right edge, divided by 0.25 s. With a 1280-wide
            // viewport and an 800-wide first page the rest X is 240, giving 1040 / 0.25 = 4160
            // pixels per second; a slide from the left starts at -800 and covers the same 1040
            // pixels.
            _perSecondDelta = (_width - _pagePosition.X) / _transitionTime.TotalSeconds;

            SetPageNumber();
            
            GameState = GameState.Active;
        }
        #endregion

        #region Helper Methods
        private void SetPageNumber()
        {
            // The counter is one-based, so index 2 of 5 pages shows Page 3 / 5; it is
            // right-aligned 5 pixels inside the safe area's right edge and must be re-measured
            // whenever the text changes.
            _pageNumber = string.Format("Page {0} / {1}", _currentPage + 1, _lastPage + 1);
            _pageNumberPosition = new Vector2(TDGame.Instance.SafeArea.Right - _smallFont.MeasureString(_pageNumber).X - 5.0f,
                TDGame.Instance.SafeArea.Top + 2);
        }

        /// <summary>
        /// Acts only when Fade is on; starts opacity near zero and lets Update raise it to 1.
        /// </summary>
        public void FadeIn()
        {
            if (Fade == true)
            {
                _alphaColor.W = 0.01f;
                _fading = Fading.In;
            }
        }

        /// <summary>
        /// Acts only when Fade is on; starts at full opacity and lets Update lower it to 0.
        /// </summary>
        public void FadeOut()
        {
            if (Fade == true)
            {
                _alphaColor.W = 1.0f;
                _fading = Fading.Out;
            }
        }
        #endregion

        #region Update Methods

        /// <summary>
        /// Sets GameState or _transitionDirection from the active gamepad; Update calls it only
        /// while no slide is running, and the page limits keep forward input off the last page and
        /// back input off the first.
        /// </summary>
        private void HandleInput()
        {
            // Allow the user to quit using the back button, pressing the A button on the last page, or the B button.
            if (XInputHelper.ActiveGamePad.BPressed || XInputHelper.ActiveGamePad.BackPressed || (XInputHelper.ActiveGamePad.APressed == true && _currentPage == _lastPage))
            {
                // Exit wins over paging because this branch is tested first; with fading on, the
                // screen then fades out, and once opacity reaches 0 Update stops handling slides
                // and input.
                GameState = GameState.Completed;

                if (Fade == true)
                    FadeOut();
            }
            // Go forward
            else if ((XInputHelper.ActiveGamePad.APressed || XInputHelper.ActiveGamePad.RightPressed || XInputHelper.ActiveGamePad.RightShoulderPressed || 
                      XInputHelper.ActiveGamePad.RightTriggerPressed || XInputHelper.ActiveGamePad.ThumbStickLeftX > 0.0f) && (_currentPage < _lastPage))
            {
                // Any rightward stick deflection counts, as do the shoulder and trigger. Only the
                // direction is set here; Update then places the incoming page.
                _transitionDirection = 1;
            }
            // Go back
            else if ((XInputHelper.ActiveGamePad.LeftPressed || XInputHelper.ActiveGamePad.LeftShoulderPressed || XInputHelper.ActiveGamePad.LeftTriggerPressed || 
                      XInputHelper.ActiveGamePad.ThumbStickLeftX < 0.0f) && (_currentPage > 0))
            {
                _transitionDirection = -1;
            }

            HandleMouse();
        }

        private void HandleMouse()
        {
        }

        /// <summary>
        /// Order matters: the fade runs first, and slides and input are handled only when no fade
        /// is running and the screen is at least partly visible.
        /// </summary>
        public override void Update(GameTime gameTime, bool otherScreenHasFocus, bool coveredByOtherScreen)
        {
            base.Update(gameTime, otherScreenHasFocus, coveredByOtherScreen);

            if (Fade == true && _fading != TD.Fading.None)
            {
                Vector4 tempAlphaColor = this.AlphaColor;
                // The integer value of Fading scales the step, so its sign sets the direction.
                // With a 250 ms fade and a 1/60 s frame, a magnitude-1 step is about 0.067,
                // reaching the clamp in about 15 frames.
                tempAlphaColor.W = MathHelper.Clamp(tempAlphaColor.W + (float)((int)this.Fading * gameTime.ElapsedGameTime.TotalSeconds / _fadeTime.TotalSeconds), 0.0f, 1.0f);
                // Exact comparison works because Clamp returns the bound itself once it is
                // reached.
                if (tempAlphaColor.W == 0.0f || tempAlphaColor.W == 1.0f)
                    _fading = TD.Fading.None;

                this.AlphaColor = tempAlphaColor;
            }

            // Zero opacity with no fade running, as after a fade-out, freezes the screen: no slide
            // moves and no input is read.
            if (_fading == TD.Fading.None && this.AlphaColor.W > 0.0f)
            {
                if (_transitionDirection < 0)
                {
                    // Frame-rate independent step. The page may overshoot its rest X by up to one
                    // step; that is never drawn, because the slide is finished in this same Update
                    // before Draw runs.
                    float _movementAmount = (float)(gameTime.ElapsedGameTime.TotalSeconds * _perSecondDelta);
                    _incomingPagePosition.X += _movementAmount;
                    _outgoingPagePosition.X += _movementAmount;

                    // The incoming page has arrived. The outgoing slot becomes the new rest
                    // position and the index drops by one, which makes the arrived page the
                    // current one for Draw.
                    if (_incomingPagePosition.X >= _pagePosition.X)
                    {
                        _outgoingPagePosition = _pagePosition;

                        _transitionDirection = 0;

                        // Leaving the last page, so the prompt goes back from Continue to Next
                        // Page and is re-aligned.
                        if (_currentPage == _lastPage)
                        {
                            _buttonText = "Next Page";
                            _buttonTextPosition.X = _buttonPosition.X + 72.0f - _smallFont.MeasureString(_buttonText).X;
                        }

                        _currentPage--;
                        SetPageNumber();
                    }
                }
                else if (_transitionDirection > 0)
                {
                    float _movementAmount = (float)(gameTime.ElapsedGameTime.TotalSeconds * _perSecondDelta);
                    _incomingPagePosition.X -= _movementAmount;
                    _outgoingPagePosition.X -= _movementAmount;

                    if (_incomingPagePosition.X <= _pagePosition.X)
                    {
                        _outgoingPagePosition = _pagePosition;

                        _transitionDirection = 0;

                        // The index is advanced before the last-page check, so the Continue label
                        // appears on arriving at the final page.
                        _currentPage++;
                        if (_currentPage == _lastPage)
                        {
                            _buttonText = "Continue";
                            _buttonTextPosition.X = _buttonPosition.X + 72.0f - _smallFont.MeasureString(_buttonText).X;
                        }
                        SetPageNumber();
                    }
                }
                else
                {
                    // Idle: read input, and if a slide was requested, compute the target rest
                    // position from the target page's own size and place the incoming page at the
                    // matching edge.
                    HandleInput();

                    if (_transitionDirection < 0)
                    {
                        _incomingPagePosition.X = _leftPageX;
                        // In range because HandleInput sets -1 only when _currentPage > 0.
                        _pagePosition = new Vector2(_centerX - _pages[_currentPage - 1].Width / 2, _centerY - _pages[_currentPage - 1].Height / 2);
                        _incomingPagePosition.Y = _pagePosition.Y;
                    }
                    else if (_transitionDirection > 0)
                    {
                        _incomingPagePosition.X = _rightPageX;
                        // In range because HandleInput sets 1 only when _currentPage < _lastPage.
                        _pagePosition = new Vector2(_centerX - _pages[_currentPage + 1].Width / 2, _centerY - _pages[_currentPage + 1].Height / 2);
                        _incomingPagePosition.Y = _pagePosition.Y;
                    }
                }
            }
        }
        #endregion

        #region Draw Methods
        /// <summary>
        /// During a slide this draws the outgoing and incoming pages and the counter, then returns
        /// early, so the button prompt and arrows stay hidden until the slide ends.
        /// </summary>
        public override void Draw(GameTime gameTime)
        {
            _header.Draw(GraphicsManager.Instance.SpriteBatch);

            if (_transitionDirection != 0)
            {
                GraphicsManager.Instance.SpriteBatch.Draw(_pages[_currentPage], _outgoingPagePosition, new Color(this.AlphaColor));
                GraphicsManager.Instance.SpriteBatch.Draw(_pages[_currentPage + _transitionDirection], _incomingPagePosition, new Color(this.AlphaColor));

                // Draw here so we can fade with the page
                Vector4 _lightBlue = _color_LightBlue.ToVector4();
                Vector4 _darkBlue = _color_DarkBlue.ToVector4();

                // The text colours carry their own alpha, so it is scaled by the screen opacity
                // rather than replaced; this is skipped at full opacity, where the product would
                // be unchanged.
                if (this.AlphaColor.W < 1.0f)
                {
                    _lightBlue.W *= this.AlphaColor.W;
                    _darkBlue.W *= this.AlphaColor.W;
                }

                GraphicsManager.Instance.SpriteBatch.DrawString(_smallFont, _pageNumber, _pageNumberPosition, new Color(_lightBlue));
                return;
            }
            else
            {
                Vector4 _lightBlue = _color_LightBlue.ToVector4();
                Vector4 _darkBlue = _color_DarkBlue.ToVector4();

                if (this.AlphaColor.W < 1.0f)
                {
                    _lightBlue.W *= this.AlphaColor.W;
                    _darkBlue.W *= this.AlphaColor.W;
                }

                GraphicsManager.Instance.SpriteBatch.Draw(_pages[_currentPage], _pagePosition, new Color(this.AlphaColor));
                GraphicsManager.Instance.SpriteBatch.DrawString(_smallFont, _pageNumber, _pageNumberPosition, new Color(_lightBlue));
                GraphicsManager.Instance.SpriteBatch.Draw(_buttons, _buttonPosition, new Color(this.AlphaColor));
                GraphicsManager.Instance.SpriteBatch.DrawString(_smallFont, _buttonText, _buttonTextPosition, new Color(_darkBlue));
            }

            // Arrows appear only where paging in that direction is possible, faded with the
            // screen.
            if (_currentPage > 0)
            {
                _previousArrow.Render(this.AlphaColor.W);
            }

            if (_currentPage < _lastPage)
            {
                _nextArrow.Render(this.AlphaColor.W);
            }
        }
        #endregion

        #region Dispose
        /// <summary>
        /// Sets each entry of the page list to null rather than disposing the textures; the list is
        /// held by reference, so the caller's entries become null as well. The _isDisposed guard
        /// keeps a second call from repeating this and the arrow disposal, though base.Dispose
        /// still runs each time.
        /// </summary>
        protected override void Dispose(bool all)
        {
            if (_isDisposed == false)
            {
                if (_pages != null)
                {
                    for (int i = 0; i < _pages.Count; i++)
                    {
                        if (_pages[i] != null)
                        {
                            _pages[i] = null;
                        }
                    }
                }
                
                // Dispose Managed
                _previousArrow.Dispose();
                _nextArrow.Dispose();
            }
            // Dispose Managed
            base.Dispose(all);

            // Declare Disposed
            _isDisposed = true;
        }
        #endregion
    }
}
