/*
 * Base for drawable geometry. It holds a vertex buffer, the camera and a world matrix, which its
 * owner writes directly or UpdateWorld builds from scale, rotation, position and a center pivot.
 * The constructors can call the virtual Create.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace NortaZo.Core
{
    public abstract class Shape : IDisposable
    {
        #region Fields

        protected bool _isDisposed;
        protected Camera _camera;
        /// <summary>
        /// Protected internal, so that scene items in this assembly can write the world they
        /// compute each update.
        /// </summary>
        protected internal Matrix _world = Matrix.Identity;
        public Vector3 _position;
        protected VertexBuffer _buffer;
        protected VertexDeclaration _vertexDeclaration;

        #endregion

        #region Constructors

        protected Shape()
        {
        }

        protected Shape(Game game, Camera camera)
            : this(game, camera, true)
        {
        }

        // create: false when the subclass calls Create itself once its own fields are set.
        protected Shape(Game game, Camera camera, bool create)
        {
            _camera = camera;
            if (create)
            {
                // Create is virtual and runs before the subclass constructor body, so an override
                // sees none of the fields that body sets.
                Create();
            }
        }

        #endregion

        #region Virtual Methods

        public virtual void Create()
        {
        }

        public virtual void Render()
        {
        }

        public virtual void Update(ref TimeSpan time, ref TimeSpan elapsedTime)
        {
        }

        #endregion

        public void UpdateWorld(ref Vector3 scale, ref Vector3 rotation, ref Vector3 position, ref Vector3 center)
        {
            // Same order as the hierarchical item's local transform, but position is a plain
            // translation and there is no billboard or parent world.
            _world = Matrix.CreateTranslation(-center) * Matrix.CreateScale(scale) *
                Matrix.CreateFromYawPitchRoll(rotation.Y, rotation.X, rotation.Z) * Matrix.CreateTranslation(position);
        }

        #region IDisposable

        public virtual void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        protected virtual void Dispose(bool all)
        {
            // Nulling the buffer makes a second Dispose do nothing but set the flag.
            if (!_isDisposed && _buffer != null)
            {
                _buffer.Dispose();
                _buffer = null;
            }
            _isDisposed = true;
        }

        #endregion
    }
}
