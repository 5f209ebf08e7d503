/*
 * A cloning BasicEffectWrapper whose alpha pulses between AlphaLow and AlphaHigh. The pulse is
 * driven by a static game time that the caller sets each frame and that all instances share.
 * Update first lets the base set the matrices, then computes the alpha, then reloads the texture
 * if it is missing or disposed. A texture path must be set before the first Update, or Update
 * throws.
 */
namespace NortaZo.Graphics
{
    using System;
    using Microsoft.Xna.Framework;
    using Microsoft.Xna.Framework.Graphics;

    public class PulsateEffectWrapper : BasicEffectWrapper, ISupportTexture
    {
        /*----------------------------------
         * Private Fields (Effect)
         *---------------------------------*/
        float _alphaLow;
        float _alphaHigh = 1f;
        float _speed = 1f;
        Texture2D _texture;

        /*----------------------------------
         * Public Properties (Effect)
         *---------------------------------*/
        public static TimeSpan TotalGameTime
        {
            // The value is static, so every pulsating wrapper reads the same clock and wrappers
            // with equal Speed pulse in step.
            get { return _totalGameTime; }
            set { _totalGameTime = value; }
        }
        static TimeSpan _totalGameTime = TimeSpan.Zero;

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

        public float Speed
        {
            get { return _speed; }
            set { _speed = value; }
        }

        public string TexturePath
        {
            get { return _texturePath; }
            set
            {
                if (string.IsNullOrEmpty(value))
                {
                    throw new ArgumentNullException("TexturePath cannot be null or empty");
                }

                // Assigning the current path again does not reload the texture.
                if (_texturePath != value)
                {
                    _texturePath = value;
                    _texture = GraphicsManager.Instance.Content.Load<Texture2D>(_texturePath);
                    this.BasicEffect.Texture = _texture;
                    this.BasicEffect.TextureEnabled = this.BasicEffect.Texture != null;
                }
            }
        }
        string _texturePath = string.Empty;

        public Texture2D Texture
        {
            get { return _texture; }
        }
        
        /*----------------------------------
         * Constructors
         *---------------------------------*/
        public PulsateEffectWrapper()
            : base(true) { }

        /*----------------------------------
         * Public Members
         *---------------------------------*/
        public override void Update(ref Matrix world, Core.Camera camera)
        {
            base.Update(ref world, camera);

            // The sine is mapped from [-1, 1] into [0, 1]. Speed is in radians per second, so
            // Speed 1 gives a period of about 6.28 seconds.
            var sin = ((float)Math.Sin(_totalGameTime.TotalSeconds * Speed) * 0.5f) + 0.5f;

            // This interpolates linearly between the two bounds. A sine value of 0.5 with low 0.2
            // and high 1 gives an alpha of 0.6.
            this.BasicEffect.Alpha = sin * (AlphaHigh - AlphaLow) + AlphaLow;

            // The texture is reloaded from the stored path when it was never loaded or has been
            // disposed.
            if (_texture == null || _texture.IsDisposed)
            {
                if (string.IsNullOrEmpty(_texturePath))
                {
                    throw new ArgumentNullException("TexturePath cannot be null or empty");
                }

                _texture = GraphicsManager.Instance.Content.Load<Texture2D>(_texturePath);
                this.BasicEffect.Texture = _texture;
                BasicEffect.TextureEnabled = BasicEffect.Texture != null;
            }
        }
    }
}
