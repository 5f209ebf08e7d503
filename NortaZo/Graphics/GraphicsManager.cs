/*
 * Holds the process-wide graphics objects: the device, the content manager, the camera, and shared
 * sprite, line and triangle batches. It is a singleton created on first use. Callers run one of
 * the Initialize overloads, assign Camera, and call LoadContent once a device exists, because the
 * batches are built from that device and camera. The one-argument overload creates a
 * GraphicsDeviceManager for a stand-alone Game with a 1280 by 720 back buffer. The three-argument
 * overload uses an externally supplied device service and service provider instead and creates no
 * GraphicsDeviceManager.
 */
using System;
using System.Diagnostics;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Content;

namespace NortaZo.Graphics
{
    public class GraphicsManager : IDisposable
    {
        #region Singleton things

        private static GraphicsManager _instance;
        /// <summary>
        /// Created on first access; the private constructor makes this the only way to obtain an
        /// instance.
        /// </summary>
        public static GraphicsManager Instance
        {
            [DebuggerStepThrough]
            get
            {
                if (_instance == null)
                {
                    _instance = new GraphicsManager();
                }
                return _instance;
            }
        }

        #endregion

        private bool _isDisposed;

        #region Accessors

        private Game _game;
        private GraphicsDeviceManager _graphicsDeviceManager;
        private IGraphicsDeviceService _graphicsDeviceService;
        /// <summary>
        /// Must be assigned before LoadContent, which passes it to the line batch and both
        /// camera-based triangle batches.
        /// </summary>
        public Core.Camera Camera;
        private ContentManager _contentManager;
        private const string CONTENT_PATH = "Content";

        public GraphicsDevice GraphicsDevice
        {
            [DebuggerStepThrough]
            get
            {
                // Prefers the device from the service given to the three-argument Initialize, and
                // falls back to the Game's own device after the one-argument overload.
                return _graphicsDeviceService != null ? _graphicsDeviceService.GraphicsDevice : _game.GraphicsDevice;
            }
        }

        public ContentManager Content
        {
            [DebuggerStepThrough]
            get
            {
                return _contentManager;
            }
        }

        /// <summary>
        /// Back-buffer size requested by the one-argument Initialize.
        /// </summary>
        private const int FIXED_DRAWING_WIDTH = 1280;
        private const int FIXED_DRAWING_HEIGHT = 720;

        private int _preferredWindowWidth = FIXED_DRAWING_WIDTH;
        private int _preferredWindowHeight = FIXED_DRAWING_HEIGHT;


        #endregion

        #region Sprites

        private SpriteBatch _spriteBatch;
        public SpriteBatch SpriteBatch
        {
            [DebuggerStepThrough]
            get
            {
                return _spriteBatch;
            }
        }

        #endregion

        #region Rendering

        private LineBatch _lineBatch;
        public LineBatch LineBatch
        {
            [DebuggerStepThrough]
            get
            {
                return _lineBatch;
            }
        }

        private TriangleBatch _triangleBatchDepthEnabled;
        public TriangleBatch TriangleBatchDepthEnabled
        {
            [DebuggerStepThrough]
            get
            {
                return _triangleBatchDepthEnabled;
            }
        }

        private TriangleBatch _triangleBatchDepthDisabled;
        public TriangleBatch TriangleBatchDepthDisabled
        {
            [DebuggerStepThrough]
            get
            {
                return _triangleBatchDepthDisabled;
            }
        }

        private CustomEffectTriangleBatch _triangleBatchGridTile;
        public CustomEffectTriangleBatch TriangleBatchGridTile { [DebuggerStepThrough] get { return _triangleBatchGridTile; } }

        private CustomEffectTriangleBatch _triangleBatchNoBuild;
        public CustomEffectTriangleBatch TriangleBatchNoBuild { [DebuggerStepThrough] get { return _triangleBatchNoBuild; } }

        private CustomEffectTriangleBatch _triangleBatchHighlight;
        public CustomEffectTriangleBatch TriangleBatchHighlight { [DebuggerStepThrough] get { return _triangleBatchHighlight; } }

        private CustomEffectTriangleBatch _triangleBatchSpawnTile;
        public CustomEffectTriangleBatch TriangleBatchSpawnTile { [DebuggerStepThrough] get { return _triangleBatchSpawnTile; } }

