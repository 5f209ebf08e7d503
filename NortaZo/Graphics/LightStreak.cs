/*
 * Animates the strength of a light-streak shader over a fixed duration. Activate starts a
 * countdown from Duration. Each Update shrinks the countdown by the elapsed time and sets Scale
 * from the remaining fraction, according to Direction. When the countdown ends, Scale goes back to
 * 0 and Attenuation to 1.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace NortaZo.Graphics
{
    public class LightStreak : EffectWrapper, ISupportFullScene, ISupportFade
    {
        #region Fields

        FadeDirection _direction = FadeDirection.FadeOut;
        TimeSpan _current = TimeSpan.Zero;
        TimeSpan _duration = TimeSpan.Zero;
        EffectParameter _brightThreshold;
        EffectParameter _scale;
        EffectParameter _attenuation;

        float _maxBrightness = 0.1f;

        #endregion

        #region Properties

        /// <summary>
        /// True from Activate until the countdown reaches zero. With a zero Duration, Activate
        /// never makes the streak active.
        /// </summary>
        public bool IsActive
        {
            get { return _current > TimeSpan.Zero; }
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
        public float MaxBrightness
        {
            get { return _maxBrightness; }
            set { _maxBrightness = value; }
        }
        public float BrightThreshold
        {
            get { return _brightThreshold.GetValueSingle(); }
            set { _brightThreshold.SetValue(value); }
        }
        public float Scale
        {
            get { return _scale.GetValueSingle(); }
            set { _scale.SetValue(value); }
        }
        public float Attenuation
        {
            get { return _attenuation.GetValueSingle(); }
            set { _attenuation.SetValue(value); }
        }

        #endregion

        #region Constructors

        public LightStreak()
            : base("Shaders/LightStreak")
        {
            _brightThreshold = Effect.Parameters["BrightThreshold"];
            _scale = Effect.Parameters["Scale"];
            _attenuation = Effect.Parameters["Attenuation"];
            // Scale is not set here, so it keeps the effect's loaded value until the first Update.
            BrightThreshold = 0;
            Attenuation = 1;
        }

        #endregion

        public void Activate()
        {
            _current = _duration;
        }

        public void Update(ref TimeSpan totalTime, ref TimeSpan elapsedTime)
        {
            _current -= elapsedTime;
            if (_current > TimeSpan.Zero)
            {
                float scale = 0;
                // The ratio runs from 1 just after Activate down toward 0. With MaxBrightness 0.1,
                // Duration 1000 ms and 250 ms left, the ratio is 0.25. That gives Scale 0.075 for
                // FadeOut and 0.025 for the other direction.
                double currentRatio = _current.TotalMilliseconds / _duration.TotalMilliseconds;
                if (_direction == FadeDirection.FadeOut)
                {
                    scale = (float)(_maxBrightness - (_maxBrightness * currentRatio));
                }
                else
                {
                    scale = (float)(_maxBrightness * currentRatio);
                }

                Scale = scale;
            }
            else
            {
                // This branch also runs on every Update after expiry, so the reset values keep
                // being written while the streak is inactive.
                Scale = 0;
                Attenuation = 1;
            }
        }
    }
}
