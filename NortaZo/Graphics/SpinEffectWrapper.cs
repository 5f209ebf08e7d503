/*
 * Feeds the Spin shader its world-view-projection matrix, two textures, a colour, a centre and a
 * timer. The constructor looks up all six parameters by name. The texture path setters load and
 * bind textures through the GraphicsManager content manager. Update, called before drawing, pushes
 * the combined matrix and the shared game time and reloads either texture if it is missing or
 * disposed. Both paths must be set before the first Update, or it throws.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace NortaZo.Graphics
{
    public class SpinEffectWrapper : EffectWrapper, ISupportTexture, ISupportWorldViewProjection
    {
        /// <summary>
        /// Static, so one value serves every instance; it is set through TotalGameTime and copied
        /// into each shader's Timer by Update.
        /// </summary>
        private static TimeSpan _totalGameTime = TimeSpan.Zero;
        #region Effect Properties
        private string _texturePath = String.Empty;
        private string _spinningTexturePath = String.Empty;

        public static TimeSpan TotalGameTime
        {
            get
            {
                return SpinEffectWrapper._totalGameTime;
            }
            set
            {
                SpinEffectWrapper._totalGameTime = value;
            }
        }


        public string TexturePath
        {
            get
            {
                return _texturePath;
            }
            set
            {
                // Null or empty paths are rejected before anything is loaded.
                if (String.IsNullOrEmpty(value))
                    throw new ArgumentNullException("TexturePath cannot be null or empty");
                // Assigning the same path again does nothing, so repeated assignment does not
                // reload the texture.
                if (_texturePath != value)
                {
                    _texturePath = value;
                    // Loads through the shared content manager, which returns its cached copy if
                    // the asset is already loaded.
                    _texture = GraphicsManager.Instance.Content.Load<Texture2D>(_texturePath);
                    _textureParameter.SetValue(_texture);
                }
            }
        }


        public Texture2D Texture
        {
            get
            {
                return _texture;
            }
        }

        public string SpinningTexturePath
        {
            get
            {
                return _spinningTexturePath;
            }
            set
            {
                if (String.IsNullOrEmpty(value))
                    throw new ArgumentNullException("SpinningTexturePath cannot be null or empty");
                if (_spinningTexturePath != value)
                {
                    _spinningTexturePath = value;
                    _spinningTexture = GraphicsManager.Instance.Content.Load<Texture2D>(_spinningTexturePath);
                    _spinningTextureParameter.SetValue(_spinningTexture);
                }
            }
        }

        public Texture2D SpinningTexture
        {
            get
            {
                return _spinningTexture;
            }
        }

        #endregion

        #region Constructor

        public SpinEffectWrapper()
            : base(CONTENT_EFFECT)
        {
            // Each lookup returns the parameter handle by name; the properties below read and
            // write through these handles.
            _worldViewProjection = Effect.Parameters[EFFECT_PARAM_WVP];
            _textureParameter = this.Effect.Parameters[EFFECT_PARAM_BACK];
            _spinningTextureParameter = this.Effect.Parameters[EFFECT_PARAM_FORE];
            _color = this.Effect.Parameters[EFFECT_PARAM_COLOR];
            _center = this.Effect.Parameters[EFFECT_PARAM_CENTER];
            _timer = this.Effect.Parameters[EFFECT_PARAM_TIMER];
        }

        #endregion

        #region Effect Params

        private const string CONTENT_EFFECT = "Shaders/Spin";
        private const string EFFECT_PARAM_WVP = "WorldViewProjection";
        private const string EFFECT_PARAM_BACK = "BackgroundTexture";
        private const string EFFECT_PARAM_FORE = "SpinningTexture";
        private const string EFFECT_PARAM_COLOR = "Color";
        private const string EFFECT_PARAM_CENTER = "Center";
        private const string EFFECT_PARAM_TIMER = "Timer";

        private EffectParameter _textureParameter;
        private Texture2D _texture;

        private EffectParameter _spinningTextureParameter;
        private Texture2D _spinningTexture;

        private EffectParameter _color;
        private EffectParameter _center;
        private EffectParameter _timer;

        private EffectParameter _worldViewProjection;

        public Color Color
        {
            get
            {
                // The colour is stored as a Vector4, so the getter rebuilds a Color from those
                // components.
                return new Color(_color.GetValueVector4());
            }
            set
            {
                _color.SetValue(value.ToVector4());
            }
        }

        public Vector2 Center
        {
            get
            {
                return _center.GetValueVector2();
            }
            set
            {
                _center.SetValue(value);
            }
        }

        public TimeSpan Timer
        {
            get
            {
                // Stored as single-precision seconds, so the TimeSpan read back can differ
                // slightly from the one set.
                return TimeSpan.FromSeconds(_timer.GetValueSingle());
            }
            set
            {
                _timer.SetValue((float)value.TotalSeconds);
            }
        }

        #endregion

        #region Update

        public void Update(ref Matrix world, Core.Camera camera)
        {
            Matrix worldViewProjection = new Matrix();
            // XNA matrices combine left to right, so this applies world, then view, then
            // projection; View and Projection are passed by reference, so they must be fields of
            // the camera.
            Matrix.Multiply(ref world, ref camera.View, out worldViewProjection);
            Matrix.Multiply(ref worldViewProjection, ref camera.Projection, out worldViewProjection);
            _worldViewProjection.SetValue(worldViewProjection);

            // Every instance gets the same time, taken from the static TotalGameTime.
            Timer = _totalGameTime;

            // Reloads when the texture was never loaded or has been disposed, for example after
            // its content manager unloaded it; if the path was never set, this throws instead.
            if (_texture == null || _texture.IsDisposed)
            {
                if (String.IsNullOrEmpty(_texturePath))
                    throw new ArgumentNullException("TexturePath cannot be null or empty");
                _texture = GraphicsManager.Instance.Content.Load<Texture2D>(_texturePath);
                _textureParameter.SetValue(_texture);
            }
            // Same check for the spinning texture.
            if (_spinningTexture == null || _spinningTexture.IsDisposed)
            {
                if (String.IsNullOrEmpty(_spinningTexturePath))
                    throw new ArgumentNullException("SpinningTexturePath cannot be null or empty");
                _spinningTexture = GraphicsManager.Instance.Content.Load<Texture2D>(_spinningTexturePath);
                _spinningTextureParameter.SetValue(_spinningTexture);
            }
        }

        #endregion
    }
}
