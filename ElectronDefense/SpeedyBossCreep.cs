/*
 * Builds the boss form of the speedy creep. It lazily creates one trail particle system shared by
 * every instance, with larger particles than the regular speedy trail. It hands that system, with
 * SpeedyCreep's death system, to SpeedyCreep's constructor, which applies the speed and health
 * scaling. This constructor then retypes the creep and enlarges it.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using NortaZo.Core;
using NortaZo.Graphics;
using NortaZo.HexGrid;

namespace TD
{
    public class SpeedyBossCreep : SpeedyCreep, IBoss
    {
        private static ParticleSettings _bossParticleSettings;
        /// <summary>
        /// Built on first read and reused afterwards. It matches SpeedyCreep.ParticleSettings
        /// except for sizes: start 6 to 9 and end 9 to 12, against 2 to 3 and 3 to 5.
        /// </summary>
        public static ParticleSettings BossParticleSettings
        {
            get
            {
                if (_bossParticleSettings == null)
                {
                    _bossParticleSettings = new ParticleSettings();

                    _bossParticleSettings.TextureName = "Textures/Particles/creep_particle_small";

                    _bossParticleSettings.MaxParticles = 2000;

                    _bossParticleSettings.Duration = TimeSpan.FromSeconds(.5);

                    _bossParticleSettings.DurationRandomness = 1.5f;

                    _bossParticleSettings.EmitterVelocitySensitivity = .1f;

                    _bossParticleSettings.MinHorizontalVelocity = -1.75f;

                    _bossParticleSettings.MaxHorizontalVelocity = 1.75f;

                    _bossParticleSettings.MinVerticalVelocity = -1.75f;

                    _bossParticleSettings.MaxVerticalVelocity = 1.75f;

                    _bossParticleSettings.MinColor = Color.HotPink;

                    _bossParticleSettings.MaxColor = Color.DeepPink;

                    _bossParticleSettings.MinRotateSpeed = -3f;

                    _bossParticleSettings.MaxRotateSpeed = 3f;


                    _bossParticleSettings.MinStartSize = 6f;

                    _bossParticleSettings.MaxStartSize = 9f;

                    _bossParticleSettings.MinEndSize = 9f;

                    _bossParticleSettings.MaxEndSize = 12f;


                    _bossParticleSettings.SourceBlend = Blend.SourceAlpha;

                    // SourceAlpha with One adds each particle onto what lies behind it, so
                    // overlapping particles brighten.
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
                    // Built on first access from the settings above, so TDGame.Instance and its
                    // camera and content must exist by then.
                    _bossParticleSystem = new ParticleSystem(TDGame.Instance, TDGame.Instance.Camera, TDGame.Instance.GraphicsManager.Content, SpeedyBossCreep.BossParticleSettings);
                }
                return _bossParticleSystem;
            }
        }

        /// <summary>
        /// Health is scaled twice: here by the boss multiplier and 0.9, then by 0.9 again in
        /// SpeedyCreep. A health of 100 therefore reaches Creep as 81 times the multiplier.
        /// </summary>
        public SpeedyBossCreep(CreepSpawn spawn, GridTile spawnTile, GridTile exitTile, Grid grid, float health, int payout)
            : base(spawn, spawnTile, exitTile, grid, health*Creep._bossHealthMultiplier*.9f, payout, SpeedyBossCreep.BossParticleSystem, SpeedyCreep.DeathParticleSystem)
        {
            // Set after the base constructors run, replacing the Speedy type they assign.
            CreepType = TD.CreepType.BossSpeedy;

            // Doubles whatever scale the base constructors left.
            Vector3.Multiply(ref Scale, 2.0f, out Scale); // super big
        }
    }
}
