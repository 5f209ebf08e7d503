/*
 * Drives a noise shader that combines a loaded texture, a color, and clamp and threshold values
 * with a small random noise texture. Update writes the world-view-projection matrix, then counts
 * down by the static ElapsedGameTime. Every instance shares that value, and the caller sets it
 * each frame. Each time the countdown drops below zero, a new Alpha8 texture of random bytes
 * replaces the previous one, and the previous one is disposed.
 */
#region Using Statements
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using NortaZo.Core;
using System.Collections.Generic;
#endregion

namespace NortaZo.Graphics
{
    public class NoiseEffectWrapper : EffectWrapper, ISupportColor, ISupportTexture, ISupportWorldViewProjection
    {
        #region Private Static Fields

        static Random _random = new Random();
        /// <summary>
        /// Side length in texels for each TextureSize. Size must be one of these keys, or the
        /// dictionary lookup in Update throws.
        /// </summary>
        static Dictionary<TextureSize, int> _sizes = new Dictionary<TextureSize, int>
        {
            { TextureSize.Small, 8 },
            { TextureSize.Medium, 16 },
            { TextureSize.Large, 32 },
        };
        /// <summary>
        /// While this stays zero, the countdown never drops below zero and no noise texture is ever
        /// created.
        /// </summary>
        static TimeSpan _elapsedGameTime = TimeSpan.Zero;

        #endregion


        #region Fields

        string _texturePath = string.Empty;
        EffectParameter _textureParameter;
        Texture2D _texture;
        EffectParameter _color;
        EffectParameter _clampLow;
        EffectParameter _clampHigh;
        EffectParameter _effectThreshold;
        TextureSize _size;
        EffectParameter _noiseTexture;

        TimeSpan _current = TimeSpan.Zero;
        TimeSpan _delay = TimeSpan.FromMilliseconds(55);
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

        public string TexturePath
        {
            get { return _texturePath; }
            set
            {
                // A null or empty path throws. Setting the current path again skips the reload.
                if (string.IsNullOrEmpty(value))
                    throw new ArgumentNullException("TexturePath cannot be null or empty");

                if (_texturePath != value)
                {
                    _texturePath = value;
                    _texture = GraphicsManager.Instance.Content.Load<Texture2D>(_texturePath);
                    _textureParameter.SetValue(_texture);
                }
            }
        }
        public Texture2D Texture
        {
            get { return _texture; }
        }

        public Color Color
        {
            // The shader stores only RGB, so the getter returns a fully opaque color whatever
            // alpha was set.
            get { return new Color(_color.GetValueVector3()); }
            set { _color.SetValue(value.ToVector3()); }
        }

        public float ClampLow
        {
            get { return _clampLow.GetValueSingle(); }
            set { _clampLow.SetValue(value); }
        }
        public float ClampHigh
        {
            get { return _clampHigh.GetValueSingle(); }
            set { _clampHigh.SetValue(value); }
        }

        public float EffectThreshold
        {
            get { return _effectThreshold.GetValueSingle(); }
            set { _effectThreshold.SetValue(value); }
        }
        
        public TextureSize Size
        {
            get { return _size; }
            set { _size = value; }
        }
        public TimeSpan Delay
        {
            get { return _delay; }
            set { _delay = value; }
        }
        
        #endregion

        #region Private Properties

        /// <summary>
        /// The current noise texture is held by the effect parameter, not by a field. This property
        /// reads it from there.
        /// </summary>
        Texture2D NoiseTexture
        {
            get { return _noiseTexture.GetValueTexture2D(); }
            set { _noiseTexture.SetValue(value); }
        }

        #endregion

        #region Constructor

        public NoiseEffectWrapper()
            : base("Shaders/Noise")
        {
            _worldViewProjection = Effect.Parameters["WorldViewProjection"];
            _textureParameter = Effect.Parameters["Texture"];
            _color = Effect.Parameters["Color"];
            _noiseTexture = Effect.Parameters["NoiseTexture"];
            _clampLow = Effect.Parameters["ClampLow"];
            _clampHigh = Effect.Parameters["ClampHigh"];
            _effectThreshold = Effect.Parameters["EffectThreshold"];
        }

        #endregion

        #region EffectWrapper Members
        
        public void Update(ref Matrix world, Camera camera)
        {
            Matrix worldViewProjection;
            Matrix.Multiply(ref world, ref camera.View, out worldViewProjection);
            Matrix.Multiply(ref worldViewProjection, ref camera.Projection, out worldViewProjection);
            _worldViewProjection.SetValue(worldViewProjection);

            _current -= _elapsedGameTime;
            if (_current < TimeSpan.Zero)
            {
                // The countdown resets to a fixed Delay, so with the default a new noise texture
                // is made about every 55 ms of game time.
                _current = _delay;
                    int texDim = _sizes[_size];
                // Alpha8 uses one byte per texel, so Medium needs 16 × 16 = 256 random bytes.
                int numBytes = texDim * texDim;
                byte[] bytes = new byte[numBytes];

                _random.NextBytes(bytes);

                Texture2D newNoiseTexture = new Texture2D(GraphicsManager.Instance.GraphicsDevice, texDim, texDim, true, SurfaceFormat.Alpha8);
                newNoiseTexture.SetData<byte>(bytes);
                // The old texture is disposed before the new one is bound. The null check covers
                // the case where no noise texture has been bound yet.
                if (NoiseTexture != null)
                    NoiseTexture.Dispose();
                NoiseTexture = newNoiseTexture;
            }
        }

        #endregion
    }
}
