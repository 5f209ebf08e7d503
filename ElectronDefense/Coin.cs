/*
 * A coin that sits on a grid tile, spins and fades in, and can be collected for its value until
 * its lifespan runs out. Initialize places the coin on a tile, links the tile back to it and sets
 * up the fader. Each Update turns the coin, counts down the remaining time, calls Finish once the
 * time is gone and passes any alpha change on to the shape. Collect marks the coin collected,
 * finishes it, plays a sound and launches a burst of projectiles that trail a particle system. The
 * effect, the particle settings and the particle system are static, created on first use and
 * shared by every coin. Finish is the one place that clears the tile's link to the coin.
 */
using System;
using NortaZo.Core;
using NortaZo.Graphics;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Content;

namespace TD
{
    public class Coin : HierarchicalSceneItem
    {
        #region Constants

        private const string CONTENT_DEATH = @"Textures/Particles/coin_particle";
        private const string CONTENT_SOUND_COLLECT = "Sell Tower";

        #endregion Constants

        #region Properties
        private static IEffectWrapper _defaultEffect;

        public static IEffectWrapper DefaultEffect
        {
            // Created on the first read and then shared by every coin. The cast relies on the
            // factory returning an EdgeFuzzEffectWrapper for EffectType.EdgeFuzz, because `as`
            // gives null for any other type and setting EdgeColor would then throw.
            get
            {
                if (_defaultEffect == null)
                {
                    _defaultEffect = EffectFactory.Create(EffectType.EdgeFuzz);
                    EdgeFuzzEffectWrapper effect = _defaultEffect as EdgeFuzzEffectWrapper;
                    effect.EdgeColor = new Color(0, 155, 255);
                }

                return _defaultEffect;
            }
        }

        private static ParticleSettings _deathParticleSettings;

        public static ParticleSettings DeathParticleSettings
        {
            get
            {
                // Built once on the first read, and used as the template for DeathParticleSystem,
                // so it must be filled in before that system is first created.
                if (_deathParticleSettings == null)
                {
                    _deathParticleSettings = new ParticleSettings();

                    _deathParticleSettings.TextureName = CONTENT_DEATH;

                    _deathParticleSettings.MaxParticles = 100;

                    _deathParticleSettings.Duration = TimeSpan.FromSeconds(.95);

                    _deathParticleSettings.DurationRandomness = 0.25f;

                    _deathParticleSettings.Gravity = new Vector3(0, 0, 1);

                    _deathParticleSettings.EmitterVelocitySensitivity = .4f;

                    _deathParticleSettings.MinHorizontalVelocity = -2.5f;
                    _deathParticleSettings.MaxHorizontalVelocity = 2.5f;

                    _deathParticleSettings.MinVerticalVelocity = -2.5f;
                    _deathParticleSettings.MaxVerticalVelocity = 2.5f;

                    _deathParticleSettings.MinColor = new Color(6, 77, 123);
                    _deathParticleSettings.MaxColor = new Color(0, 155, 255);

                    // Both rotation bounds are zero, so every particle gets the same zero rotation
                    // speed.
                    _deathParticleSettings.MinRotateSpeed = 0;
                    _deathParticleSettings.MaxRotateSpeed = 0;

                    _deathParticleSettings.MinStartSize = .65f;
                    _deathParticleSettings.MaxStartSize = .75f;

                    _deathParticleSettings.MinEndSize = .85f;
                    _deathParticleSettings.MaxEndSize = .95f;

                    // Use alpha blending.
                    _deathParticleSettings.SourceBlend = Blend.SourceAlpha;
                    _deathParticleSettings.DestinationBlend = Blend.InverseSourceAlpha;
                }

                return _deathParticleSettings;
            }
        }

        private static ParticleSystem _deathParticleSystem;

        public static ParticleSystem DeathParticleSystem
        {
            get
            {
                // Created on first use from TDGame.Instance, so the game, its camera and its
                // content manager must already exist when the first coin is collected.
                if (_deathParticleSystem == null)
                {
                    TDGame game = TDGame.Instance;
                    _deathParticleSystem = new ParticleSystem(game,
                        game.Camera, game.GraphicsManager.Content,
                        DeathParticleSettings);
                }

                return _deathParticleSystem;
            }
        }

        #endregion Properties

        #region Fields

        private TDGame _tdGame;
        /// <summary>
        /// Defaults to 1 and is normally replaced by Initialize.
        /// </summary>
        private int _value = 1;

        /// <summary>
        /// Time before the coin disappears.
        /// </summary>
        private TimeSpan _timer = new TimeSpan(0, 0, 8);
        /// <summary>
        /// The length of the fade at each end of the lifespan, subtracted twice when Initialize
        /// works out the fader's on-time.
        /// </summary>
        private TimeSpan _fadeTime = new TimeSpan(0, 0, 1);

        /// <summary>
        /// The tile that this coin is spawned at.
        /// </summary>
        private GridTile _gridTile;

        /// <summary>
        /// The fading animations.
        /// </summary>
        private Fader _fader;

        /// <summary>
        /// The alpha last passed to the shape, so Update only writes to the shape when the fader's
        /// alpha has changed.
        /// </summary>
        private double _alpha;

        /// <summary>
        /// Whether this coin has finished.
        /// </summary>
        private bool _finished;

