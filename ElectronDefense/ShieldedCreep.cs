/*
 * Defines the shielded creep and its boss variant, both of which hand particle systems to the
 * Creep base constructor. Each settings object and particle system sits in a static field built on
 * first read and reused by every later creep, so all shielded creeps share the same systems. The
 * boss swaps in its own larger trail system, keeps the shielded death system, multiplies its
 * health and doubles its scale.
 */
using System;

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace TD
{
    public class ShieldedCreep : Creep, IShielded
    {
        /// <summary>
        /// Cached trail settings, null until ParticleSettings is first read; after that the same
        /// object is returned each time.
        /// </summary>
        static NortaZo.Graphics.ParticleSettings _particleSettings;

        public static NortaZo.Graphics.ParticleSettings ParticleSettings
        {
            get
            {
                // Built once, on first access; any later change made through the returned
                // reference is seen by every creep using it.
                if (_particleSettings == null)
                {
                    _particleSettings = new NortaZo.Graphics.ParticleSettings();
                    _particleSettings.TextureName = @"Textures/Particles/creep_particle_rings";
                    _particleSettings.MaxParticles = 2000;
                    _particleSettings.Duration = TimeSpan.FromSeconds(.5f);
                    _particleSettings.DurationRandomness = 1.5f;
                    _particleSettings.EmitterVelocitySensitivity = 0.1f;
                    // Horizontal and vertical velocity both span -0.1 to 0.1, a narrow range
                    // compared with the death burst below.
                    _particleSettings.MinHorizontalVelocity = -0.1f;
                    _particleSettings.MaxHorizontalVelocity = 0.1f;
                    _particleSettings.MinVerticalVelocity = -0.1f;
                    _particleSettings.MaxVerticalVelocity = 0.1f;
                    _particleSettings.MinColor = Color.Orange;
                    _particleSettings.MaxColor = Color.DarkOrange;
                    _particleSettings.MinRotateSpeed = 0;
                    _particleSettings.MaxRotateSpeed = 0;
                    _particleSettings.MinStartSize = 1.0f;
                    _particleSettings.MaxStartSize = 2.0f;
                    _particleSettings.MinEndSize = 2.0f;
                    _particleSettings.MaxEndSize = 3.0f;
                    _particleSettings.SourceBlend = Blend.SourceAlpha;
                    _particleSettings.DestinationBlend = Blend.One;
                }

                return _particleSettings;
            }
        }

        static NortaZo.Graphics.ParticleSettings _deathParticleSettings;

        public static NortaZo.Graphics.ParticleSettings DeathParticleSettings
        {
            get
            {
                if (_deathParticleSettings == null)
                {
                    _deathParticleSettings = new NortaZo.Graphics.ParticleSettings();
                    _deathParticleSettings.TextureName = @"Textures/Particles/creep_particle_rings";
                    // The death burst allows 10000 particles against 2000 for the trail, and its
                    // velocity range of -1.25 to 1.55 is far wider, so its particles move further
                    // from the emitter.
                    _deathParticleSettings.MaxParticles = 10000;
                    _deathParticleSettings.Duration = TimeSpan.FromSeconds(.95);
                    _deathParticleSettings.DurationRandomness = 0.25f;
                    _deathParticleSettings.Gravity = new Vector3(0f, 0f, 0f);
                    _deathParticleSettings.EmitterVelocitySensitivity = 0.4f;
                    _deathParticleSettings.MinHorizontalVelocity = -1.25f;
                    _deathParticleSettings.MaxHorizontalVelocity = 1.55f;
                    _deathParticleSettings.MinVerticalVelocity = -1.25f;
                    _deathParticleSettings.MaxVerticalVelocity = 1.55f;
                    _deathParticleSettings.MinColor = Color.Orange;
                    _deathParticleSettings.MaxColor = Color.DarkOrange;
                    _deathParticleSettings.MinRotateSpeed = 0;
                    _deathParticleSettings.MaxRotateSpeed = 0;
                    // Death particles stay between 0.65 and 0.95 in size from start to end,
                    // smaller than the trail's 1 to 3.
                    _deathParticleSettings.MinStartSize = 0.65f;
                    _deathParticleSettings.MaxStartSize = 0.75f;
                    _deathParticleSettings.MinEndSize = 0.85f;
                    _deathParticleSettings.MaxEndSize = 0.95f;
                    _deathParticleSettings.SourceBlend = Blend.SourceAlpha;
                    _deathParticleSettings.DestinationBlend = Blend.One;
                }

                return _deathParticleSettings;
            }
        }

        /// <summary>
        /// One trail system serves all shielded creeps. It is created on first read from
        /// TDGame.Instance, so that instance and its GraphicsManager must be set before any
        /// ShieldedCreep is constructed.
        /// </summary>
        static NortaZo.Graphics.ParticleSystem _particleSystem;
        public static NortaZo.Graphics.ParticleSystem ParticleSystem
        {
            get
            {
                if (_particleSystem == null)
                {
                    // Reading ParticleSettings here builds the settings first if needed, so the
                    // settings and the system are created together.
                    _particleSystem = new NortaZo.Graphics.ParticleSystem(
                        TDGame.Instance, TDGame.Instance.Camera, TDGame.Instance.GraphicsManager.Content, ParticleSettings);
                }
                return _particleSystem;
            }
        }

        static NortaZo.Graphics.ParticleSystem _deathParticleSystem;
        public static NortaZo.Graphics.ParticleSystem DeathParticleSystem
        {
            get
            {
                if (_deathParticleSystem == null)
                {
                    // Same pattern as the trail system, but fed DeathParticleSettings;
                    // ShieldedBossCreep reuses this instance as well.
                    _deathParticleSystem = new NortaZo.Graphics.ParticleSystem(
                        TDGame.Instance, TDGame.Instance.Camera, TDGame.Instance.GraphicsManager.Content, DeathParticleSettings);
                }
                return _deathParticleSystem;
            }
        }

        /// <summary>
        /// Reading ParticleSystem and DeathParticleSystem in the base call creates them when the
        /// first creep is constructed; the constant 5 is passed to Creep unchanged.
        /// </summary>
        public ShieldedCreep(CreepSpawn spawn, GridTile spawnTile, GridTile exitTile,
                Grid grid, float health, int payout)
            : base(spawn, spawnTile, exitTile, grid, health, payout, 5, ParticleSystem, DeathParticleSystem)
        {
            CreepType = TD.CreepType.Shielded;
        }

        /// <summary>
        /// This overload lets a subclass supply its own trail and death systems, as
        /// ShieldedBossCreep does; the same constant 5 is still passed.
        /// </summary>
        public ShieldedCreep(CreepSpawn spawn, GridTile spawnTile, GridTile exitTile,
                Grid grid, float health, int payout, NortaZo.Graphics.ParticleSystem particleSystem,
                NortaZo.Graphics.ParticleSystem deathParticleSystem)
            : base(spawn, spawnTile, exitTile, grid, health, payout, 5, particleSystem, deathParticleSystem)
        {
            CreepType = TD.CreepType.Shielded;
        }
    }

    /// <summary>
    /// A shielded creep with its own larger trail particles, multiplied health and doubled scale.
    /// </summary>
    public class ShieldedBossCreep : ShieldedCreep, IBoss
    {
        static NortaZo.Graphics.ParticleSettings _bossParticleSettings;

        public static NortaZo.Graphics.ParticleSettings BossParticleSettings
        {
            get
            {
                if (_bossParticleSettings == null)
                {
                    _bossParticleSettings = new NortaZo.Graphics.ParticleSettings();
                    _bossParticleSettings.TextureName = @"Textures/Particles/creep_particle_rings";
                    _bossParticleSettings.MaxParticles = 2000;
                    _bossParticleSettings.Duration = TimeSpan.FromSeconds(.5f);
                    _bossParticleSettings.DurationRandomness = 1.5f;
                    _bossParticleSettings.EmitterVelocitySensitivity = 0.1f;
                    _bossParticleSettings.MinHorizontalVelocity = -0.1f;
                    _bossParticleSettings.MaxHorizontalVelocity = 0.1f;
                    _bossParticleSettings.MinVerticalVelocity = -0.1f;
                    _bossParticleSettings.MaxVerticalVelocity = 0.1f;
                    _bossParticleSettings.MinColor = Color.Orange;
                    _bossParticleSettings.MaxColor = Color.DarkOrange;
                    _bossParticleSettings.MinRotateSpeed = 0;
                    _bossParticleSettings.MaxRotateSpeed = 0;
                    // Only the last assignment to each size takes effect: boss particles start at
                    // 2 to 3 and grow to 4 to 6, against 1 to 2 and 2 to 3 for the plain trail.
                    _bossParticleSettings.MinStartSize = 3.0f;
                    _bossParticleSettings.MaxStartSize = 6.0f;
                    _bossParticleSettings.MinEndSize = 4.0f;
                    _bossParticleSettings.MaxEndSize = 8.0f;
                    _bossParticleSettings.MinStartSize = 2.0f;
                    _bossParticleSettings.MaxStartSize = 3.0f;
                    _bossParticleSettings.MinEndSize = 4.0f;
                    _bossParticleSettings.MaxEndSize = 6.0f;
                    _bossParticleSettings.SourceBlend = Blend.SourceAlpha;
                    _bossParticleSettings.DestinationBlend = Blend.One;
                }

                return _bossParticleSettings;
            }
        }

        static NortaZo.Graphics.ParticleSystem _bossParticleSystem;
        public static NortaZo.Graphics.ParticleSystem BossParticleSystem
        {
            get
            {
                if (_bossParticleSystem == null)
                {
                    // A separate instance from ShieldedCreep.ParticleSystem, with its own
                    // 2000-particle cap, shared by every boss.
                    _bossParticleSystem = new NortaZo.Graphics.ParticleSystem(
                        TDGame.Instance, TDGame.Instance.Camera, TDGame.Instance.GraphicsManager.Content, BossParticleSettings);
                }
                return _bossParticleSystem;
            }
        }

        /// <summary>
        /// Health is multiplied by _bossHealthMultiplier before it enters the base chain, so Creep
        /// only ever sees the boosted value; with a multiplier of 3, a health of 100 would arrive
        /// as 300.
        /// </summary>
        public ShieldedBossCreep(CreepSpawn spawn, GridTile spawnTile, GridTile exitTile,
                Grid grid, float health, int payout)
            : base(spawn, spawnTile, exitTile, grid, health * _bossHealthMultiplier, payout,
                BossParticleSystem, ShieldedCreep.DeathParticleSystem)
        {
            // Overwrites the Shielded type set by the ShieldedCreep constructor, which has already
            // run.
            CreepType = TD.CreepType.BossShielded;
            // Whatever Scale holds once the base constructors finish is doubled in place through
            // the ref overload, so (1,1,1) becomes (2,2,2).
            Vector3.Multiply(ref Scale, 2.0f, out Scale);
        }
    }
}
