/*
 * Defines a creep that heals itself over time. After each base Update, if it took no damage since
 * the previous update and is below its initial health, it counts down a timer. When the timer runs
 * out, it restores a tenth of its initial health, capped at full. TakeDamage and Update share the
 * _tookDamage flag and the _regenTime countdown, and every hit restarts the countdown. Healing
 * therefore happens only after a whole _regenReset period without damage. Trail and death effects
 * come from static particle systems built lazily on first read and shared by all creeps of this
 * kind.
 */
using System;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using NortaZo.Core;
using NortaZo.Graphics;

namespace TD
{
    public class RegenCreep : Creep, IRegen
    {
        #region Fields
        private static ParticleSettings _particleSettings;
        private static ParticleSettings _deathParticleSettings;
        private static ParticleSystem _particleSystem;
        private static ParticleSystem _deathParticleSystem;
        /// <summary>
        /// Set by TakeDamage and cleared by the next Update, which then skips healing for that
        /// frame.
        /// </summary>
        private bool _tookDamage;
        #endregion

        #region Properties
        public static ParticleSettings ParticleSettings
        {
            get
            {
                if (_particleSettings == null)
                {
                    _particleSettings = new ParticleSettings();
                    _particleSettings.TextureName = "Textures/Particles/creep_particle_cross";
                    _particleSettings.MaxParticles = 2000;
                    _particleSettings.Duration = TimeSpan.FromSeconds(0.5f);
                    _particleSettings.DurationRandomness = 1.5f;
                    _particleSettings.EmitterVelocitySensitivity = 0.1f;
                    _particleSettings.MinHorizontalVelocity = -0.75f;
                    _particleSettings.MaxHorizontalVelocity = 0.75f;
                    _particleSettings.MinVerticalVelocity = -0.75f;
                    _particleSettings.MaxVerticalVelocity = 0.75f;
                    
                    _particleSettings.MinColor = Color.Lime;
                    _particleSettings.MaxColor = Color.LimeGreen;

                    // Particles rotate at speeds from -3 to 3, while the plain creep's effects use
                    // 0.
                    _particleSettings.MinRotateSpeed = -3f;
                    _particleSettings.MaxRotateSpeed = 3f;
                    _particleSettings.MinStartSize = 2.0f;
                    _particleSettings.MaxStartSize = 3.0f;
                    _particleSettings.MinEndSize = 3.0f;
                    _particleSettings.MaxEndSize = 4.0f;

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
                if (_deathParticleSettings == null)
                {
                    _deathParticleSettings = new ParticleSettings();
                    _deathParticleSettings.TextureName = "Textures/Particles/creep_particle_cross";
                    _deathParticleSettings.MaxParticles = 10000;
                    _deathParticleSettings.Duration = TimeSpan.FromSeconds(0.95);
                    _deathParticleSettings.DurationRandomness = 0.25f;
                    _deathParticleSettings.Gravity = new Vector3(0, 0f, 0f);
                    _deathParticleSettings.EmitterVelocitySensitivity = 0.4f;
                    _deathParticleSettings.MinHorizontalVelocity = -1.25f;
                    _deathParticleSettings.MaxHorizontalVelocity = 1.55f;
                    _deathParticleSettings.MinVerticalVelocity = -1.25f;
                    _deathParticleSettings.MaxVerticalVelocity = 1.55f;

                    _deathParticleSettings.MinColor = Color.Lime;
                    _deathParticleSettings.MaxColor = Color.LimeGreen;

                    _deathParticleSettings.MinRotateSpeed = -3f;
                    _deathParticleSettings.MaxRotateSpeed = 3f;
                    _deathParticleSettings.MinStartSize = 0.65f;
                    _deathParticleSettings.MaxStartSize = 0.75f;
                    // Unlike the plain creep's death burst, end sizes here (0.85 to 0.95) are
                    // larger than start sizes.
                    _deathParticleSettings.MinEndSize = 0.85f;
                    _deathParticleSettings.MaxEndSize = 0.95f;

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
        #endregion

        #region Variables
        /// <summary>
        /// Time left until the next healing step; it counts down only while health is below
        /// InitialHealth.
        /// </summary>
        protected TimeSpan _regenTime;
        /// <summary>
        /// The field initializer runs before any constructor body, so the constructors below read
        /// 500 ms here; RegenBossCreep replaces it afterwards.
        /// </summary>
        protected TimeSpan _regenReset = new TimeSpan(0, 0, 0, 0, 500);
        #endregion

        #region Constructors
        /// <summary>
        /// Both constructors start the countdown at the full period, so the first heal needs a
        /// whole _regenReset without damage.
        /// </summary>
        public RegenCreep(CreepSpawn spawn, GridTile spawnTile, GridTile exitTile, Grid grid, float health, int payout)
            : base(spawn, spawnTile, exitTile, grid, health, payout, 6, ParticleSystem, DeathParticleSystem)
        {
            CreepType = CreepType.Regen;

            _regenTime = _regenReset;
        }

        /// <summary>
        /// Public, unlike NormalCreep's matching constructor, so callers as well as subclasses can
        /// supply their own particle systems.
        /// </summary>
        public RegenCreep(CreepSpawn spawn, GridTile spawnTile, GridTile exitTile, Grid grid, float health, int payout, ParticleSystem particleSystem, ParticleSystem deathParticleSystem) : base(spawn, spawnTile, exitTile, grid, health, payout, 6,  particleSystem, deathParticleSystem)
        {
            CreepType = CreepType.Regen;

            _regenTime = _regenReset;
        }
        #endregion

        #region IRegen Members
        public override void TakeDamage(float damage)
        {
            // Base damage handling runs first. Then the flag and timer reset, so this hit blocks
            // healing on the next Update and restarts the full waiting period.
            base.TakeDamage(damage);
            _tookDamage = true;
            _regenTime = _regenReset;
        }
        #endregion

        #region Overrides
        public override void Update(ref TimeSpan time, ref TimeSpan elapsedTime)
        {
            // The base update runs before any healing, and healing works from _health as it stands
            // afterwards.
            base.Update(ref time, ref elapsedTime);

            if (_tookDamage)
            {
                // Don't regen this time
                _tookDamage = false;
                return;
            }

            // At full health the countdown pauses rather than resetting, keeping its current value
            // until TakeDamage resets it.
            if (_health < InitialHealth)
            {
                _regenTime -= elapsedTime;
                if (_regenTime <= TimeSpan.Zero)
                {
                    // Heals a tenth of InitialHealth and clamps to it, e.g. InitialHealth 200 and
                    // _health 185 gives min(200, 185 + 20) = 200.
                    _health = Math.Min(InitialHealth, _health + InitialHealth / 10f);
                    // Restarts at the full period rather than carrying over the time by which the
                    // countdown went below zero, so a long frame does not shorten the next period.
                    _regenTime = _regenReset;
                }
            }
        }
        #endregion
    }
}