        /// <summary>
        /// Whether this coin was collected.
        /// </summary>
        private bool _collected;

        #endregion Fields

        #region Accessors

        public int Value
        {
            get { return _value; }
            set { _value = value; }
        }

        public GridTile GridTile
        {
            get { return _gridTile; }
        }

        public TimeSpan TimeRemaining
        {
            get { return _timer; }
        }

        public bool IsFinished
        {
            get { return _finished; }
            set { _finished = value; }
        }

        public bool Collected
        {
            get { return _collected; }
        }

        #endregion Accessors

        #region Constructors

        /// <summary>
        /// Needs TDGame.Instance to exist, and assumes the base stores the CoinShape in _shape so
        /// the casts below succeed.
        /// </summary>
        public Coin() : base(TDGame.Instance.Camera, new CoinShape())
        {
            _tdGame = TDGame.Instance;

            (_shape as CoinShape).Effect = DefaultEffect;
            (_shape as CoinShape).ModelType = ModelType.Coin;

            _fader = new Fader();
        }

        #endregion Constructors

        #region Methods

        /// <summary>
        /// Resets the collected and finished flags, so a Coin object can be set up again for a new
        /// tile. Example: with an 8 s lifespan and the 1 s fade time, the fader's on-time is 8 − 2
        /// × 1 = 6 s. Alpha starts at 0 and is cached in _alpha, which keeps the shape and the
        /// cache in step from the first Update.
        /// </summary>
        public void Initialize(int value, ref TimeSpan lifeSpan,
            GridTile tile)
        {
            Position = tile._worldPosition;
            _collected = false;
            _finished = false;
            _value = value;
            _timer = lifeSpan;

            _gridTile = tile;
            // The tile keeps a link to this coin until Finish clears it.
            _gridTile.Coin = this;

            _fader.OnTime = TimeSpan.FromSeconds(
                _timer.TotalSeconds - 2 * _fadeTime.TotalSeconds);
            _fader.OffTime = TimeSpan.Zero;
            _fader.FadeTime = _fadeTime;
            _fader.CurrentTime = _fadeTime;
            _fader.Color = Color.White;
            _fader.Repeat = false;
            _fader.FadeState = FadeState.FadingIn;
            _fader.Alpha = 0;
            _alpha = _fader.Alpha;
        }

        /// <summary>
        /// Something collected the coin.
        /// </summary>
        public int Collect()
        {
            // Finish runs first, so the tile no longer points at this coin before the effects are
            // spawned.
            _collected = true;
            Finish();

            Sound.Play(CONTENT_SOUND_COLLECT);

            // The burst starts three units below the coin on the Z axis.
            Vector3 position = Vector3.Zero;
            position.X = Position.X;
            position.Y = Position.Y;
            position.Z = Position.Z - 3;

            // Fifteen projectiles with zero base velocity are spawned. Their movement comes from
            // CoinProjectileSettings, and each one draws its trail into the shared
            // DeathParticleSystem.
            for (int i = 0; i < 15; i++)
            {
                Vector3 baseVelocity = Vector3.Zero;

                Projectile projectile =
                    new Projectile(ref position, ref baseVelocity, ref baseVelocity,
                        0)
                    {
                        ProjectileTrailParticles = DeathParticleSystem
                    };

                _tdGame.ProjectileComponent.AddProjectile(ref projectile,
                    ProjectileSettings.CoinProjectileSettings);
            }

            // The caller gets the coin's value to add to whatever total collects it.
            return _value;
        }

        /// <summary>
        /// Kill the coin.
        /// </summary>
        public void Finish()
        {
            // Clears the tile's link to the coin, so _gridTile must still be set when this runs.
            _finished = true;
            _gridTile.Coin = null;
        }

        /// <summary>
        /// Updates this coin.
        /// </summary>
        public override void Update(ref TimeSpan time, ref TimeSpan elapsedTime)
        {
            // Rotation grows by the elapsed seconds, so the coin turns one radian per second,
            // about 6.3 s per full turn. The scale is set to 0.6 every frame, and both are set
            // before base.Update so the base update sees this frame's values.
            Rotation.Z += (float)elapsedTime.TotalSeconds;
            Scale.X = .6f;
            Scale.Y = .6f;
            Scale.Z = .6f;

            base.Update(ref time, ref elapsedTime);

            // Once the remaining time drops below zero, Finish is called on this and on every
            // later update.
            _timer -= elapsedTime;

            // If the coin's time is up
            if (_timer < TimeSpan.Zero)
            {
                Finish();
            }

            // If the alpha has changed, pass it on to the shape
            _fader.Update(ref elapsedTime);
            // The fader moves by the same elapsed time as the lifespan timer, and the shape only
            // gets the alpha when it differs from the cached value.
            if (_fader.Alpha != _alpha)
            {
                _alpha = _fader.Alpha;
                (_shape as CoinShape).Alpha = (float)_alpha;
            }
        }

        protected override void Dispose(bool all)
        {
            // The tile link is dropped only on the first dispose. _isDisposed is set after
            // base.Dispose, so repeated calls skip that step.
            if (!_isDisposed)
            {
                if (_gridTile != null)
                {
                    _gridTile = null;
                }
            }

            base.Dispose(all);

            _isDisposed = true;
        }

        #endregion Methods

        #region Fields

        private static Random random = new Random();

        #endregion Fields
    }
}
