/*
 * Defines a creep variant with 1.8 times the given health and three quarters of its starting
 * speed, so health 100 becomes 180. Its trail and death effects use two particle systems held in
 * static fields, created on first access and shared by all instances. The first constructor uses
 * them, while the second takes particle systems from the caller and otherwise behaves the same.
 * The settings objects are also lazy and must exist before their systems, which the system getters
 * ensure by reading them.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using NortaZo.Graphics;
using NortaZo.HexGrid;

namespace TD
{
    public class ToughCreep : Creep, ITough
    {
        private static ParticleSettings _particleSettings;
        private static ParticleSettings _deathParticleSettings;
        private static ParticleSystem _particleSystem;
        private static ParticleSystem _deathParticleSystem;

        public static ParticleSettings ParticleSettings
        {
            get
            {
                // Trail particles: up to 2000, half a second each with randomness on the duration,
                // drifting between -0.75 and 0.75 on both velocity axes, large (start 2 to 3, end
                // 2 to 4) and alpha blended with SourceAlpha and InverseSourceAlpha.
                if (_particleSettings == null)
                {
                    _particleSettings = new ParticleSettings();
                    _particleSettings.TextureName = "Textures/Particles/creep_particle_hex";
                    _particleSettings.MaxParticles = 2000;
                    _particleSettings.Duration = TimeSpan.FromSeconds(0.5);
                    _particleSettings.DurationRandomness = 1.5f;
                    _particleSettings.EmitterVelocitySensitivity = 0.1f;
                    _particleSettings.MinHorizontalVelocity = -0.75f;
                    _particleSettings.MaxHorizontalVelocity = 0.75f;
                    _particleSettings.MinVerticalVelocity = -0.75f;
                    _particleSettings.MaxVerticalVelocity = 0.75f;
                    _particleSettings.MinColor = Color.SkyBlue;
                    _particleSettings.MaxColor = Color.LightBlue;
                    _particleSettings.MinRotateSpeed = -3;
                    _particleSettings.MaxRotateSpeed = 3;
                    _particleSettings.MinStartSize = 2;
                    _particleSettings.MaxStartSize = 3;
                    _particleSettings.MinEndSize = 2;
                    _particleSettings.MaxEndSize = 4;
                    _particleSettings.SourceBlend = Blend.SourceAlpha;
                    _particleSettings.DestinationBlend = Blend.InverseSourceAlpha;
                }
                return _particleSettings;
            }
        }

        public static ParticleSettings DeathParticleSettings
        {
            get
            {
                // Death burst: up to 10000 particles lasting 0.95 s, with zero gravity, smaller
                // sizes (0.65 to 0.95) and a velocity range from -1.25 to 1.55 that leans slightly
                // to the positive side.
                if (_deathParticleSettings == null)
                {
                    _deathParticleSettings = new ParticleSettings();
                    _deathParticleSettings.TextureName = "Textures/Particles/creep_particle_hex";
                    _deathParticleSettings.MaxParticles = 10000;
                    _deathParticleSettings.Duration = TimeSpan.FromSeconds(0.95);
                    _deathParticleSettings.DurationRandomness = 0.25f;
                    _deathParticleSettings.Gravity = new Vector3(0, 0, 0);
                    _deathParticleSettings.EmitterVelocitySensitivity = 0.4f;
                    _deathParticleSettings.MinHorizontalVelocity = -1.25f;
                    _deathParticleSettings.MaxHorizontalVelocity = 1.55f;
                    _deathParticleSettings.MinVerticalVelocity = -1.25f;
                    _deathParticleSettings.MaxVerticalVelocity = 1.55f;
                    _deathParticleSettings.MinColor = Color.SkyBlue;
                    _deathParticleSettings.MaxColor = Color.LightBlue;
                    _deathParticleSettings.MinRotateSpeed = -3;
                    _deathParticleSettings.MaxRotateSpeed = 3;
                    _deathParticleSettings.MinStartSize = 0.65f;
                    _deathParticleSettings.MaxStartSize = 0.75f;
                    _deathParticleSettings.MinEndSize = 0.85f;
                    _deathParticleSettings.MaxEndSize = 0.95f;
                    _deathParticleSettings.SourceBlend = Blend.SourceAlpha;
                    _deathParticleSettings.DestinationBlend = Blend.InverseSourceAlpha;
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
                    // Created from the game's single instance, camera and content manager, so the
                    // game must exist before the first ToughCreep is made.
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
        public ToughCreep(CreepSpawn spawn, GridTile spawnTile, GridTile exitTile, Grid grid, float health, int payout)
            : base(spawn, spawnTile, exitTile, grid, health * 1.8f, payout, 8, ParticleSystem, DeathParticleSystem)
        {
            CreepType = CreepType.Tough;
            // Scales whatever speed the base constructor left in _speed, so a speed of 2 becomes
            // 1.5.
            _speed *= 0.75f;
        }

        public ToughCreep(CreepSpawn spawn, GridTile spawnTile, GridTile exitTile, Grid grid,
            float health, int payout, ParticleSystem particleSystem, ParticleSystem deathParticleSystem)
            : base(spawn, spawnTile, exitTile, grid, health * 1.8f, payout, 8, particleSystem, deathParticleSystem)
        {
            // Same scaling as the first constructor; only the particle systems differ.
            CreepType = CreepType.Tough;
            _speed *= 0.75f;
        }
    }
}
