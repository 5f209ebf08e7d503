/*
 * Reveals a label and its value one character at a time, like a typewriter: first the text, then
 * the value, then a pause before the line counts as finished. The constructor fixes both strings'
 * positions once from their measured widths and the chosen justification. Update advances a
 * character index from accumulated time, moves through the scroll states and plays a sound when
 * new characters appear. Draw shows the revealed prefix with a trailing underscore cursor. Nothing
 * updates or draws until BeginScrolling or ShowAll is called, because the state starts at None.
 */
using System;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using NortaZo.Graphics;

namespace TD
{
    public class LevelSummaryText
    {
        private string _text;
        private Vector2 _textPosition;
        private Color _textColor;

        private string _value;
        private Vector2 _valuePosition;
        private Color _valueColor;

        private SpriteFont _font;
        private Vector2 _position;
        private float _scrollSpeed;
        private float _elapsedSeconds;

        private int _scrollIndex = 0;
        /// <summary>
        /// Nothing in this class assigns this, so it stays 0 and the value starts revealing as soon
        /// as the text is done.
        /// </summary>
        float _valueDelay;
        /// <summary>
        /// Gap in pixels between the end of the text and the start of the value; RightTextAlign
        /// uses it too.
        /// </summary>
        float _betweenTextAndValueDistance = 24;
        float _startDelay = 0.2f;
        float _finishDelay = .4f;
        private bool _visible;

        private ScrollState _scrollState = ScrollState.None;

        private enum ScrollState
        {
            None,
            TextIsScrolling,
            ValueIsScrolling,
            WaitingToFinish,
            Finished
        }

        public Vector2 Position
        {
            get { return _position; }
            set { _position = value; }
        }

        public float RightTextAlign
        {
            // Works out to the x where the text ends, because the value is placed exactly this gap
            // after it.
            get { return _valuePosition.X - _betweenTextAndValueDistance; }
        }

        public float StartDelay
        {
            get { return _startDelay; }
            set { _startDelay = value; }
        }

        public float FinishDelay
        {
            get { return _finishDelay; }
            set { _finishDelay = value; }
        }

        public bool Visible
        {
            get { return _visible; }
            set { _visible = value; }
        }

        public bool FinishedScrolling
        {
            get { return _scrollState == ScrollState.Finished; }
        }
       
        public LevelSummaryText(Vector2 position, Justification align, float scrollSpeed,
                       string text, string value, Color textColor, Color valueColor,
                       SpriteFont font)
        {
            _position = position;
            _scrollSpeed = scrollSpeed;
            _text = text;
            _value = value;
            _textColor = textColor;
            _valueColor = valueColor;
            _font = font;

            // Widths are measured only here, so layout is fixed; setting Position later does not
            // move either string.
            float textWidth = font.MeasureString(_text).X;
            float valueWidth = font.MeasureString(_value).X;

            switch (align)
            {
                // Centres text, gap and value together: with X=400, text 100 wide and value 40
                // wide, the text starts at 318 and the value at 442, spanning 318 to 482.
                case Justification.Center:
                    _textPosition = new Vector2(
                        _position.X - ((textWidth + valueWidth + _betweenTextAndValueDistance) / 2f),
                        _position.Y);
                    break;
                case Justification.Right:
                    _textPosition = new Vector2(_position.X - textWidth, _position.Y);
                    break;
                case Justification.Left:
                    _textPosition = new Vector2(_position.X, _position.Y);
                    break;
            }
            // In every alignment the value sits one gap to the right of the text.
            _valuePosition = new Vector2(_textPosition.X + textWidth + _betweenTextAndValueDistance, 
                _textPosition.Y);
        }


        public void BeginScrolling()
        {
            _visible = true;
            _scrollState = ScrollState.TextIsScrolling;
            // Elapsed time is not cleared, and delays already set to 0 by an earlier run stay 0.
            _scrollIndex = 0;
        }

        public void ShowAll()
        {
            _visible = true;
            // Skips the animation: Update then returns at once and Draw shows both full strings.
            _scrollState = ScrollState.Finished;
        }
      

