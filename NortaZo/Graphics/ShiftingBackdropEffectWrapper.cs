/*
 * Drives a three-layer backdrop shader by caching its six named parameters and animating them over
 * time. The constructor loads the effect through the base class and looks up each parameter once.
 * The properties then read and write through those handles, so the values live in the effect and
 * not in the wrapper. Each Update advances two timers from the elapsed time, writes a new blend
 * factor and two layer offsets, then commits them.
 */
namespace NortaZo.Graphics
{
    using System;

    using Microsoft.Xna.Framework;
    using Microsoft.Xna.Framework.Graphics;

    public class ShiftingBackdropEffectWrapper : EffectWrapper, ISupportFullScene
    {
        private const string CONTENT_EFFECT = "Shaders/backdrop";
        private const string EFFECT_PARAM_LAYER1 = "layer1";
        private const string EFFECT_PARAM_LAYER2 = "layer2";
        private const string EFFECT_PARAM_LAYER3 = "layer3";
        private const string EFFECT_PARAM_FACTOR = "layerFactor";
        private const string EFFECT_PARAM_LAYER1_OFF = "layer1Offset";
        private const string EFFECT_PARAM_LAYER2_OFF = "layer2Offset";

        /// <summary>
        /// These hold accumulated seconds, and _timeFactor2 grows twice as fast as _timeFactor1.
        /// </summary>
        private float _timeFactor1;
        private float _timeFactor2;

        private EffectParameter _layer1TextureParam;
        private EffectParameter _layer2TextureParam;
        private EffectParameter _layer3TextureParam;
        private EffectParameter _layerFactorParam;
        private EffectParameter _layer1OffsetParam;
        private EffectParameter _layer2OffsetParam;

        public bool IsActive
        {
            get { return true; }
        }

        public Texture2D Layer1Texture
        {
            get { return _layer1TextureParam.GetValueTexture2D(); }
            set { _layer1TextureParam.SetValue(value); }
        }

        public Texture2D Layer2Texture
        {
            get { return _layer2TextureParam.GetValueTexture2D(); }
            set { _layer2TextureParam.SetValue(value); }
        }

        public Texture2D Layer3Texture
        {
            get { return _layer3TextureParam.GetValueTexture2D(); }
            set { _layer3TextureParam.SetValue(value); }
        }

        public float LayerFactor
        {
            get { return _layerFactorParam.GetValueSingle(); }
            set { _layerFactorParam.SetValue(value); }
        }

        public Vector4 Layer1Offset
        {
            get { return _layer1OffsetParam.GetValueVector4(); }
            set { _layer1OffsetParam.SetValue(value); }
        }

        public Vector4 Layer2Offset
        {
            get { return _layer2OffsetParam.GetValueVector4(); }
            set { _layer2OffsetParam.SetValue(value); }
        }

        public ShiftingBackdropEffectWrapper()
            : base(CONTENT_EFFECT)
        {
            // Each name is looked up once here so Update does no lookups per frame. The property
            // accessors rely on every lookup having found its parameter.
            _layer1TextureParam = Effect.Parameters[EFFECT_PARAM_LAYER1];
            _layer2TextureParam = Effect.Parameters[EFFECT_PARAM_LAYER2];
            _layer3TextureParam = Effect.Parameters[EFFECT_PARAM_LAYER3];
            _layerFactorParam = Effect.Parameters[EFFECT_PARAM_FACTOR];
            _layer1OffsetParam = Effect.Parameters[EFFECT_PARAM_LAYER1_OFF];
            _layer2OffsetParam = Effect.Parameters[EFFECT_PARAM_LAYER2_OFF];
        }

        /// <summary>
        /// No setup is done on activation, and IsActive reports true unconditionally.
        /// </summary>
        public void Activate()
        {
        }

        public void Update(ref TimeSpan totalTime, ref TimeSpan elapsedTime)
        {
            _timeFactor1 += (float)elapsedTime.TotalSeconds;
            _timeFactor2 += (float)elapsedTime.TotalSeconds * 2f;

            // A sine mapped into 0..1. With _timeFactor2 = 2t the argument is 0.4t, so one full
            // cycle takes about 15.7 seconds of elapsed time.
            LayerFactor = (float)(Math.Sin(_timeFactor2 * 0.2f) * 0.5 + 0.5);

            var layer1Offset = Vector4.Zero;
            // Each offset term is scale × (trig + 1), so it stays between 0 and twice the scale.
            // Here X spans 0 to about 0.041 and Y spans 0 to about 0.217, with different X and Y
            // periods.
            layer1Offset.X = (float)(0.02027027027027027 * (Math.Sin(_timeFactor1 * 0.1f / 2d) + 1d));
            layer1Offset.Y = (float)((1d / 9.2d) * (Math.Cos(_timeFactor1 * 0.1f / 1.4d) + 1d));
            layer1Offset.Z = 0f;
            layer1Offset.W = 0f;

            Layer1Offset = layer1Offset;

            var layer2Offset = Vector4.Zero;
            // Layer 2 uses argument 0.1t for X, within 0 to about 0.135, and Y stays within 0 to
            // about 0.152.
            layer2Offset.X = (float)((1d / 14.8d) * (Math.Sin(_timeFactor1 * 0.1f) + 1d));
            layer2Offset.Y = (float)(0.07608695652173912 * (Math.Cos(_timeFactor1 * 0.1f / 1.3d) + 1d));
            layer2Offset.Z = 0f;
            layer2Offset.W = 0f;

            Layer2Offset = layer2Offset;

            // Pushes the three parameter writes above to the device together.
            Effect.CommitChanges();
        }
    }
}
