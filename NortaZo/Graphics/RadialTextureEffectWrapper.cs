/*
 * Wraps the TileTextureRadial shader with a texture loaded by path, an RGBA color and the
 * world-view-projection matrix. Setting TexturePath loads and binds the texture at once. Update
 * writes the matrix and reloads the texture from the stored path whenever it is missing or
 * disposed.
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
    public class RadialTextureEffectWrapper : EffectWrapper, ISupportTexture, ISupportColor, ISupportWorldViewProjection
    {
        #region Fields

        string _texturePath = string.Empty;
        EffectParameter _textureParameter;
        Texture2D _texture;
        EffectParameter _color;
        EffectParameter _worldViewProjection;

        #endregion


        #region Public Properties

        public string TexturePath
        {
            get { return _texturePath; }
            set
            {
                // A null or empty path throws. Reassigning the current path does not reload the
                // texture.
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
            // The color is stored as a Vector4, so alpha survives a set and a later get.
            get { return new Color(_color.GetValueVector4()); }
            set { _color.SetValue(value.ToVector4()); }
        }

        #endregion

        
        #region Constructor

        public RadialTextureEffectWrapper()
            : base("Shaders/TileTextureRadial")
        {
            _worldViewProjection = Effect.Parameters["WorldViewProjection"];
            _textureParameter = Effect.Parameters["Texture"];
            _color = Effect.Parameters["Color"];
        }

        #endregion

        #region EffectWrapper Members
        
        public void Update(ref Matrix world, Camera camera)
        {
            Matrix worldViewProjection;
            Matrix.Multiply(ref world, ref camera.View, out worldViewProjection);
            Matrix.Multiply(ref worldViewProjection, ref camera.Projection, out worldViewProjection);
            _worldViewProjection.SetValue(worldViewProjection);
            // A texture that has been disposed is reloaded from the stored path before drawing.
            // This also means TexturePath must be set before the first Update, because an empty
            // path throws here.
            if (_texture == null || _texture.IsDisposed)
            {
                if (string.IsNullOrEmpty(_texturePath))
                    throw new ArgumentNullException("TexturePath cannot be null or empty");

                _texture = GraphicsManager.Instance.Content.Load<Texture2D>(_texturePath);
                _textureParameter.SetValue(_texture);
            }
        }

        #endregion
    }
}