        public void Update(GameTime gameTime)
        {
            if (!_visible || _scrollState == ScrollState.None ||
                _scrollState == ScrollState.Finished)
            {
                return;
            }

            // Kept so the sound only plays on frames where the index changed.
            int startingIndex = _scrollIndex;

            _elapsedSeconds += (float)gameTime.ElapsedGameTime.TotalSeconds;

            if (_scrollState == ScrollState.TextIsScrolling)
            {
                if (_startDelay > 0)
                {
                    if (_elapsedSeconds >= _startDelay)
                    {
                        // Setting the delay to 0 marks it as spent, so later frames take the
                        // reveal branch with time counted from zero.
                        _elapsedSeconds = _startDelay = 0;
                    }
                }
                else
                {
                    // With 0.05 seconds per character and 0.17 seconds elapsed, 3 characters show;
                    // the count is capped at the string length.
                    _scrollIndex = Math.Min(_text.Length, (int)(_elapsedSeconds / _scrollSpeed));
                    if (_scrollIndex >= _text.Length)
                    {
                        _elapsedSeconds = 0;
                        _scrollState = ScrollState.ValueIsScrolling;
                        // Resetting the index to 0 differs from the text length, so the sound also
                        // plays on this switch unless the text is empty.
                        _scrollIndex = 0;
                    }
                }
            }
            else if (_scrollState == ScrollState.ValueIsScrolling)
            {
                if (_valueDelay > 0)
                {
                    if (_elapsedSeconds >= _valueDelay)
                    {
                        _elapsedSeconds = _valueDelay = 0;
                    }
                }
                else
                {
                    _scrollIndex = Math.Min(_value.Length, (int)(_elapsedSeconds / _scrollSpeed));
                    if (_scrollIndex >= _value.Length)
                    {
                        _elapsedSeconds = 0;
                        // The index stays at the value length, so Draw keeps the whole value and
                        // its cursor shown during the finish pause.
                        _scrollState = ScrollState.WaitingToFinish;
                    }
                }
            }
            else
            {
                if (_finishDelay > 0)
                {
                    if (_elapsedSeconds >= _finishDelay)
                    {
                        _elapsedSeconds = _finishDelay = 0;
                    }
                }
                else
                {
                    // Finished is reached one Update after the finish delay is used up.
                    _scrollState = ScrollState.Finished;
                }
            }

            if (_scrollIndex != startingIndex)
            {
                // Plays at most once per Update, even if several characters appeared in one frame.
                Sound.Play("Level Summary");
            }
        }

        public void Draw(float alpha)
        {
            if (!_visible || _scrollState == ScrollState.None)
            {
                return;
            }

            // The same alpha is applied to both colours so the text and value fade together.
            Color textColor = new Color(_textColor, alpha);
            Color valueColor = new Color(_valueColor, alpha);

            if (_scrollState == ScrollState.TextIsScrolling)
            {
                string drawnText = _text.Substring(0, _scrollIndex);
                GraphicsManager.Instance.SpriteBatch.DrawString(
                    _font, drawnText, _textPosition, textColor);
                // The underscore cursor is drawn at the end of the revealed prefix, measured with
                // the same font.
                GraphicsManager.Instance.SpriteBatch.DrawString(
                    _font, "_", new Vector2(_textPosition.X + _font.MeasureString(drawnText).X,
                                            _textPosition.Y), textColor);
            }
            else
            {
                // Once the text has finished revealing, it is drawn in full.
                GraphicsManager.Instance.SpriteBatch.DrawString(
                    _font, _text, _textPosition, textColor);
            }

            // The value stays hidden while the text is still revealing.
            if (_scrollState == ScrollState.ValueIsScrolling ||
                _scrollState == ScrollState.WaitingToFinish)
            {
                string drawnValue = _value.Substring(0, _scrollIndex);
                GraphicsManager.Instance.SpriteBatch.DrawString(
                    _font, drawnValue, _valuePosition, valueColor);
                GraphicsManager.Instance.SpriteBatch.DrawString(
                    _font, "_", new Vector2(_valuePosition.X + _font.MeasureString(drawnValue).X,
                                            _valuePosition.Y), valueColor);
            }
            else if (_scrollState == ScrollState.Finished)
            {
                GraphicsManager.Instance.SpriteBatch.DrawString(
                _font, _value, _valuePosition, valueColor);
            }
        }
    }
}
