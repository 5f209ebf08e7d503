/*
 * Defines a fast, slightly weaker creep and its particle effects. Lazily built static settings and
 * systems give all speedy creeps one shared pink trail system and one shared death-burst system.
 * Both constructors cut health to 0.9 of the given value and multiply speed by 1.75 after Creep
 * sets it. The second constructor takes the particle systems as arguments, so the boss subclass
 * can supply its own trail.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using NortaZo.Core;
using NortaZo.Graphics;
using NortaZo.HexGrid;

namespace TD
{
    public class SpeedyCreep : Creep, ISpeedy
    {
        private static ParticleSettings _particleSettings;
        /// <summary>
        /// Built on first read; later reads return the same object.
        /// </summary>
        public static ParticleSettings ParticleSettings
        {
            get
            {
                if (_particleSettings == null)
                {
                    _particleSettings = new ParticleSettings();

                    _particleSettings.TextureName = "Textures/Particles/creep_particle_small";

                    _particleSettings.MaxParticles = 2000;

                    _particleSettings.Duration = TimeSpan.FromSeconds(.5);

                    _particleSettings.DurationRandomness = 1.5f;

                    _particleSettings.EmitterVelocitySensitivity = .1f;

                    _particleSettings.MinHorizontalVelocity = -1.75f;

                    _particleSettings.MaxHorizontalVelocity = 1.75f;

                    _particleSettings.MinVerticalVelocity = -1.75f;

                    _particleSettings.MaxVerticalVelocity = 1.75f;

                    _particleSettings.MinColor = Color.HotPink;

                    _particleSettings.MaxColor = Color.DeepPink;

                    _particleSettings.MinRotateSpeed = -3f;

                    _particleSettings.MaxRotateSpeed = 3f;


                    // Particles start at size 2 to 3 and end at 3 to 5, so each one grows over its
                    // life.
                    _particleSettings.MinStartSize = 2f;

                    _particleSettings.MaxStartSize = 3f;

                    _particleSettings.MinEndSize = 3f;

                    _particleSettings.MaxEndSize = 5f;


                    _particleSettings.SourceBlend = Blend.SourceAlpha;

                    _particleSettings.DestinationBlend = Blend.One;
                }
                return _particleSettings;
            }
        }

        private static ParticleSettings _deathParticleSettings;
        /// <summary>
        /// Compared with the trail, the death burst allows up to 10000 particles, lives longer at
        /// 0.95 s with less randomness, uses sizes below 1 and sets gravity to zero.
        /// </summary>
        public static ParticleSettings DeathParticleSettings
        {
            get
            {
                if (_deathParticleSettings == null)
                {
                    _deathParticleSettings = new ParticleSettings();

                    _deathParticleSettings.TextureName = "Textures/Particles/creep_particle_small";

                    _deathParticleSettings.MaxParticles = 10000;

                    _deathParticleSettings.Duration = TimeSpan.FromSeconds(.95);

                    _deathParticleSettings.DurationRandomness = .25f;

                    _deathParticleSettings.Gravity = new Vector3(0, 0f, 0f);

                    _deathParticleSettings.EmitterVelocitySensitivity = .4f;

                    // The horizontal and vertical ranges run from -1.25 to 1.55, so the spread is
                    // not centred on zero.
                    _deathParticleSettings.MinHorizontalVelocity = -1.25f;

                    _deathParticleSettings.MaxHorizontalVelocity = 1.55f;

                    _deathParticleSettings.MinVerticalVelocity = -1.25f;

                    _deathParticleSettings.MaxVerticalVelocity = 1.55f;

                    _deathParticleSettings.MinColor = Color.HotPink;

                    _deathParticleSettings.MaxColor = Color.DeepPink;

                    _deathParticleSettings.MinRotateSpeed = -3f;

                    _deathParticleSettings.MaxRotateSpeed = 3f;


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

        private static ParticleSystem _particleSystem;
        /// <summary>
        /// Each system getter reads its matching settings getter, so the settings are always built
        /// before the system that uses them.
        /// </summary>
        public static ParticleSystem ParticleSystem
        {
            get
            {
                if (_particleSystem == null)
                {
                    _particleSystem = new ParticleSystem(TDGame.Instance, TDGame.Instance.Camera, TDGame.Instance.GraphicsManager.Content, SpeedyCreep.ParticleSettings);
                }
                return _particleSystem;
            }
        }

        private static ParticleSystem _deathParticleSystem;
        /// <summary>
        /// SpeedyBossCreep passes this same death system, so both creep kinds burst into one shared
        /// system.
        /// </summary>
        public static ParticleSystem DeathParticleSystem
        {
            get
            {
                if (_deathParticleSystem == null)
                {
                    _deathParticleSystem = new ParticleSystem(TDGame.Instance, TDGame.Instance.Camera, TDGame.Instance.GraphicsManager.Content, SpeedyCreep.DeathParticleSettings);
                }
                return _deathParticleSystem;
            }
        }

        /// <summary>
        /// A health of 100 is passed on as 90; the literal 2 goes to Creep unchanged.
        /// </summary>
        public SpeedyCreep(CreepSpawn spawn, GridTile spawnTile, GridTile exitTile, Grid grid, float health, int payout)
            : base(spawn, spawnTile, exitTile, grid, health * 0.9f, payout, 2, SpeedyCreep.ParticleSystem, DeathParticleSystem)
        {
            CreepType = TD.CreepType.Speedy;
            // Runs after Creep's constructor has set _speed; for example, a speed of 2 becomes
            // 3.5.
            _speed *= 1.75f;
        }

        /// <summary>
        /// Same scaling as the first constructor, but with particle systems chosen by the caller;
        /// SpeedyBossCreep calls this one.
        /// </summary>
        public SpeedyCreep(CreepSpawn spawn, GridTile spawnTile, GridTile exitTile, Grid grid, float health, int payout, ParticleSystem particleSystem, ParticleSystem deathParticleSystem)
            : base(spawn, spawnTile, exitTile, grid, health * 0.9f, payout, 2, particleSystem, deathParticleSystem)
        {
            CreepType = TD.CreepType.Speedy;
            _speed *= 1.75f;
        }
    }
}
