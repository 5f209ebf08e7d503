/*
 * Wraps an XNA BasicEffect so a caller can feed it world, view and projection matrices each frame.
 * The effect is fetched lazily. A wrapper built with clone false uses one static default
 * BasicEffect shared by every such wrapper. With clone true, a wrapper clones that default on
 * first access and owns the copy. Update copies the matrices and commits them, and Dispose
 * releases the effect only when it is a private clone.
 */
namespace NortaZo.Graphics
{
    using System;
    using Microsoft.Xna.Framework;
    using Microsoft.Xna.Framework.Graphics;
    using NortaZo.Core;

    public class BasicEffectWrapper : IEffectWrapper, ISupportBasicEffect, ISupportWorldViewProjection
    {
        #region Fields (3)

        static BasicEffect _defaultBasicEffect;
        bool _isDisposed;
        bool _clone;

        protected TextureAddressMode _addressU = TextureAddressMode.Clamp;
        protected TextureAddressMode _addressV = TextureAddressMode.Clamp;

        BasicEffect _basicEffect;

        #endregion Fields

        #region Properties (4)

        static BasicEffect DefaultBasicEffect
        {
            get
            {
                // A shared effect that has been disposed is replaced on the next access instead of
                // being handed out again.
                if (_defaultBasicEffect == null || _defaultBasicEffect.IsDisposed)
                {
                    _defaultBasicEffect = new BasicEffect(GraphicsManager.Instance.GraphicsDevice);
                }
                return _defaultBasicEffect;
            }
        }

        public BasicEffect BasicEffect
        {
            get
            {
                if (_basicEffect == null || _basicEffect.IsDisposed)
                {
                    _basicEffect = DefaultBasicEffect;
                    // A cloning wrapper gets its own effect, so its parameter changes do not reach
                    // other wrappers that use the shared default.
                    if (_clone)
                    {
                        _basicEffect = (BasicEffect)_basicEffect.Clone(GraphicsManager.Instance.GraphicsDevice);
                    }
                }
                return _basicEffect;
            }
        }

        #endregion Properties

        public Effect Effect
        {
            get
            {
                return BasicEffect;
            }
        }

        public TextureAddressMode AddressU
        {
            get { return _addressU; }
            set { _addressU = value; }
        }

        public TextureAddressMode AddressV
        {
            get { return _addressV; }
            set { _addressV = value; }
        }

        #region Constructors (2)

        public BasicEffectWrapper(bool clone)
        {
            _clone = clone;
        }

        ~BasicEffectWrapper()
        {
            Dispose(false);
        }

        #endregion Constructors

        public virtual void Update(ref Matrix world, Camera camera)
        {
            BasicEffect.World = world;
            BasicEffect.View = camera.View;
            BasicEffect.Projection = camera.Projection;
            // Commits the new matrices so they also take effect while a pass is already active.
            BasicEffect.CommitChanges();
        }

        protected virtual void Dispose(bool all)
        {
            if (!_isDisposed)
            {
                // Only a private clone belongs to this wrapper, because the default is shared by
                // all non-cloning wrappers. On the finalizer path (all false) the effect is not
                // touched.
                if (all && _clone && _basicEffect != null)
                {
                    if (!_basicEffect.IsDisposed)
                    {
                        _basicEffect.Dispose();
                    }

                    _basicEffect = null;
                }
            }

            // This is set on the finalizer path too, so a later Dispose() call does nothing.
            _isDisposed = true;
        }
        #region IDisposable Members

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        #endregion
    }
}
