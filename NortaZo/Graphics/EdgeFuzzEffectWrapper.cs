/*
 * Wraps the EdgeFuzz shader loaded through FXComposerEffectWrapper and exposes its colour and
 * float uniforms as typed properties. The constructor looks up each EffectParameter handle once by
 * name, then writes defaults through the same property setters. Every getter and setter reads or
 * writes the live effect parameter, so these values are held only in the effect itself. A static
 * counter tracks wrappers that have been built and not yet disposed, and the ISupportColor Color
 * property is an alias for EdgeColor.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Storage;
using NortaZo.Core;

namespace NortaZo.Graphics
{
    public class EdgeFuzzEffectWrapper : FXComposerEffectWrapper, ISupportAlpha, ISupportColor
    {
        /// <summary>
        /// Content path handed to the base constructor; this.Effect must be usable by the time the
        /// constructor body runs its lookups.
        /// </summary>
        private const string CONTENT_EFFECT = "Shaders/EdgeFuzz";

        /// <summary>
        /// These strings must match the shader's parameter names exactly, since the constructor
        /// finds each handle by them.
        /// </summary>
        private const string EFFECT_PARAM_AMBIENT = "gAmbiColor";
        private const string EFFECT_PARAM_SURFACE = "gSurfaceColor";
        private const string EFFECT_PARAM_EDGE = "gEdgeColor";
        private const string EFFECT_PARAM_SPEC_VAL = "gKs";
        private const string EFFECT_PARAM_SPEC_EXP = "gSpecExpon";
        private const string EFFECT_PARAM_EDGE_EXP = "gEdgeExpon";
        private const string EFFECT_PARAM_EDGE_FADE = "gEdgeFade";
        private const string EFFECT_PARAM_LIGHT = "gEdgeFadeL";
        private const string EFFECT_PARAM_ALPHA = "gAlpha";

        /// <summary>
        /// Raised in the constructor and lowered once per wrapper in Dispose, so building three and
        /// disposing one leaves 2.
        /// </summary>
        public static int Count = 0;

        private EffectParameter _ambientColor = null;
        private EffectParameter _surfaceColor = null;
        private EffectParameter _edgeColor = null;
        private EffectParameter _specularValue = null;
        private EffectParameter _specularExponent = null;
        private EffectParameter _edgeExponent = null;
        private EffectParameter _edgeFadeAmount = null;
        private EffectParameter _edgeLightAffectAmount = null;
        private EffectParameter _alpha = null;

        #region Public Properties

        public Color AmbientColor
        {
            // Colours travel as Vector3, so alpha is dropped on set and a read always returns a
            // fully opaque Color.
            get { return new Color(_ambientColor.GetValueVector3()); }
            set { _ambientColor.SetValue(value.ToVector3()); }
        }

        public Color SurfaceColor
        {
            get { return new Color(_surfaceColor.GetValueVector3()); }
            set { _surfaceColor.SetValue(value.ToVector3()); }
        }

        public Color EdgeColor
        {
            get { return new Color(_edgeColor.GetValueVector3()); }
            set { _edgeColor.SetValue(value.ToVector3()); }
        }

        public float SpecularValue
        {
            get { return _specularValue.GetValueSingle(); }
            set { _specularValue.SetValue(value);}
        }

        public float SpecularExponent
        {
            get { return _specularExponent.GetValueSingle(); }
            set { _specularExponent.SetValue(value); }
        }

        public float EdgeExponent
        {
            get { return _edgeExponent.GetValueSingle(); }
            set { _edgeExponent.SetValue(value); }
        }

        public float EdgeFadeAmount
        {
            get { return _edgeFadeAmount.GetValueSingle(); }
            set { _edgeFadeAmount.SetValue(value); }
        }

        /// <summary>
        /// Private, so this class only ever writes the constructor default of 0 to it.
        /// </summary>
        private float EdgeLightAffectAmount
        {
            get { return _edgeLightAffectAmount.GetValueSingle(); }
            set { _edgeLightAffectAmount.SetValue(value); }
        }

        public float Alpha
        {
            get { return _alpha.GetValueSingle(); }
            set { _alpha.SetValue(value); }
        }

        #endregion

        #region ISupportColor

        /// <summary>
        /// The generic ISupportColor colour maps to the edge colour, so a colour change tints the
        /// fuzzy edge rather than the surface.
        /// </summary>
        public Color Color
        {
            get { return this.EdgeColor; }
            set { this.EdgeColor = value; }
        }

        #endregion

        public EdgeFuzzEffectWrapper()
            : base(CONTENT_EFFECT)
        {
            Count++;

            // Handles are cached once here so the properties never repeat the name lookup; a
            // property used after Dispose finds its handle null and throws.
            _ambientColor = this.Effect.Parameters[EFFECT_PARAM_AMBIENT];
            _surfaceColor = this.Effect.Parameters[EFFECT_PARAM_SURFACE];
            _edgeColor = this.Effect.Parameters[EFFECT_PARAM_EDGE];
            _specularValue = this.Effect.Parameters[EFFECT_PARAM_SPEC_VAL];
            _specularExponent = this.Effect.Parameters[EFFECT_PARAM_SPEC_EXP];
            _edgeExponent = this.Effect.Parameters[EFFECT_PARAM_EDGE_EXP];
            _edgeFadeAmount = this.Effect.Parameters[EFFECT_PARAM_EDGE_FADE];
            _edgeLightAffectAmount = this.Effect.Parameters[EFFECT_PARAM_LIGHT];
            _alpha = this.Effect.Parameters[EFFECT_PARAM_ALPHA];

            // Defaults go straight into the effect through the setters; EdgeColor and Alpha get
            // none here, so they keep the values the loaded effect already holds.
            this.AmbientColor = Color.White;
            // 12 of 255 per channel, about 0.047, which gives a near-black surface.
            this.SurfaceColor = new Color(12, 12, 12);
            this.SpecularValue = 5.0f;
            this.SpecularExponent = 30.0f;
            this.EdgeExponent = 1.0f;
            this.EdgeFadeAmount = 1.3f;
            this.EdgeLightAffectAmount = 0.0f;
        }

        #region IDisposable

        protected override void Dispose(bool all)
        {
            // The guard keeps Count from dropping twice if Dispose runs again, while base.Dispose
            // is still called on every call.
            if (!_isDisposed)
            {
                Count--;
                // Clearing the handles means any property access after disposal throws a
                // NullReferenceException.
                _ambientColor = null;
                _surfaceColor = null;
                _edgeColor = null;
                _specularValue = null;
                _specularExponent = null;
                _edgeExponent = null;
                _edgeFadeAmount = null;
                _edgeLightAffectAmount = null;
                _alpha = null;
            }

            base.Dispose(all);
            _isDisposed = true;
        }

        #endregion
    }
}