        private CustomEffectTriangleBatch _triangleBatchExitTile;
        public CustomEffectTriangleBatch TriangleBatchExitTile { [DebuggerStepThrough] get { return _triangleBatchExitTile; } }
        #endregion

        private GraphicsManager()
        {

        }
        #region Public Methods

        public void Initialize(Game game)
        {
            _game = game;

            _preferredWindowWidth = FIXED_DRAWING_WIDTH;
            _preferredWindowHeight = FIXED_DRAWING_HEIGHT;

            _graphicsDeviceManager = new GraphicsDeviceManager(_game);
            // These settings only request the size; the GraphicsDeviceManager applies them when
            // the Game creates its device.
            _graphicsDeviceManager.PreferredBackBufferWidth = _preferredWindowWidth;
            _graphicsDeviceManager.PreferredBackBufferHeight = _preferredWindowHeight;
            // Sets vertex shader 1.1 and pixel shader 2.0 as the minimum profiles the device must
            // support.
            _graphicsDeviceManager.MinimumVertexShaderProfile = ShaderProfile.VS_1_1;
            _graphicsDeviceManager.MinimumPixelShaderProfile = ShaderProfile.PS_2_0;
            // Asset names such as "Shaders/Spin" are resolved relative to the Content folder.
            _contentManager = new ContentManager(_game.Services, CONTENT_PATH);
        }

        public void Initialize(Game game, IGraphicsDeviceService graphicsDeviceService, IServiceProvider serviceProvider)
        {
            _game = game;
            // Once this is set, GraphicsDevice returns this service's device; this overload
            // creates no GraphicsDeviceManager.
            _graphicsDeviceService = graphicsDeviceService;

            _preferredWindowWidth = FIXED_DRAWING_WIDTH;
            _preferredWindowHeight = FIXED_DRAWING_HEIGHT;

            // Uses the supplied provider in place of the Game's services.
            _contentManager = new ContentManager(serviceProvider, CONTENT_PATH);
        }

        private void InitializeAntiAliasing()
        {
            // Depends on _graphicsDeviceManager, so it only applies after the one-argument
            // Initialize; ApplyChanges runs before the device is read, so the multisampling
            // request has already been submitted.
            _graphicsDeviceManager.PreferMultiSampling = true;
            _graphicsDeviceManager.ApplyChanges();

            GraphicsDevice device = this.GraphicsDevice;
            device.RenderState.MultiSampleAntiAlias = true;
            device.PresentationParameters.MultiSampleType = MultiSampleType.EightSamples;
            device.PresentationParameters.MultiSampleQuality = 8;
        }

        private void InitializeEventHandlers()
        {

        }

        public void LoadContent()
        {
            // Every batch reaches the device through GraphicsDevice, so this must run after a
            // device exists.
            _spriteBatch = new SpriteBatch(GraphicsDevice);
            _lineBatch = new LineBatch(_game, Camera);
            // Two triangle batches that differ only in depth testing, so callers can choose either
            // one for each draw.
            _triangleBatchDepthEnabled = new TriangleBatch(_game, Camera) { DepthBufferEnabled = true };
            _triangleBatchDepthDisabled = new TriangleBatch(_game, Camera) { DepthBufferEnabled = false };
            // These five batches take no camera; each is a separate instance reached through its
            // own property.
            _triangleBatchGridTile = new CustomEffectTriangleBatch(_game);
            _triangleBatchNoBuild = new CustomEffectTriangleBatch(_game);
            _triangleBatchHighlight = new CustomEffectTriangleBatch(_game);
            _triangleBatchSpawnTile = new CustomEffectTriangleBatch(_game);
            _triangleBatchExitTile = new CustomEffectTriangleBatch(_game);
        }

        #region IDispose Members

        /// <summary>
        /// Free all resources owned by object.
        /// </summary>
        protected void Dispose(bool all)
        {
            _isDisposed = true;
        }

        /// <summary>
        /// Object is being explicitly Disposed.
        /// </summary>
        public void Dispose()
        {
            Dispose(true);
            // let finalizer know no cleanup required
            GC.SuppressFinalize(this);
        }

        #endregion

        #endregion
    }
}
