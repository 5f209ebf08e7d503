/*
 * Defines the plain creep and its boss variant. They differ from the base creep only in the
 * particle effects they pass to it and their creep type tag. The boss also gets scaled health and
 * a doubled model scale. Each effect is a static particle system, built lazily from a static
 * settings object the first time it is read. Every creep of a kind therefore feeds the same system
 * rather than owning one. The first construction triggers that creation, which reads
 * TDGame.Instance, its Camera and its GraphicsManager content, so these must be set up before any
 * creep is made.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using NortaZo.Core;
using NortaZo.Graphics;

namespace TD
{
    public class NormalCreep : Creep
    {
        #region Fields
        /// <summary>
        /// These are shared by every NormalCreep and subclass instance. Each stays null until its
        /// property getter first runs, and is then kept from that point on.
        /// </summary>
        private static ParticleSettings _particleSettings;
        private static ParticleSettings _deathParticleSettings;
        private static ParticleSystem _particleSystem;
        private static ParticleSystem _deathParticleSystem;
        #endregion

        #region Properties
        public static ParticleSettings ParticleSettings
        {
            get
            {
                // The settings are built once on first read and the same instance is returned
                // afterwards, so any change made through this property affects every creep that
                // uses it.
                if (_particleSettings == null)
                {
                    _particleSettings = new ParticleSettings();
                    _particleSettings.TextureName = "Textures/Particles/creep_particle_white";
                    _particleSettings.MaxParticles = 5000;
                    _particleSettings.Duration = TimeSpan.FromSeconds(0.5f);
                    _particleSettings.DurationRandomness = 1.5f;
                    _particleSettings.EmitterVelocitySensitivity = 0.1f;
                    // Trail velocities span -0.75 to 0.75 on both axes, symmetric around zero.
                    _particleSettings.MinHorizontalVelocity = -0.75f;
                    _particleSettings.MaxHorizontalVelocity = 0.75f;
                    _particleSettings.MinVerticalVelocity = -0.75f;
                    _particleSettings.MaxVerticalVelocity = 0.75f;

                    _particleSettings.MinColor = Color.White;
                    _particleSettings.MaxColor = Color.LightSkyBlue;

                    _particleSettings.MinRotateSpeed = 0;
                    _particleSettings.MaxRotateSpeed = 0;
                    // Start sizes are 1 to 2 and end sizes 2 to 4; the boss settings below use 3
                    // to 6 and 4 to 8 instead.
                    _particleSettings.MinStartSize = 1.0f;
                    _particleSettings.MaxStartSize = 2.0f;
                    _particleSettings.MinEndSize = 2.0f;
                    _particleSettings.MaxEndSize = 4.0f;

                    // SourceAlpha with DestinationBlend One is additive blending: each particle's
                    // colour, weighted by its alpha, is added to what is already drawn, so
                    // overlapping particles brighten.
                    _particleSettings.SourceBlend = Blend.SourceAlpha;
                    _particleSettings.DestinationBlend = Blend.One;
                }
                return _particleSettings;
            }
        }
        public static ParticleSettings DeathParticleSettings
        {
            get
            {
                // NormalBossCreep shares these death settings too, since its constructor passes
                // NormalCreep.DeathParticleSystem.
                if (_deathParticleSettings == null)
                {
                    _deathParticleSettings = new ParticleSettings();
                    _deathParticleSettings.TextureName = "Textures/Particles/creep_particle_white";
                    _deathParticleSettings.MaxParticles = 10000;
                    _deathParticleSettings.Duration = TimeSpan.FromSeconds(0.95);
                    _deathParticleSettings.DurationRandomness = 0.25f;
                    _deathParticleSettings.Gravity = new Vector3(0, 0f, 0f);
                    _deathParticleSettings.EmitterVelocitySensitivity = 0.4f;
                    // Death velocities span -1.25 to 1.55 on each axis, wider than the trail's
                    // -0.75 to 0.75.
                    _deathParticleSettings.MinHorizontalVelocity = -1.25f;
                    _deathParticleSettings.MaxHorizontalVelocity = 1.55f;
                    _deathParticleSettings.MinVerticalVelocity = -1.25f;
                    _deathParticleSettings.MaxVerticalVelocity = 1.55f;

                    _deathParticleSettings.MinColor = Color.White;
                    _deathParticleSettings.MaxColor = Color.LightSkyBlue;

                    _deathParticleSettings.MinRotateSpeed = 0;
                    _deathParticleSettings.MaxRotateSpeed = 0;
                    // Death particles start at 0.65 to 0.75 and end at 0.25 to 0.35, smaller at
                    // the end, unlike the trail settings.
                    _deathParticleSettings.MinStartSize = 0.65f;
                    _deathParticleSettings.MaxStartSize = 0.75f;
                    _deathParticleSettings.MinEndSize = 0.25f;
                    _deathParticleSettings.MaxEndSize = 0.35f;

                    _deathParticleSettings.SourceBlend = Blend.SourceAlpha;
                    _deathParticleSettings.DestinationBlend = Blend.One;
                }
                return _deathParticleSettings;
            }
        }
        public static ParticleSystem ParticleSystem
        {
            get
            {
                // Reading ParticleSettings inside this block builds the settings first if needed,
                // so settings and system are created together on first use.
                if (_particleSystem == null)
                {
                    // This getter must only be read once TDGame.Instance, its Camera and its
                    // GraphicsManager content exist, because their current values are passed into
                    // the shared system.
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
        #endregion

        #region Constructors
        /// <summary>
        /// Forwards the arguments to the base with the fixed value 7 and this class's shared trail
        /// and death systems, then tags the creep as Normal.
        /// </summary>
        public NormalCreep(CreepSpawn spawn, GridTile spawnTile, GridTile exitTile, Grid grid, float health, int payout)
            : base(spawn, spawnTile, exitTile, grid, health, payout, 7, ParticleSystem, DeathParticleSystem)
        {
            CreepType = CreepType.Normal;
        }

        /// <summary>
        /// Lets subclasses pass their own particle systems while keeping the fixed 7; the Normal
        /// tag it sets can then be overwritten by the subclass constructor.
        /// </summary>
        protected NormalCreep(CreepSpawn spawn, GridTile spawnTile, GridTile exitTile, Grid grid, float health, int payout, ParticleSystem particleSystem, ParticleSystem deathParticleSystem)
            : base(spawn, spawnTile, exitTile, grid, health, payout, 7, particleSystem, deathParticleSystem)
        {
            CreepType = CreepType.Normal;
        }
        #endregion
    }

    public class NormalBossCreep : NormalCreep, IBoss
    {
        #region Fields
        private static ParticleSettings _bossParticleSettings;
        private static ParticleSystem _bossParticleSystem;
        #endregion

        #region Properties
        public static ParticleSettings BossParticleSettings
        {
            get
            {
                if (_bossParticleSettings == null)
                {
                    _bossParticleSettings = new ParticleSettings();
                    _bossParticleSettings.TextureName = "Textures/Particles/creep_particle_white";
                    // Capped at 2000 particles instead of 5000; apart from this cap, only the size
                    // ranges differ from the plain trail.
                    _bossParticleSettings.MaxParticles = 2000;
                    _bossParticleSettings.Duration = TimeSpan.FromSeconds(0.5f);
                    _bossParticleSettings.DurationRandomness = 1.5f;
                    _bossParticleSettings.EmitterVelocitySensitivity = 0.1f;
                    _bossParticleSettings.MinHorizontalVelocity = -0.75f;
                    _bossParticleSettings.MaxHorizontalVelocity = 0.75f;
                    _bossParticleSettings.MinVerticalVelocity = -0.75f;
                    _bossParticleSettings.MaxVerticalVelocity = 0.75f;

                    _bossParticleSettings.MinColor = Color.White;
                    _bossParticleSettings.MaxColor = Color.LightSkyBlue;

                    _bossParticleSettings.MinRotateSpeed = 0;
                    _bossParticleSettings.MaxRotateSpeed = 0;
                    _bossParticleSettings.MinStartSize = 3.0f;
                    _bossParticleSettings.MaxStartSize = 6.0f;
                    _bossParticleSettings.MinEndSize = 4.0f;
                    _bossParticleSettings.MaxEndSize = 8.0f;

                    _bossParticleSettings.SourceBlend = Blend.SourceAlpha;
                    _bossParticleSettings.DestinationBlend = Blend.One;
                }
                return _bossParticleSettings;
            }
        }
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
        #endregion

        #region Contructors
        /// <summary>
        /// Health is multiplied by _bossHealthMultiplier before reaching the base, so the base only
        /// sees the boosted value. The boss trail replaces the plain one while the death effect
        /// stays shared with plain creeps.
        /// </summary>
        public NormalBossCreep(CreepSpawn spawn, GridTile spawnTile, GridTile exitTile, Grid grid, float health, int payout)
            : base(spawn, spawnTile, exitTile, grid, health * _bossHealthMultiplier, payout, BossParticleSystem, NormalCreep.DeathParticleSystem)
        {
            // Overwrites the Normal tag set by the NormalCreep constructor, whose body runs before
            // this one.
            CreepType = CreepType.BossNormal;

            // Scales Scale in place on all three axes, e.g. (1, 1, 1) becomes (2, 2, 2). Because
            // it runs after the base constructors, it doubles whatever scale they left.
            Vector3.Multiply(ref Scale, 2f, out Scale);
        }
        #endregion
    }
}
