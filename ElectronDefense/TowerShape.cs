/*
 * Draws a tower as up to two pooled models, a base and a turret, placed at the shape's position
 * and rendered with its world matrix and camera. Both models take the shape's current effect when
 * ModelType or BaseModelType is assigned, so Effect has to be set first. Changing a type returns
 * the old model to ModelWrapperPool. The turret is aimed through its pivot and weapon bones, and
 * one mesh of the base can be switched to a shared ripple effect and back.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using NortaZo.Core;
using NortaZo.Graphics;

namespace TD
{
    internal class TowerShape : Shape
    {
        /// <summary>
        /// Names of the bones looked up in the turret model.
        /// </summary>
        const string WEAPON = "weapon";
        const string PIVOT = "pivot";

        private ModelWrapper _modelWrapper;
        private ModelType _modelType;

        private ModelWrapper _baseModelWrapper;
        private ModelType _baseModelType;

        private IEffectWrapper _effect;

        static private IEffectWrapper _baseRingEffect;
        /// <summary>
        /// A ripple effect coloured with BoostTower.DefaultColor, created on first use and shared
        /// by every tower shape.
        /// </summary>
        public static IEffectWrapper BaseRingEffect
        {
            get
            {
                if (_baseRingEffect == null)
                {
                    _baseRingEffect = EffectFactory.Create(EffectType.Ripple);
                    RippleEffectWrapper wrapper = _baseRingEffect as RippleEffectWrapper;
                    wrapper.Frequency = 0.5f;
                    wrapper.Color = BoostTower.DefaultColor;
                    wrapper.Amplitude = 0.5f;
                    wrapper.Offset = 0.5f;
                }

                return _baseRingEffect;
            }
        }

        private TowerInfo _towerInfo;

        public ModelWrapper ModelWrapper
        {
            get { return _modelWrapper; }
        }

        public ModelType ModelType
        {
            get { return _modelType; }
            set
            {
                // Assigning the current type does nothing. Otherwise the old model returns to the
                // pool under its old type, which is why the release comes before _modelType
                // changes. Nothing leaves no model, and any other type takes a pooled model
                // initialized with the current position and effect.
                if (_modelType != value)
                {
                    if (_modelWrapper != null)
                    {
                        ModelWrapperPool.ReleaseModelWrapper(_modelWrapper, _modelType);
                    }
                    _modelType = value;
                    if (_modelType == ModelType.Nothing)
                    {
                        _modelWrapper = null;
                        return;
                    }

                    _modelWrapper = ModelWrapperPool.GetModelWrapper(_modelType);
                    _modelWrapper.Initialize(ref _position, _effect);
                }
            }
        }

        public ModelWrapper BaseModelWrapper
        {
            get { return _baseModelWrapper; }
        }

        public ModelType BaseModelType
        {
            get { return _baseModelType; }
            set
            {
                // Follows the same pooling rules as ModelType, applied to the base model.
                if (_baseModelType != value)
                {
                    if (_baseModelWrapper != null)
                    {
                        ModelWrapperPool.ReleaseModelWrapper(_baseModelWrapper, _baseModelType);
                    }
                    _baseModelType = value;
                    if (_baseModelType == ModelType.Nothing)
                    {
                        _baseModelWrapper = null;
                        return;
                    }

                    _baseModelWrapper = ModelWrapperPool.GetModelWrapper(_baseModelType);
                    _baseModelWrapper.Initialize(ref _position, _effect);
                }
            }
        }

        /// <summary>
        /// Assigning a new effect only updates the field; models already taken from the pool keep
        /// the effect they were initialized with.
        /// </summary>
        public IEffectWrapper Effect
        {
            get { return _effect; }
            internal set { _effect = value; }
        }

        /// <summary>
        /// An effect without alpha support reports 1.0 and ignores writes.
        /// </summary>
        public float Alpha
        {
            get
            {
                if (_effect is ISupportAlpha)
                {
                    return (_effect as ISupportAlpha).Alpha;
                }
                return 1.0f;
            }
            set
            {
                if (_effect is ISupportAlpha)
                {
                    (_effect as ISupportAlpha).Alpha = value;
                }
            }
        }
        /// <summary>
        /// An effect without colour support reports Black and ignores writes.
        /// </summary>
        public Color Color
        {
            get
            {
                if (_effect is ISupportColor)
                {
                    return (_effect as ISupportColor).Color;
                }
                return Color.Black;
            }
            set
            {
                if (_effect is ISupportColor)
                {
                    (_effect as ISupportColor).Color = value;
                }
            }
        }

        /// <summary>
        /// With no model or no pivot bone, the getter returns zero and the setter does nothing.
        /// </summary>
        public Vector3 PivotRotation
        {
            get
            {
                if ((_modelWrapper == null) || !_modelWrapper.BoneExists(PIVOT))
                {
                    return Vector3.Zero;
                }

                Vector3 rotation;

                _modelWrapper.GetBoneRotation(PIVOT, out rotation);

                return rotation;

            }
            set
            {
                if ((_modelWrapper == null) || !_modelWrapper.BoneExists(PIVOT))
                {
                    return;
                }

                _modelWrapper.SetBoneRotation(PIVOT, ref value);
            }
        }

        public TowerInfo TowerInfo
        {
            get { return _towerInfo; }
        }

        public TowerShape(TowerInfo towerInfo)
            : base(TDGame.Instance, TDGame.Instance.Camera, false)
        {
            _towerInfo = towerInfo;
        }

        public virtual void Fire()
        {
        }

        /// <summary>
        /// The pivot bone gets only the Z part of the rotation, while the weapon bone gets all of
        /// it. A rotation of (0.3, 0, 1.2) sets the pivot to (0, 0, 1.2) and the weapon to (0.3, 0,
        /// 1.2).
        /// </summary>
        public virtual void RotateWeapon(ref Vector3 rotation)
        {
            if (_modelWrapper != null)
            {
                Vector3 pivotRotation;

                pivotRotation = new Vector3(0.0f, 0.0f, rotation.Z);

                _modelWrapper.SetBoneRotation(PIVOT, ref pivotRotation);
                _modelWrapper.SetBoneRotation(WEAPON, ref rotation);
            }
        }

        /// <summary>
        /// Draws the base model first, then the turret. Each model that supports it receives the
        /// shape's world matrix and camera before drawing.
        /// </summary>
        public override void Render()
        {
            base.Render();

            if (_baseModelWrapper != null)
            {
                if (_baseModelWrapper is ISupportWorldViewProjection)
                {
                    (_baseModelWrapper as ISupportWorldViewProjection).Update(ref _world, _camera);
                }

                _baseModelWrapper.Render();
            }

            if (_modelWrapper != null)
            {

                if (_modelWrapper is ISupportWorldViewProjection)
                {
                    (_modelWrapper as ISupportWorldViewProjection).Update(ref _world, _camera);
                }

                _modelWrapper.Render();
            }
        }

        /// <summary>
        /// Returns Identity when there is no model or weapon bone, so callers always receive a
        /// usable matrix.
        /// </summary>
        public void GetWeaponBoneTransform(out Matrix transform)
        {
            if ((_modelWrapper == null) || !_modelWrapper.BoneExists(WEAPON))
            {
                transform = Matrix.Identity;
                return;
            }

            _modelWrapper.GetBoneTransform(WEAPON, out transform);
        }

        /// <summary>
        /// Both this method and ResetBaseRingEffect need a base model. This one puts the shared
        /// ripple on the named mesh, and Reset puts back the shape's own effect.
        /// </summary>
        public void ApplyBaseRingEffect(string meshName)
        {
            _baseModelWrapper.SetBoneEffect(meshName, BaseRingEffect);
        }

        public void ResetBaseRingEffect(string meshName)
        {
            _baseModelWrapper.SetBoneEffect(meshName, _effect);
        }

        /// <summary>
        /// Free up resources.
        /// </summary>
        /// <param name="all">Disposing from the destructor will be false.</param>
        protected override void Dispose(bool all)
        {
            // Each model returns to the pool under the type it was taken with. The shared ring
            // effect is also cleared, so the next BaseRingEffect access builds a new one.
            if (!_isDisposed)
            {
                if (_modelWrapper != null)
                {
                    ModelWrapperPool.ReleaseModelWrapper(_modelWrapper, _modelType);
                    _modelWrapper = null;
                }

                if (_baseModelWrapper != null)
                {
                    ModelWrapperPool.ReleaseModelWrapper(_baseModelWrapper, _baseModelType);
                    _baseModelWrapper = null;
                }

                if (_towerInfo != null)
                {
                    _towerInfo = null;
                }

                if (_effect != null)
                {
                    _effect = null;
                }

                if (_baseRingEffect != null)
                {
                    _baseRingEffect = null;
                }
            }

            // Call Dispose on your base class.
            base.Dispose(all);

            _isDisposed = true;
        }
    }
}
