/*
 * Drives a flicker shader by swapping among three textures and varying an alpha value at random
 * intervals. Update writes the world-view-projection matrix and then advances a countdown by the
 * static ElapsedGameTime. The caller sets that value each frame, and every instance shares it.
 * Each time the countdown expires, a new random alpha and a new random wait are chosen. Every
 * third expiry also binds one of the three textures, picked at random.
 */
#region Using Statements
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using NortaZo.Core;
#endregion

namespace NortaZo.Graphics
{
    public class FlickerEffectWrapper : EffectWrapper, ISupportWorldViewProjection
    {
        #region Private Static Fields

        static Random _random = new Random();

        #endregion

        #region Private Static Fields

        /// <summary>
        /// While this stays zero the countdown never drops below zero, so no flicker step ever
        /// happens.
        /// </summary>
        static TimeSpan _elapsedGameTime = TimeSpan.Zero;
        #endregion

        #region Fields

        EffectParameter _textureParameter, _alpha;
        Texture2D _texture1, _texture2, _texture3;
        /// <summary>
        /// Counts expiries modulo 3. It is a counter, not the index of the bound texture.
        /// </summary>
        int _currentTexture;

        float _alphaLow = 0.1f, _alphaHigh = 0.2f;
        TimeSpan _current = TimeSpan.Zero;
        /// <summary>
        /// Upper bound of the wait between flicker steps. The actual wait is drawn uniformly from
        /// [0, Delay).
        /// </summary>
        TimeSpan _delay = TimeSpan.FromMilliseconds(155);
        EffectParameter _worldViewProjection;

        #endregion


        #region Public Static Properties

        public static TimeSpan ElapsedGameTime
        {
            get { return _elapsedGameTime; }
            set { _elapsedGameTime = value; }
        }

        #endregion

        #region Public Properties

        public Texture2D Texture1
        {
            get { return _texture1; }
            set
            {
                _texture1 = value;
            }
        }
        public Texture2D Texture2
        {
            get { return _texture2; }
            set
            {
                _texture2 = value;
            }
        }
        public Texture2D Texture3
        {
            get { return _texture3; }
            set
            {
                _texture3 = value;
            }
        }

        public float AlphaLow
        {
            get { return _alphaLow; }
            set { _alphaLow = value; }
        }
        public float AlphaHigh
        {
            get { return _alphaHigh; }
            set { _alphaHigh = value; }
        }

        public TimeSpan Delay
        {
            get { return _delay; }
            set { _delay = value; }
        }

        #endregion

        #region Constructor

        public FlickerEffectWrapper()
            : base("Shaders/Flicker")
        {
            _worldViewProjection = Effect.Parameters["WorldViewProjection"];
            _textureParameter = Effect.Parameters["FlickerTexture"];
            _alpha = Effect.Parameters["Alpha"];
        }

        #endregion

        #region EffectWrapper Members

        public void Update(ref Matrix world, Camera camera)
        {
            Matrix worldViewProjection;
            Matrix.Multiply(ref world, ref camera.View, out worldViewProjection);
            Matrix.Multiply(ref worldViewProjection, ref camera.Projection, out worldViewProjection);
            _worldViewProjection.SetValue(worldViewProjection);

            UpdateTexture();
        }

        #endregion

        void UpdateTexture()
        {
            // _current starts at zero, so the first update with a positive elapsed time expires at
            // once.
            _current -= _elapsedGameTime;
            if (_current < TimeSpan.Zero)
            {
                _currentTexture++;
                // The counter runs 1, 2, 0, and only 0 reaches the branch below. So the flicker
                // texture is first bound on the third expiry.
                _currentTexture = _currentTexture % 3;

                if (_currentTexture == 0)
                {
                    // The counter is reused here as a scratch index for the random pick and is
                    // reset to 0 afterwards, so the three-step count starts over.
                    _currentTexture = _random.Next(3);
                    switch (_currentTexture)
                    {
                        case 0:
                            _textureParameter.SetValue(_texture1);
                            break;
                        case 1:
                            _textureParameter.SetValue(_texture2);
                            break;
                        case 2:
                            _textureParameter.SetValue(_texture3);
                            break;
                    }
                    _currentTexture = 0;

                }

                // The alpha is uniform in [AlphaLow, AlphaHigh). With the defaults 0.1 and 0.2, a
                // draw of 0.5 gives 0.1 + 0.5 × 0.1 = 0.15.
                _alpha.SetValue((float)_random.NextDouble() * (_alphaHigh - _alphaLow) + _alphaLow);

                // With the default 155 ms, a draw of 0.4 gives a 62 ms wait before the next step.
                _current = TimeSpan.FromMilliseconds(_random.NextDouble() * _delay.TotalMilliseconds);
                // Commits the changed alpha and texture so they apply even while an effect pass is
                // in progress.
                Effect.CommitChanges();
            }
        }
    }
}
