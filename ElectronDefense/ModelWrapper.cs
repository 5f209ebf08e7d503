/*
 * Wraps a Model loaded through the content manager and keeps one ModelBoneWrapper per bone plus a
 * name-to-index map, so callers can set rotation, effect or read transforms by bone name. The
 * constructor loads the model and sizes the per-bone arrays. One of the Initialize overloads must
 * run before the bone methods, because only they fill the lookup. Each frame Update pushes the
 * world matrix to every bone and recomputes absolute bone transforms, which Render then feeds to
 * each bone-named mesh's effect before drawing. Reset and Dispose detach effects from mesh parts
 * and bones.
 */
using System;
using System.Collections.Generic;

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Graphics.PackedVector;

using NortaZo.Core;
using NortaZo.Graphics;

namespace TD
{
    public class ModelWrapper : ISupportWorldViewProjection, IDisposable
    {
        #region Fields
        private Boolean _isDisposed;
        private Camera _camera;
        private Model _model;
        /// <summary>
        /// Absolute transform per bone index, refreshed by Update and read by Render through each
        /// mesh's ParentBone.Index.
        /// </summary>
        private Matrix[] _modelTransforms;

        // This is the effect that is applied to the entire model
        private IEffectWrapper _effect;

        // We use this on finding the right bone in the future
        private ModelBoneWrapper[] _bones;
        /// <summary>
        /// Maps a bone name to its index in both _bones and _model.Bones; if two bones share a name
        /// the later index wins.
        /// </summary>
        private Dictionary<String, Int32> _boneLookup;

        private String _modelName;
        private Vector3 _position;
        #endregion

        #region Properties
        public String ModelName
        {
            get { return _modelName; }
        }

        public Vector3 Position
        {
            get { return _position; }
            set
            {
                _position = value;

                // Copies the new position into every bone so all bones stay placed with the model.
                for (int i = 0; i < _bones.GetLength(0); ++i)
                {
                    _bones[i].Position = _position;
                }
            }
        }
        #endregion

        #region Methods
        #region Access and Cleanup
        public ModelWrapper(String modelName)
        {
            // Both null and empty names are rejected before any content load is attempted.
            if (modelName == null || modelName == String.Empty)
            {
                throw new ArgumentNullException("Model name cannot be null");
            }

            _modelName = modelName;
            _model = GraphicsManager.Instance.Content.Load<Model>(_modelName);

            // All three per-bone containers are sized from the loaded model's bone count, so their
            // indices line up.
            _modelTransforms = new Matrix[_model.Bones.Count];
            _bones = new ModelBoneWrapper[_model.Bones.Count];
            _boneLookup = new Dictionary<String, Int32>(_model.Bones.Count);

            // The camera is captured once here; Render uses it for effect updates, while Update's
            // camera argument only reaches the bones.
            _camera = TDGame.Instance.Camera;
        }

        ~ModelWrapper()
        {
            // Passing false skips Reset, so a finalizer run only marks the wrapper disposed.
            Dispose(false);
        }

        /// <summary>
        /// Reloads the model and rebinds every bone with the position and effect already stored,
        /// without the disposed check of the other overload; Tower.Initialize calls this when a
        /// tower is reused.
        /// </summary>
        public void Initialize()
        {
            _model = GraphicsManager.Instance.Content.Load<Model>(_modelName);

            for (int i = 0; i < _model.Bones.Count; ++i)
            {
                String name = _model.Bones[i].Name;

                _bones[i].Initialize(_model, ref _position, name, _effect);
                // Indexer assignment overwrites an existing key, so re-initializing does not fail
                // on names already present.
                _boneLookup[name] = i;
            }
        }

        /// <summary>
        /// Stores the given position and whole-model effect, then binds each bone and registers its
        /// name; refuses to run once disposed.
        /// </summary>
        public void Initialize(ref Vector3 position, IEffectWrapper effect)
        {
            if (_isDisposed)
            {
                throw new Exception("Attemping to reuse disposed ModelWrapper");
            }

            _position = position;
            _effect = effect;

            for (int i = 0; i < _model.Bones.Count; ++i)
            {
                String name = _model.Bones[i].Name;

                _bones[i].Initialize(_model, ref _position, name, _effect);
                _boneLookup[name] = i;
            }
        }

