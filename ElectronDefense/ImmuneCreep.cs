/*
 * Defines the immune creep and its boss variant, along with the particle effects they share. Each
 * particle setting and system is created on first access and cached in a static field, so every
 * instance of a type draws through one shared system. Each system getter reads its settings
 * getter, so the settings are always built first. The first access needs TDGame.Instance with its
 * Camera and GraphicsManager content ready. The boss reuses the regular death effect but has its
 * own trail with larger particles, more health and doubled scale.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using NortaZo.Graphics;

namespace TD
{
    #region ImmuneCreep

    public class ImmuneCreep : Creep, IImmune
    {
        /// <summary>
        /// Shared by every ImmuneCreep and built lazily by the properties below. They stay null
        /// until the first read.
        /// </summary>
        private static ParticleSettings _particleSettings;
        private static ParticleSettings _deathParticleSettings;

        private static ParticleSystem _particleSystem;
        private static ParticleSystem _deathParticleSystem;

        /// <summary>
        /// Trail effect for regular immune creeps: short-lived cyan sparks that drift slowly in
        /// every direction.
        /// </summary>
        public static ParticleSettings ParticleSettings
        {
            get
            {
                if (_particleSettings == null)
                {
                    _particleSettings = new ParticleSettings();

                    _particleSettings.TextureName = @"Textures/Particles/creep_particle_sparks";
                    _particleSettings.MaxParticles = 2000;
                    _particleSettings.Duration = TimeSpan.FromSeconds(.5d);
                    _particleSettings.DurationRandomness = 1.5f;
                    _particleSettings.EmitterVelocitySensitivity = 0.1f;
                    // The velocity ranges are symmetric at ±0.75, so sparks spread evenly with no
                    // drift in any direction.
                    _particleSettings.MinHorizontalVelocity = -.75f;
                    _particleSettings.MaxHorizontalVelocity = .75f;
                    _particleSettings.MinVerticalVelocity = -.75f;
                    _particleSettings.MaxVerticalVelocity = .75f;
                    _particleSettings.MinColor = Color.Cyan;
                    _particleSettings.MaxColor = Color.DarkCyan;
                    // A minimum and maximum of zero give every spark a rotation speed of zero.
                    _particleSettings.MinRotateSpeed = 0f;
                    _particleSettings.MaxRotateSpeed = 0f;
                    _particleSettings.MinStartSize = 1f;
                    _particleSettings.MaxStartSize = 2f;
                    _particleSettings.MinEndSize = 2f;
                    _particleSettings.MaxEndSize = 3f;
                    // SourceAlpha with One adds each particle's color onto what is already drawn,
                    // so overlapping sparks brighten.
                    _particleSettings.SourceBlend = Blend.SourceAlpha;
                    _particleSettings.DestinationBlend = Blend.One;
                }

                return _particleSettings;
            }
        }

        /// <summary>
        /// Death burst: up to 10000 smaller, longer-lived sparks with zero gravity.
        /// </summary>
        public static ParticleSettings DeathParticleSettings
        {
            get
            {
                if (_deathParticleSettings == null)
                {
                    _deathParticleSettings = new ParticleSettings();

                    _deathParticleSettings.TextureName = @"Textures/Particles/creep_particle_sparks";
                    _deathParticleSettings.MaxParticles = 10000;
                    _deathParticleSettings.Duration = TimeSpan.FromSeconds(.95d);
                    _deathParticleSettings.DurationRandomness = .25f;
                    _deathParticleSettings.Gravity = new Vector3(0f, 0f, 0f);
                    _deathParticleSettings.EmitterVelocitySensitivity = .4f;
                    // The ranges run from −1.25 to 1.55, slightly wider on the positive side than
                    // the negative.
                    _deathParticleSettings.MinHorizontalVelocity = -1.25f;
                    _deathParticleSettings.MaxHorizontalVelocity = 1.55f;
                    _deathParticleSettings.MinVerticalVelocity = -1.25f;
                    _deathParticleSettings.MaxVerticalVelocity = 1.55f;
                    _deathParticleSettings.MinColor = Color.Cyan;
                    _deathParticleSettings.MaxColor = Color.DarkCyan;
                    _deathParticleSettings.MinRotateSpeed = 0f;
                    _deathParticleSettings.MaxRotateSpeed = 0f;
                    _deathParticleSettings.MinStartSize = .65f;
                    _deathParticleSettings.MaxStartSize = .75f;
                    _deathParticleSettings.MinEndSize = .85f;
                    _deathParticleSettings.MaxEndSize = .95f;
                    _deathParticleSettings.SourceBlend = Blend.SourceAlpha;
                    _deathParticleSettings.DestinationBlend = Blend.One;
                }

                return _deathParticleSettings;
            }
        }

        /// <summary>
        /// The first read builds the system from ParticleSettings and the game's camera and
        /// content, and later reads return the same object.
        /// </summary>
        public static ParticleSystem ParticleSystem
        {
            get
            {
                if (_particleSystem == null)
                {
                    _particleSystem = new ParticleSystem(TDGame.Instance, TDGame.Instance.Camera, TDGame.Instance.GraphicsManager.Content, ParticleSettings);
                }

                return _particleSystem;
            }
        }

        public static ParticleSystem DeathParticleSystem
        {
            get
            {
                if (_deathParticleSystem == null)
                {
                    _deathParticleSystem = new ParticleSystem(TDGame.Instance, TDGame.Instance.Camera, TDGame.Instance.GraphicsManager.Content, DeathParticleSettings);
                }

                return _deathParticleSystem;
            }
        }

        /// <summary>
        /// Passes the shared systems to the base, so all regular immune creeps emit through the
        /// same two particle systems.
        /// </summary>
        public ImmuneCreep( CreepSpawn spawn, GridTile spawnTile, GridTile exitTile, Grid grid, float health, int payout )
            : base( spawn, spawnTile, exitTile, grid, health, payout, 2, ParticleSystem, DeathParticleSystem )
        {
            this.CreepType = CreepType.Immune;
        }

        /// <summary>
        /// Lets a subclass supply its own particle systems while keeping the same base arguments
        /// and creep type.
        /// </summary>
        protected ImmuneCreep( CreepSpawn spawn, GridTile spawnTile, GridTile exitTile, Grid grid, float health, int payout, ParticleSystem particleSystem, ParticleSystem deathParticleSystem )
            : base( spawn, spawnTile, exitTile, grid, health, payout, 2, particleSystem, deathParticleSystem )
        {
            this.CreepType = CreepType.Immune;
        }
    }

    #endregion

    #region ImmuneBossCreep

    /// <summary>
    /// Boss variant that chains to the protected constructor and then replaces the creep type,
    /// health, trail and size.
    /// </summary>
    public class ImmuneBossCreep : ImmuneCreep, IBoss
    {
        private static ParticleSettings _bossParticleSettings;

        private static ParticleSystem _bossParticleSystem;

        /// <summary>
        /// Same as the regular trail, except the start and end sizes are three times larger (3–6
        /// growing to 4–8).
        /// </summary>
        public static ParticleSettings BossParticleSettings
        {
            get
            {
                if (_bossParticleSettings == null)
                {
                    _bossParticleSettings = new ParticleSettings();

                    _bossParticleSettings.TextureName = @"Textures/Particles/creep_particle_sparks";
                    _bossParticleSettings.MaxParticles = 2000;
                    _bossParticleSettings.Duration = TimeSpan.FromSeconds(.5d);
                    _bossParticleSettings.DurationRandomness = 1.5f;
                    _bossParticleSettings.EmitterVelocitySensitivity = 0.1f;
                    _bossParticleSettings.MinHorizontalVelocity = -.75f;
                    _bossParticleSettings.MaxHorizontalVelocity = .75f;
                    _bossParticleSettings.MinVerticalVelocity = -.75f;
                    _bossParticleSettings.MaxVerticalVelocity = .75f;
                    _bossParticleSettings.MinColor = Color.Cyan;
                    _bossParticleSettings.MaxColor = Color.DarkCyan;
                    _bossParticleSettings.MinRotateSpeed = 0f;
                    _bossParticleSettings.MaxRotateSpeed = 0f;
                    _bossParticleSettings.MinStartSize = 3f;
                    _bossParticleSettings.MaxStartSize = 6f;
                    _bossParticleSettings.MinEndSize = 4f;
                    _bossParticleSettings.MaxEndSize = 8f;
                    _bossParticleSettings.SourceBlend = Blend.SourceAlpha;
                    _bossParticleSettings.DestinationBlend = Blend.One;
                }

                return _bossParticleSettings;
            }
        }

        /// <summary>
        /// Kept separate from ImmuneCreep.ParticleSystem, so boss and regular trails do not share a
        /// system.
        /// </summary>
        public static ParticleSystem BossParticleSystem
        {
            get
            {
                if (_bossParticleSystem == null)
                {
                    _bossParticleSystem = new ParticleSystem(TDGame.Instance, TDGame.Instance.Camera, TDGame.Instance.GraphicsManager.Content, BossParticleSettings);
                }

                return _bossParticleSystem;
            }
        }

        /// <summary>
        /// Health is multiplied before it reaches the base. The protected constructor sets
        /// CreepType to Immune, and it is replaced with BossImmune afterwards. The scale doubling
        /// runs after the base constructor, so it applies on top of the scale the base sets.
        /// </summary>
        public ImmuneBossCreep( CreepSpawn spawn, GridTile spawnTile, GridTile exitTile, Grid grid, float health, int payout )
            : base( spawn, spawnTile, exitTile, grid, health * _bossHealthMultiplier, payout, BossParticleSystem, DeathParticleSystem )
        {
            this.CreepType = CreepType.BossImmune;

            // Make the boss a bit bigger
            Vector3.Multiply( ref this.Scale, 2, out this.Scale );
        }
    }

    #endregion
}
