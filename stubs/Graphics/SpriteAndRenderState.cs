// Stands in for XNA 3.1's SpriteBlendMode/SaveStateMode, SpriteBatch.Begin(SpriteBlendMode, ...) and
// GraphicsDevice.RenderState, which MonoGame (XNA 4.0 API) replaced by BlendState/DepthStencilState/RasterizerState.
using System.Runtime.CompilerServices;

namespace Microsoft.Xna.Framework.Graphics
{
    /// <summary>
    /// Maps XNA 3.1 sprite blend modes and render-state properties onto MonoGame state objects,
    /// with one render-state block per device. Its enums hold only some of XNA 3.1's members:
    /// Additive and SaveState are missing.
    /// </summary>
    public enum SpriteBlendMode
    {
        None,
        AlphaBlend,
    }

    public enum SaveStateMode
    {
        None,
    }

    /// <summary>
    /// XNA 3.1 render-state block. Each setter rebuilds the matching MonoGame state object on the device.
    /// Alpha test and point-sprite settings are kept but have no MonoGame counterpart.
    /// </summary>
    public sealed class RenderState
    {
        readonly GraphicsDevice _device;
        /// <summary>
        /// Getters return these fields, not the device's state, so changes made to the device
        /// elsewhere (such as by SpriteBatch.Begin) are not seen here, unlike XNA 3.1, whose
        /// RenderState reads from the device.
        /// </summary>
        bool _alphaBlendEnable;
        Blend _sourceBlend = Blend.One;
        Blend _destinationBlend = Blend.Zero;
        BlendFunction _alphaBlendOperation = BlendFunction.Add;
        bool _depthBufferEnable = true;
        bool _depthBufferWriteEnable = true;
        CullMode _cullMode = CullMode.CullCounterClockwiseFace;
        FillMode _fillMode = FillMode.Solid;
        bool _multiSampleAntiAlias = true;

        internal RenderState(GraphicsDevice device)
        {
            _device = device;
        }

        public bool AlphaBlendEnable
        {
            get { return _alphaBlendEnable; }
            set { _alphaBlendEnable = value; ApplyBlend(); }
        }

        public Blend SourceBlend
        {
            get { return _sourceBlend; }
            set { _sourceBlend = value; ApplyBlend(); }
        }

        public Blend DestinationBlend
        {
            get { return _destinationBlend; }
            set { _destinationBlend = value; ApplyBlend(); }
        }

        public BlendFunction AlphaBlendOperation
        {
            get { return _alphaBlendOperation; }
            set { _alphaBlendOperation = value; ApplyBlend(); }
        }

        public bool DepthBufferEnable
        {
            get { return _depthBufferEnable; }
            set { _depthBufferEnable = value; ApplyDepth(); }
        }

        public bool DepthBufferWriteEnable
        {
            get { return _depthBufferWriteEnable; }
            set { _depthBufferWriteEnable = value; ApplyDepth(); }
        }

        public CullMode CullMode
        {
            get { return _cullMode; }
            set { _cullMode = value; ApplyRasterizer(); }
        }

        public FillMode FillMode
        {
            get { return _fillMode; }
            set { _fillMode = value; ApplyRasterizer(); }
        }

        public bool MultiSampleAntiAlias
        {
            get { return _multiSampleAntiAlias; }
            set { _multiSampleAntiAlias = value; ApplyRasterizer(); }
        }

        public bool AlphaTestEnable { get; set; }

        public CompareFunction AlphaFunction { get; set; }

        public bool PointSpriteEnable { get; set; }

        public float PointSizeMax { get; set; }

        void ApplyBlend()
        {
            if (!_alphaBlendEnable)
            {
                _device.BlendState = BlendState.Opaque;
                return;
            }
            _device.BlendState = new BlendState
            {
                ColorSourceBlend = _sourceBlend,
                AlphaSourceBlend = _sourceBlend,
                ColorDestinationBlend = _destinationBlend,
                AlphaDestinationBlend = _destinationBlend,
                ColorBlendFunction = _alphaBlendOperation,
                AlphaBlendFunction = _alphaBlendOperation,
            };
        }

        void ApplyDepth()
        {
            _device.DepthStencilState = new DepthStencilState
            {
                DepthBufferEnable = _depthBufferEnable,
                DepthBufferWriteEnable = _depthBufferWriteEnable,
            };
        }

        void ApplyRasterizer()
        {
            _device.RasterizerState = new RasterizerState
            {
                CullMode = _cullMode,
                FillMode = _fillMode,
                MultiSampleAntiAlias = _multiSampleAntiAlias,
            };
        }
    }

    public static class SpriteAndRenderStateExtensions
    {
        static readonly ConditionalWeakTable<GraphicsDevice, RenderState> _renderStates = new ConditionalWeakTable<GraphicsDevice, RenderState>();

        extension(SpriteBatch spriteBatch)
        {
            /// <summary>XNA 3.1 alpha is not premultiplied, so AlphaBlend maps to NonPremultiplied.</summary>
            public void Begin(SpriteBlendMode blendMode, SpriteSortMode sortMode = SpriteSortMode.Deferred, SaveStateMode stateMode = SaveStateMode.None)
            {
                spriteBatch.Begin(sortMode, blendMode == SpriteBlendMode.AlphaBlend ? BlendState.NonPremultiplied : BlendState.Opaque);
            }
        }

        extension(GraphicsDevice device)
        {
            public RenderState RenderState
            {
                get { return _renderStates.GetValue(device, d => new RenderState(d)); }
            }
        }
    }
}
