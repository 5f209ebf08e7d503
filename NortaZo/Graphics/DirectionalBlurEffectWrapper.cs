/*
 * Animates the strength of a directional blur shader over a set duration. The constructor caches
 * the shader's angle and amount parameters. Activate restarts a countdown from Duration. Update,
 * called once per frame, shortens the countdown and writes a blur amount between zero and
 * MaxAmount, rising or falling according to Direction, and holds it at zero once the time is used
 * up.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace NortaZo.Graphics
{
    public class DirectionalBlurEffectWrapper : EffectWrapper, ISupportFullScene, ISupportFade
    {
        /// <summary>
        /// Controls the ramp in Update: FadeOut makes the amount grow from zero toward MaxAmount,
        /// and any other value makes it shrink from MaxAmount toward zero.
        /// </summary>
        private FadeDirection _direction = FadeDirection.FadeOut;
        /// <summary>
        /// Time left in the current animation; zero or below means inactive.
        /// </summary>
        private TimeSpan _current = TimeSpan.Zero;
        #region Effect Properties

        private TimeSpan _duration = TimeSpan.Zero;
        /// <summary>
        /// Upper bound of the BlurAmount that Update writes.
        /// </summary>
        private float _maxAmount = 0.05F;

        #endregion

        public DirectionalBlurEffectWrapper()
            : base("Shaders/DirectionalBlur")
        {
            // Handles are looked up once, so Angle and Amount read and write the shader directly.
            _angle = Effect.Parameters["Angle"];
            _amount = Effect.Parameters["BlurAmount"];
            Angle = 90.0f;
        }

        #region Effect Properties

        public bool IsActive
        {
            get
            {
                return (_current > TimeSpan.Zero);
            }
        }

        public FadeDirection Direction
        {
            get
            {
                return _direction;
            }
            set
            {
                _direction = value;
            }
        }

        public TimeSpan Duration
        {
            get
            {
                return _duration;
            }
            set
            {
                _duration = value;
            }
        }

        public float MaxAmount
        {
            get
            {
                return _maxAmount;
            }
            set
            {
                _maxAmount = value;
            }
        }

        #endregion

        #region Effect Parameters

        private EffectParameter _angle;
        private EffectParameter _amount;

        public float Angle
        {
            get
            {
                return _angle.GetValueSingle();
            }
            set
            {
                _angle.SetValue(value);
            }
        }

        public float Amount
        {
            get
            {
                return _amount.GetValueSingle();
            }
            set
            {
                _amount.SetValue(value);
            }
        }


        #endregion

        public void Activate()
        {
            // Restarts from the full duration even while an animation is running; a zero Duration
            // leaves the effect inactive.
            _current = _duration;
        }

        #region Update

        public void Update(ref TimeSpan totalTime, ref TimeSpan elapsedTime)
        {
            _current -= elapsedTime;
            if (_current > TimeSpan.Zero)
            {
                float amount = 0.0F;
                // Fraction of time remaining, from 1 just after Activate down toward 0; with
                // Duration 1000 ms and 250 ms left it is 0.25.
                double delta = _current.TotalMilliseconds / _duration.TotalMilliseconds;
                if (_direction == FadeDirection.FadeOut)
                {
                    // With MaxAmount 0.05 and delta 0.25, this gives 0.0375.
                    amount = (float)(_maxAmount - (_maxAmount * delta));
                }
                else
                {
                    // With the same numbers, this gives 0.0125.
                    amount = (float)(_maxAmount * delta);
                }
                Amount = amount;
            }
            else
            {
                // Clears the shader value so no blur remains after the countdown ends.
                Amount = 0.0F;
            }
        }

        #endregion
    }
}
