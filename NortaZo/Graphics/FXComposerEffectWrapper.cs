/*
 * Wraps a shader that takes the world, world-view-projection, world inverse-transpose and
 * view-inverse matrices under the gWorldXf, gWvpXf, gWorldITXf and gViewIXf names. The constructor
 * looks those four parameters up once. Update then derives all four from a world matrix and a
 * camera and writes them. The read-only properties read the last written values back from the
 * effect. Subclasses get this matrix handling and add their own material parameters.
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
    public abstract class FXComposerEffectWrapper : EffectWrapper, ISupportFXComposerTransforms, ISupportWorldViewProjection
    {
        #region Fields

        EffectParameter _world;
        EffectParameter _worldViewProjection;
        EffectParameter _worldInverseTranspose;
        EffectParameter _viewInverse;
        
        #endregion

        #region Public Properties
        
        public Matrix WorldViewProjection
        {
            get { return _worldViewProjection.GetValueMatrix(); }
        }
        public Matrix WorldInverseTranspose
        {
            get { return _worldInverseTranspose.GetValueMatrix(); }
        }
        public Matrix ViewInverse
        {
            get { return _viewInverse.GetValueMatrix(); }
        }        

        #endregion

        #region Constructor
        
        public FXComposerEffectWrapper(string effectPath) : base(effectPath)
        {
            _worldViewProjection = Effect.Parameters["gWvpXf"];
            _world = Effect.Parameters["gWorldXf"];
            _worldInverseTranspose = Effect.Parameters["gWorldITXf"];
            _viewInverse = Effect.Parameters["gViewIXf"];
        }

        #endregion

        #region Virtual Methods

        /// <summary>
        /// Call this before each object is drawn, because every matrix depends on that object's
        /// world transform and nothing is kept between calls.
        /// </summary>
        public virtual void Update(ref Matrix world, Camera camera)
        {
            _world.SetValue(world);
            Matrix worldViewProjection;
            // The order is row-vector: world, then view, then projection, which takes a vertex
            // from object space to clip space.
            Matrix.Multiply(ref world, ref camera.View, out worldViewProjection);
            Matrix.Multiply(ref worldViewProjection, ref camera.Projection, out worldViewProjection);
            _worldViewProjection.SetValue(worldViewProjection);

            Matrix worldInverse;
            Matrix.Invert(ref world, out worldInverse);
            // Writing the transpose of the inverse keeps normals perpendicular under non-uniform
            // scale. A world scale of (2,1,1) turns normal (1,1,0) into (0.5,1,0).
            _worldInverseTranspose.SetValueTranspose(worldInverse);

            Matrix viewInverse;
            // The inverse view holds the camera's world position in its translation row.
            Matrix.Invert(ref camera.View, out viewInverse);
            _viewInverse.SetValue(viewInverse);
        }

        #endregion

        #region IDisposable
        
        protected override void Dispose(bool all)
        {
            // The parameter references are cleared only on the first call, but base.Dispose runs
            // on every call.
            if (!_isDisposed)
            {
                _worldViewProjection = null;
                _world = null;
                _worldInverseTranspose = null;
                _viewInverse = null;
            }
            base.Dispose(all);
            _isDisposed = true;
        }

        #endregion
    }
}
