/*
 * Fades a zoom blur centred on the screen middle. Activate restarts a countdown from Duration, and
 * each Update shortens the countdown and sets BlurAmount from the fraction left, or to 0 once it
 * has run out.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace NortaZo.Graphics
{
    public class ZoomBlurEffectWrapper : EffectWrapper, ISupportFullScene, ISupportFade
    {
        private FadeDirection _direction = FadeDirection.FadeOut;
        private TimeSpan _current = TimeSpan.Zero;
        private TimeSpan _duration = TimeSpan.Zero;
        private float _maxAmount = 0.05F;

        private EffectParameter _center;
        private EffectParameter _amount;

        public ZoomBlurEffectWrapper()
            : base("Shaders/ZoomBlur")
        {
            _center = Effect.Parameters["Center"];
            _amount = Effect.Parameters["BlurAmount"];
            _center.SetValue(new Vector2(0.5F, 0.5F));
        }

        #region Effect Properties

        public bool IsActive
        {
            // True from Activate until Update has used up the duration; a zero Duration never
            // becomes active, so Update never divides by it.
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

        #endregion

        public void Activate()
        {
            _current = _duration;
        }

        #region Update

        public void Update(ref TimeSpan totalTime, ref TimeSpan elapsedTime)
        {
            _current -= elapsedTime;
            float amount = 0.0F;
            if (_current > TimeSpan.Zero)
            {
                // With Duration 1 s and 250 ms left, delta is 0.25: FadeOut gives 0.05 - 0.0125 =
                // 0.0375, growing toward 0.05 as time runs out, while FadeIn gives 0.0125,
                // shrinking toward 0.
                double delta = _current.TotalMilliseconds / _duration.TotalMilliseconds;
                amount = (float)(_direction == FadeDirection.FadeOut ? _maxAmount - (_maxAmount * delta) : _maxAmount * delta);
            }
            _amount.SetValue(amount);
        }

        #endregion
    }
}
