/*
 * Full-screen pixelation that animates over Duration. The constructor takes the shader's
 * horizontal and vertical pixel-count parameters and sets them to the back buffer size, which is
 * one cell per screen pixel. Activate starts a countdown from Duration. Each Update subtracts the
 * elapsed time and sets each count to the back buffer size divided by the current pixel size. When
 * the time runs out, both counts return to full resolution and IsActive turns false.
 */
namespace NortaZo.Graphics
{
    using System;
    using Microsoft.Xna.Framework.Graphics;

    public class PixelateSceneEffectWrapper : EffectWrapper, ISupportFullScene, ISupportFade
    {
        /*----------------------------------
         * Private Fields (Effect)
         *---------------------------------*/
        float _maxWidth;
        EffectParameter _width;

        float _maxHeight;
        EffectParameter _height;

        /*----------------------------------
         * Private Fields (Application)
         *---------------------------------*/
        FadeDirection _direction = FadeDirection.FadeOut;
        TimeSpan _current = TimeSpan.Zero;
        TimeSpan _duration = TimeSpan.Zero;
        float _maxPixelSize = 50f;

        /*----------------------------------
         * Public Properties (ISupportFullScene)
         *---------------------------------*/
        public bool IsActive
        {
            // The effect counts as active only while some countdown time remains.
            get { return (_current > TimeSpan.Zero); }
        }

        public FadeDirection Direction
        {
            get { return _direction; }
            set { _direction = value; }
        }

        public TimeSpan Duration
        {
            get { return _duration; }
            set { _duration = value; }
        }

        public float MaxPixelSize
        {
            get { return _maxPixelSize; }
            set { _maxPixelSize = value; }
        }

        public float Width
        {
            get { return _width.GetValueSingle(); }
            set { _width.SetValue(value); }
        }

        public float Height
        {
            get { return _height.GetValueSingle(); }
            set { _height.SetValue(value); }
        }

        /*----------------------------------
         * Constructors
         *---------------------------------*/
        public PixelateSceneEffectWrapper()
            : base("Shaders/Pixelate")
        {
            // Reading Effect here loads and clones the shader, so content must already be loadable
            // when the wrapper is constructed.
            _width = Effect.Parameters["HorizontalPixelCounts"];
            _height = Effect.Parameters["VerticalPixelCounts"];

            var parameters = GraphicsManager.Instance.GraphicsDevice.PresentationParameters;
            _maxWidth = parameters.BackBufferWidth;
            Width = _maxWidth;

            _maxHeight = parameters.BackBufferHeight;
            Height = _maxHeight;
        }

        public void Activate()
        {
            // Duration must be set before this call; with a zero Duration the effect never becomes
            // active.
            _current = _duration;
        }

        public void Update(ref TimeSpan totalTime, ref TimeSpan elapsedTime)
        {
            _current -= elapsedTime;
            if (_current > TimeSpan.Zero)
            {
                float pixelSize = 0f;
                // The ratio falls from 1 toward 0 as the countdown runs.
                double currentRatio = _current.TotalMilliseconds / _duration.TotalMilliseconds;

                if (_direction == FadeDirection.FadeOut)
                {
                    // FadeOut makes the pixels grow from 0 toward the maximum. With max 50 and
                    // ratio 0.8, the size is 10. FadeIn makes them shrink: the same ratio gives
                    // 40.
                    pixelSize = (float)(_maxPixelSize - _maxPixelSize * currentRatio);
                }
                else 
                { 
                    pixelSize = (float)(_maxPixelSize * currentRatio);
                }

                // With a 1280-wide back buffer and a pixel size of 10, this gives 128 cells
                // across. Sizes below 1 give counts above the back buffer size.
                Width = _maxWidth / pixelSize;
                Height = _maxHeight / pixelSize;
            }
            else 
            { 
                // Once the countdown ends, full resolution is restored so the scene shows
                // unpixelated.
                Width = _maxWidth; 
                Height = _maxHeight; 
            }
        }
    }
}
