/*
 * Full-scene effect that drives the GrowablePoissonDisc shader's DiscRadius over a timed fade.
 * Activate starts a countdown from Duration. Update, called each frame, subtracts the elapsed time
 * and maps the remaining fraction onto a radius between 0 and MaxDiscRadius: it grows for FadeOut
 * and shrinks for FadeIn. When the countdown runs out, the radius is set to 0 and IsActive turns
 * false. Width and Height are seeded from the back buffer size when the wrapper is built.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Storage;

namespace NortaZo.Graphics
{
    public class GrowablePoissonDiscSceneEffectWrapper : EffectWrapper, ISupportFullScene, ISupportFade
    {
        /// <summary>
        /// True only from Activate until the Update where the countdown reaches zero; with a zero
        /// Duration it never becomes true.
        /// </summary>
        public bool IsActive { get { return _current > TimeSpan.Zero; } }

        #region ISupportFade Members

        /// <summary>
        /// Fade In or Out direction
        /// </summary>
        public FadeDirection Direction { get { return _direction; } set { _direction = value; } }

        /// <summary>
        /// How long the fading process takes
        /// </summary>
        public TimeSpan Duration { get { return _duration; } set { _duration = value; } }

        #endregion

        /// <summary>
        /// End radius of a FadeOut and start radius of a FadeIn; a change made mid-fade shows on
        /// the next Update.
        /// </summary>
        public float MaxDiscRadius { get { return _maxDiscRadius; } set { _maxDiscRadius = value; } }

        /// <summary>
        /// [GrowablePoissonDisc.fx]: Determines the radius of the discs used maximum
        /// </summary>
        public float DiscRadius { get { return _discRadius.GetValueSingle(); } set { _discRadius.SetValue(value); } }

        public float Width { get { return _width.GetValueSingle(); } set { _width.SetValue(value); } }
        public float Height { get { return _height.GetValueSingle(); } set { _height.SetValue(value); } }

        private EffectParameter _discRadius;
        private EffectParameter _width;
        private EffectParameter _height;

        private FadeDirection _direction = FadeDirection.FadeOut;
        private TimeSpan _current = TimeSpan.Zero;
        private TimeSpan _duration = TimeSpan.Zero;
        private float _maxDiscRadius = 25f;

        public GrowablePoissonDiscSceneEffectWrapper()
            : base("Shaders/GrowablePoissonDisc")
        {
            _discRadius = Effect.Parameters["DiscRadius"];
            _width = Effect.Parameters["Width"];
            _height = Effect.Parameters["Height"];

            // The back buffer size is read only once, so after a resolution change Width and
            // Height keep the old values unless they are set again.
            PresentationParameters presentation = GraphicsManager.Instance.GraphicsDevice.PresentationParameters;
            Width = presentation.BackBufferWidth;
            Height = presentation.BackBufferHeight;
        }

        public void Activate()
        {
            // Calling this mid-fade restarts the countdown from the full Duration rather than
            // continuing the current fade.
            _current = _duration;
        }

        public void Update(ref TimeSpan totalTime, ref TimeSpan elapsedTime)
        {
            // Subtracted before the check, so the first Update after Activate already shows one
            // frame of progress.
            _current -= elapsedTime;

            if (_current > TimeSpan.Zero)
            {
                float discRadius = 0f;

                // Fraction of time still left, falling from just under 1 toward 0; for example,
                // 250 ms left of 1000 ms gives 0.25.
                double currentRatio = _current.TotalMilliseconds / _duration.TotalMilliseconds;
                if (_direction == FadeDirection.FadeOut)
                {
                    // Grows from 0 toward the maximum: with a maximum of 25 and a ratio of 0.25
                    // the radius is 18.75.
                    discRadius = (float)(_maxDiscRadius - (_maxDiscRadius * currentRatio));
                }
                else
                {
                    // Shrinks with the ratio: with a maximum of 25 and a ratio of 0.25 the radius
                    // is 6.25.
                    discRadius = (float)(_maxDiscRadius * currentRatio);
                }

                DiscRadius = discRadius;
            }
            else
            {
                // Radius stays 0 on this and every later call until Activate runs again.
                DiscRadius = 0f;
            }
        }
    }
}
