/*
 * A menu entry that stores its placement, state flags, textures, font and colors, answers hit
 * tests and draws itself through the shared sprite batch. Its size comes from an explicit width
 * and height or falls back to the background texture. Alpha changes are pushed into every stored
 * color, so later color setters keep the current transparency. Render then scales those colors
 * again by the per-call alpha and the disabled state. Highlighting plays a sound and shows the
 * attached popup, which is updated and rendered through this item. CenterText must be called after
 * size, text and font are set, because the text position is stored rather than recomputed.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

using NortaZo.Graphics;

namespace TD
{
    public class MenuItem : IDisposable
    {

        #region Properties

        // Indicates since the last call to free the object data, whether this object has been disposed
        private bool _isDisposed = false;

        //
        //	Name (string)	
        //	The internal name of the menu item
        //

        private string _name;
        public string Name
        {
            get { return _name; }
            set { _name = value; }
        }

        //
        //	_text (string)	
        //	The text displayed on the menu item
        //

        private string _text;
        public string Text
        {
            get { return _text; }
            set { _text = value; }
        }
        //
        //	Position (vector2)	
        //	The XNA position of the item's upper-left corner
        //	For simplicity, we'll assume that the entire menu rests in a 2D plane facing
        //  the camera.
        //

        public Vector2 Position = Vector2.Zero;

        //
        //	Center (Vector2)	
        //	The center position of the item
        //

        public Vector2 Center
        {
            // Integer halves of the size are used, so odd sizes round down. For example, Position
            // (10,20), Width 101 and Height 40 give Center (60,40). The setter is the inverse and
            // moves Position, not the size.
            get { return new Vector2(Position.X + Width / 2, Position.Y + Height / 2); }
            set { Position = new Vector2(value.X - Width / 2, value.Y - Height / 2); }
        }

        //
        //	TextPosition (Vector2)	
        //	The position of the font text
        //	For simplicity, we'll assume that the entire menu rests in a 2D plane facing
        //  the camera.
        //

        private Vector2 _textPosition = Vector2.Zero;
        public Vector2 TextPosition
        {
            get { return _textPosition; }
            set { _textPosition = value; }
        }

        //
        //	Height (int)	
        //	The Y-size of the menu item
        //

        private int? _height = null;
        public int Height
        {
            get
            {
                // An explicit height wins. Otherwise the background texture's height is used, and
                // with neither the item is 0 high. Width below follows the same rule.
                return _height.HasValue ? _height.Value : (_backgroundTexture != null ? _backgroundTexture.Height : 0);
            }
            set
            {
                _height = value;
            }
        }

        //
        //	Width (int)	
        //	The X-size of the menu item
        //

        private int? _width = null;
        public int Width
        {
            get
            {
                return _width.HasValue ? _width.Value : (_backgroundTexture != null ? _backgroundTexture.Width : 0);
            }
            set
            {
                _width = value;
            }
        }

        //
        //	Visible (bool)	
        //	Determines if the Item is visible
        //

        private bool _visible = true;
        public bool Visible
        {
            get { return _visible; }
            set { _visible = value; }
        }

        //
        //	Selected (bool)	
        //	Determines if the Item is in the selected state
        //
        private bool _selected;
        public bool Selected
        {
            get { return _selected; }
            set { _selected = value; }
        }

        //
        //  Silent (bool)   
        //  Determines if the Item should make noise when we interect with it
        //
        private bool _silent;
        public bool Silent
        {
            get { return _silent; }
            set 
            {
                _silent = value;
            }
        }

        //
        //	Highlighted (bool)	
        //	Determines if the Item is in the highlighted state
        //
        private bool _highlighted;
        public bool Highlighted
        {
            get { return _highlighted; }
            set
            {
                // The sound plays only on a false-to-true change and only when the item is not
                // silent, so setting true repeatedly each frame plays it once.
                if (value && !_highlighted && !_silent)
                {
                    Sound.Play("Menu Select 1");
                }
                _highlighted = value;
                // The popup's visibility simply follows the highlight state.
                if (_popup != null)
                    _popup.Visible = value;
            }
        }

        //
        //	Locked (bool)	
        //	Determines if the Item is in the locked state
        //
        private bool _locked;
        public bool Locked
        {
            get { return _locked; }
            set { _locked = value; }
        }

        private bool _disabled;
        public bool IsDisabled
        {
            get { return _disabled; }
            set { _disabled = value; }
        }

        private bool _renderOverlaysOnly;
        public bool RenderOverlaysOnly
        {
            get { return _renderOverlaysOnly; }
            set { _renderOverlaysOnly = value; }
        }

        //
        //	BackgroundTexture (Texture2D)	
        //	The texture that is bound when the item is in its non-hightlighted, normal state
        //

        private Texture2D _backgroundTexture;
        public Texture2D BackgroundTexture
        {
            get { return _backgroundTexture; }
            set { _backgroundTexture = value; }
        }

        //
        //	TextTexture (Texture2D)	
        //	The texture that is bound containing the menu item text
        //

        private Texture2D _textTexture;
        public Texture2D TextTexture
        {
            get { return _textTexture; }
            set { _textTexture = value; }
        }

        //
        //	HighlightTexture (Texture2D)	
        //	The texture that is bound when the item is in its highlighted state
        //

        private Texture2D _highlightTexture;
        public Texture2D HighlightTexture
        {
            get { return _highlightTexture; }
            set { _highlightTexture = value; }
        }

        //
        //	LockedTexture (Texture2D)	
        //	The texture that is bound when the item is in its locked state
        //

        private Texture2D _lockedTexture;
        public Texture2D LockedTexture
        {
            get { return _lockedTexture; }
            set { _lockedTexture = value; }
        }

        private Texture2D _tagTexture;
        public Texture2D TagTexture
        {
            get { return _tagTexture; }
            set { _tagTexture = value; }
        }

        //
        //	TextFont (SpriteFont)	
        //	The font that is bound to when rendering the menu item text
        //

        private SpriteFont _textFont;
        public SpriteFont TextFont
        {
            get { return _textFont; }
            set { _textFont = value; }
        }

        //
        //	TextColor (Color)	
        //	The Color used when rendering the item when it is not highlighted
        //

        private Color _textColor = Color.White;
        public Color TextColor
        {
            get { return _textColor; }
            // The alpha of the passed color is discarded and replaced by the current item alpha.
            // After Alpha = 0.5, an opaque red becomes red with A = 127.
            set { _textColor = new Color(value, _alphaColor.A); }
        }

        private Color _hightlightTextColor = Color.White;
        public Color HightlightTextColor
        {
            get { return _hightlightTextColor; }
            set { _hightlightTextColor = new Color(value, _alphaColor.A); }
        }

        private bool _useTextColorForTextures = false;
        public bool UseTextColorForTextures
        {
            get { return _useTextColorForTextures; }
            set { _useTextColorForTextures = value; }
        }

        private float _alpha = 1.0f;
        public float Alpha
        {
            get { return _alpha; }
            set
            {
                // Expected range is 0 to 1. The byte cast truncates, so 0.5 gives 127 rather than
                // 128.
                _alpha = value;
                // Set the alpha color to be the alpha value adjusted 0-"255"
                _alphaColor = new Color(_alphaColor, (byte)(_alpha * 255));
                // The new alpha is copied into both text colors and the overlay color. This
                // overwrites any alpha set earlier through OverlayAlpha.
                _textColor = new Color(_textColor, _alphaColor.A);
                _hightlightTextColor = new Color(_hightlightTextColor, _alphaColor.A);
                _overlayAlphaColor = new Color(_overlayAlphaColor, _alphaColor.A);
            }
        }

        private Color _alphaColor = Color.White;
        public Color BackgroundColor
        {
            get { return _alphaColor; }
            // Backed by the same field as the alpha, so setting a color keeps the current
            // transparency instead of the passed color's alpha.
            set { _alphaColor = new Color(value, _alphaColor.A); }
        }

        private float _overlayAlpha = 1;
        public float OverlayAlpha
        {
            get { return _overlayAlpha; }
            set
            {
                _overlayAlpha = value;
                // Changes only the overlay color used for highlight, locked and tag textures. A
                // later Alpha assignment replaces this value again.
                _overlayAlphaColor = new Color(_overlayAlphaColor, (byte)(_overlayAlpha * 255));
            }
        }
        private Color _overlayAlphaColor = Color.White;

        private MenuPopup _popup;
        public MenuPopup Popup
        {
            get { return _popup; }
            set { _popup = value; }
        }
        private Vector2 _tagPositionDelta = Vector2.Zero;

        #endregion

        #region Initialization

        /// <summary>
        /// An empty item with no textures or font reports a size of 0 by 0 until Width, Height or
        /// BackgroundTexture is set.
        /// </summary>
        public MenuItem()
        {
        }

        public MenuItem(string name, Vector2 position, int width, int height,
            Texture2D highlightTexture, Texture2D lockedTexture)
        {
            // The name doubles as the displayed text in every constructor that takes one.
            _name = _text = name;
            this.Position = position;
            _width = width;
            _height = height;
            _highlightTexture = highlightTexture;
            _lockedTexture = lockedTexture;
            // This overlay-only item has no background or text texture. The flag also skips them
            // in Render if they are assigned later, so only highlight, locked, tag, font text and
            // popup draw.
            _renderOverlaysOnly = true;
        }

        public MenuItem(string name, Vector2 position,
            Texture2D backgroundTexture, Texture2D textTexture,
            Texture2D highlightTexture, Texture2D lockedTexture)
        {
            _name = _text = name;
            this.Position = position;
            _backgroundTexture = backgroundTexture;
            _textTexture = textTexture;
            _highlightTexture = highlightTexture;
            _lockedTexture = lockedTexture;
        }

        public MenuItem(string name, Vector2 position,
            Texture2D backgroundTexture, Texture2D textTexture,
            Texture2D highlightTexture, Texture2D lockedTexture,
            SpriteFont textFont, Color textColor, Color highlightTextColor)
        {
            _name = _text = name;
            this.Position = position;
            _backgroundTexture = backgroundTexture;
            _textTexture = textTexture;
            _highlightTexture = highlightTexture;
            _lockedTexture = lockedTexture;
            _textFont = textFont;
            // The colors go through the properties, so they take the alpha of the background
            // color, which is fully opaque at construction.
            this.TextColor = textColor;
            this.HightlightTextColor = highlightTextColor;
            // With this flag, the text texture is tinted with the text or highlight text color
            // instead of the background color.
            _useTextColorForTextures = true;
        }

        public MenuItem(string name, Vector2 position,
            Texture2D backgroundTexture, Texture2D highlightTexture, Texture2D lockedTexture,
            SpriteFont textFont, Color textColor, Color highlightTextColor)
        {
            _name = _text = name;
            this.Position = position;
            _backgroundTexture = backgroundTexture;
            _highlightTexture = highlightTexture;
            _lockedTexture = lockedTexture;
            _textFont = textFont;
            this.TextColor = textColor;
            this.HightlightTextColor = highlightTextColor;
        }

        public MenuItem(string name, Vector2 position,
            int width, int height,
            SpriteFont textFont, Color textColor, Color highlightTextColor)
        {
            _name = _text = name;
            this.Position = position;
            _width = width;
            _height = height;
            _textFont = textFont;
            this.TextColor = textColor;
            this.HightlightTextColor = highlightTextColor;
        }

        public void CenterText(ref Vector2 textOffset)
        {
            if (_textFont != null)
            {
                Vector2 pos = this.Position;
                Vector2 extents = _textFont.MeasureString(_text);
                // For example, Position (100,50), Width 200, Height 40, text measuring 80x20 and
                // offset (0,2) give X = 100 + 60 + 0 = 160 and Y = 50 + 10 + 2 = 62. Without a
                // font the stored position is left unchanged.
                pos.X += (this.Width - extents.X) / 2 + textOffset.X;
                pos.Y += (this.Height - extents.Y) / 2 + textOffset.Y;
                _textPosition = pos;
            }
        }

        #endregion


        public void Update(ref TimeSpan time, ref TimeSpan elapsedTime)
        {
            // The popup receives time only through this call, so an item that is not updated
            // leaves its popup static.
            if (_popup != null)
                _popup.Update(ref time, ref elapsedTime);
        }

        public void SetTag(Texture2D tagTexture, ref Vector2 distanceFromPosition)
        {
            _tagTexture = tagTexture;
            // The tag is drawn at Position plus this delta, so it moves with the item.
            _tagPositionDelta = distanceFromPosition;
        }

        /// <summary>
        /// Deselect the menu item.
        /// </summary>
        public void Deselect()
        {
            // Writes the fields directly, bypassing the Highlighted setter. No sound plays and the
            // popup's Visible flag keeps its last value, although Render still skips the popup
            // once the item is not highlighted.
            _highlighted = false;
            _selected = false;
        }




        /// <summary>
        /// Determine if an specified position overlaps the menu item.
        /// </summary>
        public bool IsOverItem(ref Vector2 position)
        {
            // Hidden items never report a hit.
            if (!_visible)
                return false;

            // All four edges are inclusive. With a size of 0 only a position exactly on the corner
            // matches.
            if (position.X >= this.Position.X &&
                position.X <= (this.Position.X + this.Width) &&
                position.Y >= this.Position.Y &&
                position.Y <= (this.Position.Y + this.Height))
                return true;

            return false;
        }

        /// <summary>
        /// Rendering the menu item.
        /// </summary>
        public void Render(float alpha)
        {
            // Nothing is drawn for a hidden item or a zero alpha, including the popup.
            if (!_visible || alpha == 0)
                return;

            // Normal
            // When not in the higlighted or locked state, render the background and the text textures
            // to create the default menu item representation
            Color finalAlphaColor = this._alphaColor;
            Color finalOverlayAlphaColor = this._overlayAlphaColor;
            Color finalTextColor = this._textColor;
            Color finalHightlightTextColor = this._hightlightTextColor;
            // Work copies are scaled so the stored colors keep their alpha across frames.
            if (alpha < 1f || _disabled)
            {
                if (_disabled)
                {
                    // A disabled item fades each layer by its own factor on top of the call alpha.
                    // At alpha 1 an opaque background becomes about 40 percent opaque, text 85
                    // percent, highlighted text 50 percent and overlays 20 percent.
                    Vector4 v = finalAlphaColor.ToVector4();
                    v.W *= alpha * 0.4f;
                    finalAlphaColor = new Color(v);
                    v = finalOverlayAlphaColor.ToVector4();
                    v.W *= alpha * 0.2f;
                    finalOverlayAlphaColor = new Color(v);
                    v = finalTextColor.ToVector4();
                    v.W *= alpha * 0.85f;
                    finalTextColor = new Color(v);
                    v = finalHightlightTextColor.ToVector4();
                    v.W *= alpha * 0.5f;
                    finalHightlightTextColor = new Color(v);
                }
                else
                {
                    Vector4 v = finalAlphaColor.ToVector4();
                    v.W *= alpha;
                    finalAlphaColor = new Color(v);
                    v = finalOverlayAlphaColor.ToVector4();
                    v.W *= alpha;
                    finalOverlayAlphaColor = new Color(v);
                    v = finalTextColor.ToVector4();
                    v.W *= alpha;
                    finalTextColor = new Color(v);
                    v = finalHightlightTextColor.ToVector4();
                    v.W *= alpha;
                    finalHightlightTextColor = new Color(v);
                }
            }

            // The draw order below sets the layering: background, highlight, text texture, font
            // text, locked overlay, tag, then popup on top.
            if (!_renderOverlaysOnly)
            {
                if (_backgroundTexture != null)
                {
                    GraphicsManager.Instance.SpriteBatch.Draw(_backgroundTexture,
                        this.Position, finalAlphaColor);
                }
            }

            if (_highlighted)
            {
                if (_highlightTexture != null)
                {
                    GraphicsManager.Instance.SpriteBatch.Draw(_highlightTexture,
                    this.Position, finalOverlayAlphaColor);
                }
            }

            if (!_renderOverlaysOnly)
            {
                if (_textTexture != null)
                {
                    // The text texture follows the highlight state only when tinting by text color
                    // is enabled. Otherwise it uses the background color.
                    GraphicsManager.Instance.SpriteBatch.Draw(_textTexture,
                        this.Position, _useTextColorForTextures ? (_highlighted ? finalHightlightTextColor : finalTextColor) : finalAlphaColor);
                }
            }

            // Font text is drawn at the stored text position, not at Position, so it does not move
            // with the item unless CenterText or TextPosition is used again.
            if (_textFont != null && !String.IsNullOrEmpty(this.Text))
            {
                GraphicsManager.Instance.SpriteBatch.DrawString(_textFont, _text,
                    _textPosition, _highlighted ? finalHightlightTextColor : finalTextColor);
            }

            // The locked overlay is drawn after the text, so it covers the label.
            if (_locked)
            {
                if (_lockedTexture != null)
                {
                    GraphicsManager.Instance.SpriteBatch.Draw(_lockedTexture, this.Position,
                        finalOverlayAlphaColor);
                }
            }

            if (_tagTexture != null)
            {
                GraphicsManager.Instance.SpriteBatch.Draw(_tagTexture, this.Position + _tagPositionDelta,
                    finalOverlayAlphaColor);
            }

            // The popup gets the raw call alpha, not the disabled factors.
            if (_popup != null && _highlighted)
            {
                _popup.Render(alpha);
            }
        }


        /// <summary>
        /// Draws at the stored alphas without extra fading.
        /// </summary>
        public void Render()
        {
            Render(1);
        }

        public override string ToString()
        {
            return string.Format("\"{0}\" {1} : Locked: {2}", _name, Position, _locked);
        }


        #region Dispose

        protected void Dispose(bool all)
        {
            if (!_isDisposed)
            {
                // Only clears the four texture references held by this item. The tag texture, font
                // and popup are left as they are.
                if (_backgroundTexture != null)
                {
                    _backgroundTexture = null;
                }
                if (_textTexture != null)
                {
                    _textTexture = null;
                }
                if (_highlightTexture != null)
                {
                    _highlightTexture = null;
                }
                if (_lockedTexture != null)
                {
                    _lockedTexture = null;
                }
            }
            // Set outside the check, so repeated calls do nothing further.
            _isDisposed = true;
        }
        public void Dispose()
        {
            // Dispose off the objects
            Dispose(true);
            GC.SuppressFinalize(this);
        }
        #endregion
    }
}
