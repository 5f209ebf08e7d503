using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace NortaZo.Graphics
{
    /// <summary>
    /// Wrapper for an Effect object
    /// </summary>
    public interface IEffectWrapper : IDisposable
    {
        /// <summary>
        /// The effect being wrapped; the wrapper itself is IDisposable.
        /// </summary>
        Effect Effect { get; }
    }

    /// <summary>
    /// Effect exposes a BasicEffect
    /// </summary>
    public interface ISupportBasicEffect : ISupportWorldViewProjection
    {
        /// <summary>
        /// Gives direct access to the BasicEffect, while matrices still go through Update.
        /// </summary>
        BasicEffect BasicEffect { get; }
    }

    /// <summary>
    /// Properties will be assigned accordingly to FXComposer models
    /// </summary>
    public interface ISupportFXComposerTransforms : ISupportWorldViewProjection
    {
        Matrix WorldInverseTranspose { get; }       // World matrix inverse transpose (normal transform)
        Matrix ViewInverse { get; }                 // View matrix inverse
    }

    /// <summary>
    /// Effect supports Projection matrix
    /// </summary>
    public interface ISupportProjection
    {
        Matrix Projection { get; }
    }

    /// <summary>
    /// Effect supports Texture property
    /// </summary>
    public interface ISupportTexture
    {
        /// <summary>
        /// Callers can only set the path; Texture has no setter.
        /// </summary>
        string TexturePath { get; set; }
        Texture2D Texture { get; }
    }

    /// <summary>
    /// Effect supports View matrix
    /// </summary>
    public interface ISupportView
    {
        Matrix View { get; }
    }

    /// <summary>
    /// Effect supports World matrix
    /// </summary>
    public interface ISupportWorld
    {
        Matrix World { get; }
    }
}