        /// <summary>
        /// Detaches the effect from every mesh part, drops the whole-model effect and resets each
        /// bone; the name lookup is kept, so bone names still resolve afterwards.
        /// </summary>
        public void Reset()
        {
            if (_model != null)
            {
                foreach (ModelMesh mesh in _model.Meshes)
                {
                    foreach (ModelMeshPart part in mesh.MeshParts)
                    {
                        part.Effect = null;
                    }
                }
            }

            if (_effect != null)
            {
                _effect = null;
            }

            foreach (ModelBoneWrapper bone in _bones)
            {
                bone.Reset();
            }
        }
        #endregion

        public virtual void Update(ref Matrix world, Camera camera)
        {
            // Bones are updated first, then the root gets the world matrix before absolute
            // transforms are copied, so every copied transform includes the world placement.
            for (int i = 0; i < _bones.GetLength(0); ++i)
            {
                _bones[i].Update(ref world, camera);
            }

            _model.Root.Transform = world;
            _model.CopyAbsoluteBoneTransformsTo(_modelTransforms);
        }

        #region Bone Stuff
        // Simple boolean check
        public Boolean BoneExists(String name)
        {
            return _boneLookup.ContainsKey(name);
        }

        // This changes a particular bone's rotation
        public void SetBoneRotation(String name, ref Vector3 rotation)
        {
            if (BoneExists(name))
            {
                _bones[_boneLookup[name]].Rotation = rotation;
            }
        }

        // Gets us the bone's rotation
        public void GetBoneRotation(String name, out Vector3 rotation)
        {
            // An unknown name yields Vector3.Zero instead of throwing.
            if (BoneExists(name))
            {
                rotation = _bones[_boneLookup[name]].Rotation;
                return;
            }

            rotation = Vector3.Zero;
        }

        // Allows an effect to be applied to a given bone instead of the entire thing
        public void SetBoneEffect(String name, IEffectWrapper effect)
        {
            if (BoneExists(name))
            {
                _bones[_boneLookup[name]].Effect = effect;
            }
        }

        public void GetBoneTransform(String boneName, out Matrix bone)
        {
            if (_boneLookup.ContainsKey(boneName))
            {
                _bones[_boneLookup[boneName]].GetModelBoneTransform(out bone);
                return;
            }

            // For an unknown name the result is an all-zero matrix, not the identity.
            bone = new Matrix();
        }
        #endregion

        public void Render()
        {
            // Iterate over everything in the mesh and render it
            foreach (ModelMesh mesh in _model.Meshes)
            {
                // If the mesh entry is a bone that exists then we will go ahead and update it
                if (BoneExists(mesh.Name))
                {
                    // Only meshes whose name matches a bone get their effect refreshed; other
                    // meshes are drawn with whatever effect their parts already hold.
                    IEffectWrapper effect = _bones[_boneLookup[mesh.Name]].Effect;

                    // The effect receives this mesh's parent-bone absolute transform from the
                    // latest Update and the camera stored at construction.
                    if (effect is ISupportWorldViewProjection)
                    {
                        (effect as ISupportWorldViewProjection).Update(ref _modelTransforms[mesh.ParentBone.Index], _camera);
                    }

                    // Go through all of the mesh's parts (like a saddle and a horse)
                    // and set the effect to be whatever the wrapper has
                    foreach (ModelMeshPart part in mesh.MeshParts)
                    {
                        part.Effect = effect.Effect;
                    }
                }

                // Last thing to update we will go ahead and draw our mesh
                mesh.Draw();
            }
        }
        #endregion

        #region Dispose Stuff
        protected virtual void Dispose(Boolean all)
        {
            // Reset runs only on the first explicit dispose; the flag is set on every path.
            if (!_isDisposed && all)
            {
                Reset();
            }

            _isDisposed = true;
        }

        public void Dispose()
        {
            Dispose(true);

            // Suppressing finalization keeps the finalizer from running after an explicit dispose.
            GC.SuppressFinalize(this);
        }
        #endregion
    }
}
