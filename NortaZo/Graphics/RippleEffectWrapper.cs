/*
 * Wraps the ripple shader. The constructor looks up each shader parameter once by name, and every
 * property reads or writes that parameter directly, so the shader holds the values. TexturePath
 * loads a texture and binds it. Update builds the world-view-projection matrix, copies the static
 * game time shared by all ripple wrappers into Timer, and reloads the texture when a path is set
 * but the texture is missing or disposed.
 */
namespace NortaZo.Graphics
{
    using System;
    using Microsoft.Xna.Framework;
    using Microsoft.Xna.Framework.Graphics;
    using NortaZo.Core;

    public class RippleEffectWrapper : EffectWrapper, ISupportTexture, ISupportColor, ISupportWorldViewProjection
    {
        #region Constants (13)

        /// <summary>
        /// This content asset name is passed to the base, which loads and clones it.
        /// </summary>
        const string CONTENT_EFFECT = "Shaders/Ripple";

        /// <summary>
        /// These strings must match the parameter names declared in the shader asset.
        /// </summary>
        const string EFFECT_PARAM_WVP = "WorldViewProjection";
        const string EFFECT_PARAM_TEXTURE = "Texture";
        const string EFFECT_PARAM_COLOR = "Color";
        const string EFFECT_PARAM_CENTER = "Center";
        const string EFFECT_PARAM_TIMER = "Timer";
        const string EFFECT_PARAM_SPEED = "Speed";
        const string EFFECT_PARAM_FREQ = "Frequency";
        const string EFFECT_PARAM_AMP = "Amplitude";
        const string EFFECT_PARAM_OFFSET = "Offset";
        const string EFFECT_PARAM_OUTWARD = "Outward";
        const string EFFECT_PARAM_USE_X = "UseX";
        const string EFFECT_PARAM_USE_Y = "UseY";

        #endregion Constants

        #region Fields (13)

        EffectParameter _textureParameter;
        Texture2D _texture;
        EffectParameter _color;
        EffectParameter _center;
        EffectParameter _timer;
        EffectParameter _outward;
        EffectParameter _useX;
        EffectParameter _useY;
        EffectParameter _speed;
        EffectParameter _frequency;
        EffectParameter _amplitude;
        EffectParameter _offset;
        EffectParameter _worldViewProjection;

        string _texturePath = string.Empty;

        #endregion Fields

        #region Properties (15)

        /// <summary>
        /// The caller sets this each frame, and each Update copies it into the shader's Timer.
        /// </summary>
        public static TimeSpan TotalGameTime
        {
            get { return _totalGameTime; }
            set { _totalGameTime = value; }
        }
        static TimeSpan _totalGameTime = TimeSpan.Zero;

        public string TexturePath
        {
            get { return _texturePath; }
            set
            {
                if (string.IsNullOrEmpty(value))
                {
                    throw new ArgumentNullException("TexturePath cannot be null or empty");
                }

                // Assigning the current path again does not reload the texture.
                if (_texturePath != value)
                {
                    _texturePath = value;
                    _texture = GraphicsManager.Instance.Content.Load<Texture2D>(_texturePath);
                    _textureParameter.SetValue(_texture);
                }
            }
        }

        public Texture2D Texture
        {
            get { return _texture; }
        }

        public Color Color
        {
            // The color is stored in the shader as a Vector4, so alpha survives the round trip.
            get { return new Color(_color.GetValueVector4()); }
            set { _color.SetValue(value.ToVector4()); }
        }

        public Vector2 Center
        {
            get { return _center.GetValueVector2(); }
            set { _center.SetValue(value); }
        }

        public TimeSpan Timer
        {
            // The timer is stored as float seconds. At 5400 seconds a float resolves only about
            // 0.0005 seconds, so the read-back value can differ slightly from what was set.
            get { return TimeSpan.FromSeconds(_timer.GetValueSingle()); }
            set { _timer.SetValue((float)value.TotalSeconds); }
        }

        public RippleDirection Direction
        {
            get
            {
                // A boolean shader parameter backs this two-valued enum.
                if (_outward.GetValueBoolean())
                {
                    return RippleDirection.Outward;
                }
                return RippleDirection.Inward;
            }
            set
            {
                // Any value other than Outward writes false and reads back as Inward.
                if (value == RippleDirection.Outward)
                {
                    _outward.SetValue(true);
                }
                else
                {
                    _outward.SetValue(false);
                }
            }
        }

        public bool UseX
        {
            get { return _useX.GetValueBoolean(); }
            set { _useX.SetValue(value); }
        }

        public bool UseY
        {
            get { return _useY.GetValueBoolean(); }
            set { _useY.SetValue(value); }
        }

        public float Speed
        {
            get { return _speed.GetValueSingle(); }
            set { _speed.SetValue(value); }
        }

        public float Frequency
        {
            get { return _frequency.GetValueSingle(); }
            set { _frequency.SetValue(value); }
        }

        public float Amplitude
        {
            get { return _amplitude.GetValueSingle(); }
            set { _amplitude.SetValue(value); }
        }

        public float Offset
        {
            get { return _offset.GetValueSingle(); }
            set { _offset.SetValue(value); }
        }

        #endregion Properties

        #region Constructors (1)

        public RippleEffectWrapper()
            : base(CONTENT_EFFECT)
        {
            // Reading Effect here loads and clones the shader, so content must be loadable when
            // the wrapper is constructed.
            _worldViewProjection = Effect.Parameters[EFFECT_PARAM_WVP];
            _textureParameter = Effect.Parameters[EFFECT_PARAM_TEXTURE];
            _color = Effect.Parameters[EFFECT_PARAM_COLOR];
            _center = Effect.Parameters[EFFECT_PARAM_CENTER];
            _timer = Effect.Parameters[EFFECT_PARAM_TIMER];
            _speed = Effect.Parameters[EFFECT_PARAM_SPEED];
            _frequency = Effect.Parameters[EFFECT_PARAM_FREQ];
            _amplitude = Effect.Parameters[EFFECT_PARAM_AMP];
            _offset = Effect.Parameters[EFFECT_PARAM_OFFSET];
            _outward = Effect.Parameters[EFFECT_PARAM_OUTWARD];
            _useX = Effect.Parameters[EFFECT_PARAM_USE_X];
            _useY = Effect.Parameters[EFFECT_PARAM_USE_Y];
        }

        #endregion Constructors

        #region Methods (2)

        public void Update(ref Matrix world, Camera camera)
        {
            Matrix wvp;
            // The matrices are multiplied in world, view, projection order. Passing camera.View
            // and camera.Projection by ref compiles only because they are fields.
            Matrix.Multiply(ref world, ref camera.View, out wvp);
            Matrix.Multiply(ref wvp, ref camera.Projection, out wvp);

            _worldViewProjection.SetValue(wvp);
            // Every ripple wrapper takes its time from the same static value, so their ripples
            // stay in phase.
            Timer = _totalGameTime;

            // Unlike the BasicEffect-based wrappers, an unset path is tolerated here and the
            // texture parameter stays unbound.
            if (_texture == null || _texture.IsDisposed)
            {
                if (!string.IsNullOrEmpty(_texturePath))
                {
                    _texture = GraphicsManager.Instance.Content.Load<Texture2D>(_texturePath);
                    _textureParameter.SetValue(_texture);
                }
            }
        }

        #endregion
    }
}
