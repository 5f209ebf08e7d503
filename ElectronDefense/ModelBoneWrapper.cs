using System;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework;
using NortaZo.Core;
using NortaZo.Graphics;

namespace TD
{
    /// <summary>
    /// This struct allows the animation of ModelBone's transform. This allows
    /// greater control when animating a model. Users can translate or rotate
    /// on multiple axis and even apply effects to just the ModelBone. When
    /// there is more than one ModelBone, this class seems most useful.
    /// </summary>
    public struct ModelBoneWrapper : ISupportWorldViewProjection
    {
        #region Fields

        /// <summary>
        /// The model that holds the ModelBone to manipulate.
        /// </summary>
        Model _parentModel;

        /// <summary>
        /// ModelBone used to manipulate things.
        /// </summary>
        ModelBone _modelBone;

        /// <summary>
        /// IEffectWrapper for manipulating the effect on this ModelBone.
        /// </summary>
        IEffectWrapper _effect;

        /// <summary>
        /// Original transform of the boan, used to reset the bone.
        /// </summary>
        Matrix _originalModelBoneTransform;

        /// <summary>
        /// Checks to see if this instance of a ModelBoneWrapper is disposed.
        /// </summary>
        bool _isDisposed;
        #endregion

        #region Members
        /// <summary>
        /// Effect used for the model.
        /// </summary>
        public IEffectWrapper Effect
        {
            get { return _effect; }
            set 
            {
                if (value == null)
                {
                    throw new ArgumentNullException("Effect cannot be null");
                }
                _effect = value; 
            }
        }

        /// <summary>
        /// Position of the model bone's transform.
        /// </summary>
        public Vector3 Position;

        /// <summary>
        /// Rotation of the model bone's transform.
        /// </summary>
        public Vector3 Rotation;
        #endregion

        #region Methods

        /// <summary>
        /// Initializes the ModelBone to manipalate. 
        /// </summary>
        /// <param name="parentModel">The model to manipulate.</param>
        /// <param name="position">Original position of the ModelBone.</param>
        /// <param name="boneName">Name of the ModelBone to manipulate</param>
        /// <exception cref="ArgumentNullException">
        /// Exception thrown when the parent model is null.
        /// </exception>
        /// <exception cref="ArgumentException">
        /// Exception throw when the bone name cannot be found on the model.
        /// </exception>
        public void Initialize(Model parentModel, ref Vector3 position,
            string boneName, IEffectWrapper effect)
        {
            // Initialize can be called again on a live wrapper, but not after Dispose. Argument
            // checks run before any field changes.
            if (_isDisposed)
            {
                throw new Exception("Attemping to reuse disposed ModelBoneWrapper");
            }
            if (parentModel == null)
            {
                throw new ArgumentNullException("Model cannot be null");
            }
            if (string.IsNullOrEmpty(boneName))
            {
                throw new ArgumentNullException("Bone name cannot be null");
            }
            if (effect == null)
            {
                throw new ArgumentNullException("Effect cannot be null");
            }
            Position = position;
            Rotation = new Vector3();
            _parentModel = parentModel;
            _effect = effect;

            // When rebinding, the previously bound bone gets its original transform back so it
            // isn't left animated.
            if (_modelBone != null)
            {
                _modelBone.Transform = _originalModelBoneTransform;
            }

            // If the name is missing, this throws after Position, the model and the effect have
            // already been replaced.
            if (!_parentModel.Bones.TryGetValue(boneName, out _modelBone))
            {
                throw new ArgumentException(string.Format("Bone name not found in model: {0}", boneName));
            }
            // Captured at bind time. Only its translation is used later; the bone's original
            // rotation and scale are discarded.
            _originalModelBoneTransform = _modelBone.Transform;
        }

        /// <summary>
        /// Resets the ModelBoneWrapper.
        /// </summary>
        public void Reset()
        {
            // Restores the bone and drops all references. Position and Rotation stay, and the
            // wrapper can be initialized again.
            if (_parentModel != null)
            {
                _parentModel = null;
            }
            if (_modelBone != null)
            {
                _modelBone.Transform = _originalModelBoneTransform;
                _modelBone = null;
            }
            if (_effect != null)
            {
                _effect = null;
            }
        }

        /// <summary>
        /// Updates the position and rotation of the ModelBone.
        /// </summary>
        public void Update(ref Matrix world, Camera camera)
        {
            // world and camera are ignored. Initialize must have run first, or _modelBone is null.
            Matrix modelBoneTransform;
            GetModelBoneTransform(out modelBoneTransform);
            _modelBone.Transform = modelBoneTransform;
        }

        public void GetModelBoneTransform(out Matrix transform)
        {
            Matrix translation;
            Matrix rotationX;
            Matrix rotationY;
            Matrix rotationZ;
            Matrix translation2;

            // With XNA row vectors the steps apply left to right. First move the Position pivot to
            // the origin, then rotate about X, Y and Z in that order. Finally move back and add
            // the bone's original translation. With zero Rotation, the result is a pure
            // translation by that original offset.
            Vector3 translate = _originalModelBoneTransform.Translation;

            Matrix.CreateTranslation(-Position.X,
                -Position.Y, -Position.Z, out translation);

            Matrix.CreateRotationX(Rotation.X, out rotationX);
            Matrix.CreateRotationY(Rotation.Y, out rotationY);
            Matrix.CreateRotationZ(Rotation.Z, out rotationZ);

            Matrix.CreateTranslation(Position.X + translate.X,
                Position.Y + translate.Y, Position.Z + translate.Z, out translation2);


            Matrix.Multiply(ref translation, ref rotationX, out transform);
            Matrix.Multiply(ref transform, ref rotationY, out transform);
            Matrix.Multiply(ref transform, ref rotationZ, out transform);
            Matrix.Multiply(ref transform, ref translation2, out transform);
        }

        #endregion

        #region IDisposable Members

        private void Dispose(bool all)
        {
            // A second Dispose skips Reset.
            if (!_isDisposed)
            {
                Reset();
            }
            _isDisposed = true;
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }
        #endregion
    }
}
