/*
 * Abstract base for wrappers around a shader asset named by a content path. The Effect getter
 * loads the asset and clones it on first access, and again whenever the clone has been disposed.
 * Dispose follows the usual pattern: the explicit call releases the clone, and the finalizer path
 * only marks the wrapper as disposed.
 */
namespace NortaZo.Graphics
{
    using System;
    using Microsoft.Xna.Framework;
    using Microsoft.Xna.Framework.Graphics;

    public abstract class EffectWrapper : IEffectWrapper
    {
        #region Fields (2)

        protected bool _isDisposed;
        protected string _effectPath;

        private Effect _effect;

        #endregion Fields

        #region Properties (2)

        public string EffectPath
        {
            get
            {
                return _effectPath;
            }
        }

        public Effect Effect
        {
            get
            {
                if (_effect == null || _effect.IsDisposed)
                {
                    // ContentManager returns one cached instance per asset name, so each wrapper
                    // clones it to keep its parameter values separate from other wrappers of the
                    // same shader.
                    _effect = GraphicsManager.Instance.Content
                        .Load<Effect>(_effectPath)
                        .Clone(GraphicsManager.Instance.GraphicsDevice);
                }
                return _effect;
            }
        }

        #endregion Properties

        #region Constructors (2)

        public EffectWrapper(string effectPath)
        {
            // An empty path is rejected as well, even though the exception type names only null.
            if (string.IsNullOrEmpty(effectPath))
            {
                throw new ArgumentNullException("EffectPath cannot be null");
            }

            _effectPath = effectPath;
        }

        ~EffectWrapper()
        {
            Dispose(false);
        }

        #endregion Constructors

        #region Methods (3)

        protected virtual void Dispose(bool all)
        {
            if (!_isDisposed)
            {
                // The clone is disposed only on an explicit Dispose(), not from the finalizer.
                if (all && _effect != null)
                {
                    if (!_effect.IsDisposed)
                    {
                        _effect.Dispose();
                    }

                    _effect = null;
                }
            }

            _isDisposed = true;
        }

        #endregion Methods
        #region IEffectWrapper Members

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        #endregion
    }
}
