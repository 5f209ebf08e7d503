/*
 * Builds a scene graph. Each node's Update composes its local transform with the world its parent
 * handed down, gives that world to its own shape, then updates its children, so each child sees
 * the fresh world. Render draws the shape first, then the children in list order. Children that
 * are not hierarchical nodes are still updated and rendered, but get no parent world.
 */
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;

namespace NortaZo.Core
{
    // A scene graph node: its world is its own transform followed by its parent's.
    public class HierarchicalSceneItem : BasicSceneItem
    {
        #region Fields

        protected List<ISceneItem> _children = new List<ISceneItem>();
        private Matrix _world = Matrix.Identity;
        /// <summary>
        /// The parent sets this during its own Update, just before this node updates; for a root it
        /// stays identity.
        /// </summary>
        private Matrix _parentWorld = Matrix.Identity;

        #endregion

        #region Constructors

        public HierarchicalSceneItem(Camera camera)
            : base(camera)
        {
        }

        public HierarchicalSceneItem(Camera camera, Shape shape)
            : base(camera)
        {
            _shape = shape;
        }

        public HierarchicalSceneItem(Camera camera, Shape shape, ref Vector3 position)
            : this(camera, shape)
        {
            Position = position;
        }

        #endregion

        #region Children

        public List<ISceneItem> Children
        {
            get { return _children; }
        }

        public void Add(ISceneItem item)
        {
            _children.Add(item);
        }

        public void Remove(ISceneItem item)
        {
            _children.Remove(item);
        }

        #endregion

        #region Update and Render

        public override void Update(ref TimeSpan time, ref TimeSpan elapsedTime)
        {
            // In order, the Center pivot is moved to the origin, then scaled, then rotated (yaw
            // from Y, pitch from X, roll from Z), so the item turns about Center.
            Matrix local = Matrix.CreateTranslation(-Center) * Matrix.CreateScale(Scale) *
                Matrix.CreateFromYawPitchRoll(Rotation.Y, Rotation.X, Rotation.Z);
            if (Billboard)
            {
                local *= _camera.Billboard;
            }
            // Position is added to the translation row after the billboard turn, so the item's
            // placement is not turned with it.
            local.Translation += Position;
            Matrix.Multiply(ref local, ref _parentWorld, out _world);

            if (_shape != null)
            {
                _shape._world = _world;
                _shape.Update(ref time, ref elapsedTime);
            }

            for (int i = 0; i < _children.Count; i++)
            {
                HierarchicalSceneItem node = _children[i] as HierarchicalSceneItem;
                if (node != null)
                {
                    // The world must be handed down before the child's Update runs, or the child
                    // would compose with last frame's world.
                    node._parentWorld = _world;
                }
                _children[i].Update(ref time, ref elapsedTime);
            }
        }

        public override void Render()
        {
            if (_shape != null)
            {
                _shape.Render();
            }

            for (int i = 0; i < _children.Count; i++)
            {
                _children[i].Render();
            }
        }

        #endregion
    }
}
