/*
 * Defines the boss form of the regenerating creep. It reuses RegenCreep's healing logic and death
 * effect but supplies its own trail effect and multiplies the incoming health by
 * _bossHealthMultiplier. It also doubles the model scale and slows healing to one step every 2.5
 * seconds. Its trail system is created lazily from a static settings object on first read and then
 * shared by every boss of this kind.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using NortaZo.Core;
using NortaZo.Graphics;

namespace TD
{
    public class RegenBossCreep : RegenCreep, IBoss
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
                    _bossParticleSettings.TextureName = "Textures/Particles/creep_particle_cross";
                    _bossParticleSettings.MaxParticles = 2000;
                    _bossParticleSettings.Duration = TimeSpan.FromSeconds(0.5f);
                    _bossParticleSettings.DurationRandomness = 1.5f;
                    _bossParticleSettings.EmitterVelocitySensitivity = 0.1f;
                    _bossParticleSettings.MinHorizontalVelocity = -0.75f;
                    _bossParticleSettings.MaxHorizontalVelocity = 0.75f;
                    _bossParticleSettings.MinVerticalVelocity = -0.75f;
                    _bossParticleSettings.MaxVerticalVelocity = 0.75f;

                    _bossParticleSettings.MinColor = Color.Lime;
                    _bossParticleSettings.MaxColor = Color.LimeGreen;

                    _bossParticleSettings.MinRotateSpeed = -3f;
                    _bossParticleSettings.MaxRotateSpeed = 3f;
                    // These sizes are the only difference from RegenCreep's trail settings: start
                    // sizes 3 to 6 and end sizes 4 to 8, instead of 2 to 3 and 3 to 4.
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
        /// Uses RegenCreep's constructor that accepts particle systems. That constructor sets the
        /// Regen tag and starts _regenTime at the 500 ms default, so both are overwritten below.
        /// </summary>
        public RegenBossCreep(CreepSpawn spawn, GridTile spawnTile, GridTile exitTile, Grid grid, float health, int payout)
            : base(spawn, spawnTile, exitTile, grid, health * _bossHealthMultiplier, payout, BossParticleSystem, RegenCreep.DeathParticleSystem)
        {
            CreepType = CreepType.BossRegen;

            // Both the countdown and its reset value become 2500 ms, so a tenth of the initial
            // health is restored every 2.5 seconds without damage instead of every 0.5 seconds.
            // Setting only _regenReset would leave the first countdown at 500 ms.
            _regenTime = _regenReset = new TimeSpan(0, 0, 0, 0, 2500);

            Vector3.Multiply(ref Scale, 2f, out Scale);
        }        
        #endregion
    }
}
