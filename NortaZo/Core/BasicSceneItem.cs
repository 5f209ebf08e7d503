/*
 * A scene item with position, rotation, scale, pivot, velocity, a bounding radius and a removal
 * flag. Update and Render are empty for subclasses to fill. It owns an optional Shape, which
 * Dispose releases once. Collision is a sphere-overlap test against any ISceneItem, using the
 * other item's reported position and radius.
 */
using System;
using Microsoft.Xna.Framework;

namespace NortaZo.Core
{
    public class BasicSceneItem : ISceneItem, ITargetable, IDisposable
    {
        #region Fields

        protected bool _isDisposed;
        protected Camera _camera;
        protected Shape _shape;

        public Vector3 Position;
        public Vector3 Rotation;
        /// <summary>
        /// Scale starts at one, so an item whose scale is never set keeps its shape's size instead
        /// of collapsing it to a point.
        /// </summary>
        public Vector3 Scale = Vector3.One;
        public Vector3 Center;
        public Vector3 Velocity;

        private float _radius;
        private bool _delete;
        private bool _billboard;

        #endregion

        #region Constructor

        public BasicSceneItem(Camera camera)
        {
            _camera = camera;
        }

        #endregion

        #region Properties

        public float Radius
        {
            get { return _radius; }
            set { _radius = value; }
        }

        public bool Delete
        {
            get { return _delete; }
            set { _delete = value; }
        }

        // Turn the item to face the camera.
        public bool Billboard
        {
            get { return _billboard; }
            set { _billboard = value; }
        }

        public Shape ShapeItem
        {
            get { return _shape; }
        }

        #endregion

        #region Methods

        public void GetPosition(out Vector3 position)
        {
            position = Position;
        }

        // Bounding spheres overlap.
        public virtual bool Collide(ISceneItem item)
        {
            Vector3 itemPosition;
            item.GetPosition(out itemPosition);
            // The test is strictly less-than, so spheres that only touch do not collide: positions
            // 3 apart with radii 1 and 2 give 3 < 3, which is false.
            return Vector3.Distance(Position, itemPosition) < Radius + item.Radius;
        }

        public virtual void Update(ref TimeSpan time, ref TimeSpan elapsedTime)
        {
        }

        public virtual void Render()
        {
        }

        #endregion

        #region IDisposable

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        protected virtual void Dispose(bool all)
        {
            // The shape is disposed only on the first call; later calls only set the flag again,
            // and the all argument is not consulted.
            if (!_isDisposed && _shape != null)
            {
                _shape.Dispose();
            }
            _isDisposed = true;
        }

        #endregion
    }
}
