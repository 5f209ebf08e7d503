/*
 * Adds a diffuse color and a content-loaded texture to a cloning BasicEffectWrapper. Setting Color
 * writes the diffuse color, and setting TexturePath loads the texture and turns texturing on.
 * Update reloads the texture when it is missing or disposed, then lets the base set the matrices.
 * A path must be assigned before the first Update, or Update throws.
 */
namespace NortaZo.Graphics
{
    using System;
    using Microsoft.Xna.Framework;
    using Microsoft.Xna.Framework.Graphics;
    using NortaZo.Core;

    public class GridTileEffectWrapper : BasicEffectWrapper, ISupportColor, ISupportTexture
    {
        #region Fields (3)

        Color _color = Color.White;
        string _texturePath = string.Empty;
        Texture2D _texture;

        #endregion Fields

        #region Properties (3)

        public Color Color
        {
            get { return _color; }
            set
            {
                // Only a change is written, so assigning White before any other color writes
                // nothing to the effect.
                if (_color != value)
                {
                    _color = value;
                    BasicEffect.DiffuseColor = _color.ToVector3();
                    BasicEffect.CommitChanges();
                }
            }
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
                    // Texturing is switched on only when the load produced a texture.
                    this.BasicEffect.TextureEnabled = this.BasicEffect.Texture != null;
                }
            }
        }

        public Texture2D Texture
        {
            get { return _texture; }
        }

        #endregion Properties

        #region Constructors (1)

        public GridTileEffectWrapper()
            : base(true) { }

        #endregion Constructors

        #region Methods (1)

        public override void Update(ref Matrix world, Camera camera)
        {
            // This covers a texture that was never loaded as well as one that was disposed. Either
            // way it is reloaded from the stored path.
            if (_texture == null || _texture.IsDisposed)
            {
                if (string.IsNullOrEmpty(_texturePath))
                {
                    throw new ArgumentNullException("TexturePath cannot be null or empty");
                }

                _texture = GraphicsManager.Instance.Content.Load<Texture2D>(_texturePath);
                BasicEffect.Texture = _texture;
                BasicEffect.TextureEnabled = BasicEffect.Texture != null;
                BasicEffect.CommitChanges();
            }
            // The base call runs last, so the matrices are committed after any texture change.
            base.Update(ref world, camera);
        }

        #endregion Methods
    }
}
