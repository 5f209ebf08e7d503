/*
 * Builds the boss form of the tough creep. A lazily created, blue, hex-textured trail system is
 * shared by all instances. It is passed with ToughCreep's death system and scaled health to
 * ToughCreep's constructor. This constructor then retypes the creep and doubles its scale.
 */
using System;
using NortaZo.Core;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using NortaZo.Graphics;
using NortaZo.HexGrid;

namespace TD
{
    public class ToughBossCreep : ToughCreep, IBoss
    {
        private static ParticleSettings _bossParticleSettings;
        /// <summary>
        /// Built once on first read. Unlike the speedy boss trail, it uses the hex texture, blue
        /// colours and a slower ±0.75 spread, with start sizes 4 to 8 and end sizes 5 to 10.
        /// </summary>
        public static ParticleSettings BossParticleSettings
        {
            get
            {
                if (_bossParticleSettings == null)
                {
                    _bossParticleSettings = new ParticleSettings();

                    _bossParticleSettings.TextureName = "Textures/Particles/creep_particle_hex";

                    _bossParticleSettings.MaxParticles = 2000;

                    _bossParticleSettings.Duration = TimeSpan.FromSeconds(.5);

                    _bossParticleSettings.DurationRandomness = 1.5f;

                    _bossParticleSettings.EmitterVelocitySensitivity = .1f;

                    _bossParticleSettings.MinHorizontalVelocity = -.75f;

                    _bossParticleSettings.MaxHorizontalVelocity = .75f;

                    _bossParticleSettings.MinVerticalVelocity = -.75f;

                    _bossParticleSettings.MaxVerticalVelocity = .75f;

                    _bossParticleSettings.MinColor = Color.SkyBlue;

                    _bossParticleSettings.MaxColor = Color.LightBlue;

                    _bossParticleSettings.MinRotateSpeed = -3f;

                    _bossParticleSettings.MaxRotateSpeed = 3f;


                    _bossParticleSettings.MinStartSize = 4f;

                    _bossParticleSettings.MaxStartSize = 8f;

                    _bossParticleSettings.MinEndSize = 5f;

                    _bossParticleSettings.MaxEndSize = 10f;


                    _bossParticleSettings.SourceBlend = Blend.SourceAlpha;

                    _bossParticleSettings.DestinationBlend = Blend.One;
                }
                return _bossParticleSettings;
            }
        }

        private static ParticleSystem _bossParticleSystem;
        public static ParticleSystem BossParticleSystem
        {
            get
            {
                if (_bossParticleSystem == null)
                {
                    // Created on first access, so TDGame.Instance and its camera and content must
                    // be ready by then.
                    _bossParticleSystem = new ParticleSystem(TDGame.Instance, TDGame.Instance.Camera, TDGame.Instance.GraphicsManager.Content, ToughBossCreep.BossParticleSettings);
                }
                return _bossParticleSystem;
            }
        }

        /// <summary>
        /// Health is multiplied by 1.3 and the boss multiplier before ToughCreep receives it; for
        /// example, 100 becomes 130 times the multiplier.
        /// </summary>
        public ToughBossCreep(CreepSpawn spawn, GridTile spawnTile, GridTile exitTile, Grid grid, float health, int payout)
            : base(spawn, spawnTile, exitTile, grid, health * 1.3f*Creep._bossHealthMultiplier, payout, ToughBossCreep.BossParticleSystem, ToughCreep.DeathParticleSystem)
        {
            // Assigned after the base constructors, so the boss type replaces any type they set.
            CreepType = TD.CreepType.BossTough;

            // Doubles the scale left by the base constructors.
            Vector3.Multiply(ref Scale, 2.0f, out Scale); // super big
        }
    }
}
