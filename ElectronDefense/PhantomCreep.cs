/*
 * Flying creep that heads straight for an exit instead of following a path. Its trail and death
 * particle settings and systems are static, built on first access and shared by all phantom
 * creeps. The protected constructor lets a subclass pass in its own systems instead. GetMovement
 * picks a random exit tile while Target is still zero, then each call moves toward it by at most
 * the requested distance without passing it.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using NortaZo.Core;
using NortaZo.Graphics;
using System;
using System.Collections.Generic;
using System.Linq;

namespace TD
{
    public class PhantomCreep : Creep, IFlying
    {        
        /// <summary>
        /// All four are static and filled lazily by the getters below, so every phantom creep
        /// shares them.
        /// </summary>
        private static ParticleSettings _particleSettings;
        private static ParticleSettings _deathParticleSettings;
        private static ParticleSystem _particleSystem;
        private static ParticleSystem _deathParticleSystem;

        public static ParticleSettings ParticleSettings
        {
            get
            {
                if (_particleSettings == null)
                {
                    // Trail particles: up to 2000 live at once, each lasting about 1.5 s with
                    // random variation, with small sizes and additive blending (SourceAlpha onto
                    // One).
                    _particleSettings = new ParticleSettings();
                    _particleSettings.TextureName = "Textures/Particles/creep_particle_cloudy";
                    _particleSettings.MaxParticles = 2000;
                    _particleSettings.Duration = TimeSpan.FromSeconds(1.5);
                    _particleSettings.DurationRandomness = 1.5f;
                    _particleSettings.EmitterVelocitySensitivity = .1f;
                    _particleSettings.MinHorizontalVelocity = -.75f;
                    _particleSettings.MaxHorizontalVelocity = .75f;
                    _particleSettings.MinVerticalVelocity = -.75f;
                    _particleSettings.MaxVerticalVelocity = .75f;
                    _particleSettings.MinColor = Color.LightSkyBlue;
                    _particleSettings.MaxColor = Color.DodgerBlue;
                    _particleSettings.MinRotateSpeed = -1f;
                    _particleSettings.MaxRotateSpeed = 1f;
                    _particleSettings.MinStartSize = .75f;
                    _particleSettings.MaxStartSize = 1.5f;
                    _particleSettings.MinEndSize = 1.5f;
                    _particleSettings.MaxEndSize = 3f;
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
                    // Death burst: more particles (10000), a shorter life (0.95 s), no gravity,
                    // faster spread and more pickup of the emitter's velocity than the trail.
                    _deathParticleSettings = new ParticleSettings();
                    _deathParticleSettings.TextureName = "Textures/Particles/creep_particle_cloudy";
                    _deathParticleSettings.MaxParticles = 10000;
                    _deathParticleSettings.Duration = TimeSpan.FromSeconds(.95);
                    _deathParticleSettings.DurationRandomness = 0.25f;
                    _deathParticleSettings.Gravity = new Vector3(0, 0, 0);
                    _deathParticleSettings.EmitterVelocitySensitivity = .4f;
                    _deathParticleSettings.MinHorizontalVelocity = -1.25f;
                    _deathParticleSettings.MaxHorizontalVelocity = 1.55f;
                    _deathParticleSettings.MinVerticalVelocity = -1.25f;
                    _deathParticleSettings.MaxVerticalVelocity = 1.55f;
                    _deathParticleSettings.MinColor = Color.LightSkyBlue;
                    _deathParticleSettings.MaxColor = Color.DodgerBlue;
                    _deathParticleSettings.MinRotateSpeed = -1f;
                    _deathParticleSettings.MaxRotateSpeed = 1f;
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

        public static ParticleSystem ParticleSystem
        {
            get
            {
                if (_particleSystem == null)
                {
                    // Created on first access with the game's camera and content, so
                    // TDGame.Instance must be set up by then.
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
                    // Same lazy setup as the trail system, using the death settings.
                    _deathParticleSystem = new ParticleSystem(TDGame.Instance, TDGame.Instance.Camera, TDGame.Instance.GraphicsManager.Content, DeathParticleSettings);
                }
                return _deathParticleSystem;
            }
        }

        /// <summary>
        /// Uses the shared phantom trail and death systems.
        /// </summary>
        public PhantomCreep(CreepSpawn spawn, GridTile spawnTile, GridTile exitTile, Grid grid, float health, int payout)
            : base(spawn, spawnTile, exitTile, grid, health, payout, 1, ParticleSystem, DeathParticleSystem)
        {
            CreepType = CreepType.Phantom;
            // Sets the trail emission rate to 40 per second.
            _trailParticlesPerSecond = 40f;
        }

        /// <summary>
        /// Lets a subclass supply its own particle systems while keeping the same type and trail
        /// rate; the boss creep uses this constructor.
        /// </summary>
        protected PhantomCreep(CreepSpawn spawn, GridTile spawnTile, GridTile exitTile, Grid grid, float health, int payout, ParticleSystem particleSystem, ParticleSystem deathParticleSystem)
            : base(spawn, spawnTile, exitTile, grid, health, payout, 1, particleSystem, deathParticleSystem)
        {
            CreepType = CreepType.Phantom;
            _trailParticlesPerSecond = 40f;
        }

        protected override void GetMovement(float distance, ref TimeSpan elapsedTime, out Vector3 movement)
        {
            // A zero Target means no exit has been chosen yet. With no valid exits, Target stays
            // zero and the choice is tried again on the next call.
            if (Target == Vector3.Zero)
            {
                List<ExitTile> validExits = _grid.ActualExitTiles;
                if (validExits.Count > 0)
                {
                    // Random index from 0 up to Count - 1, since the upper bound of Next is
                    // exclusive.
                    ExitTile targetTile = validExits[_random.Next(0, validExits.Count)];
                    // Copies the exit tile's world position into Target one component at a time.
                    Target.X = targetTile._worldPosition.X;
                    Target.Y = targetTile._worldPosition.Y;
                    Target.Z = targetTile._worldPosition.Z;
                }
            }

            Vector3.Subtract(ref Target, ref Position, out movement);
            float targetDistance = movement.Length();
            // Clamps the step to the remaining distance so the creep stops at the target instead
            // of passing it. For example, from (0, 0, 0) toward (3, 4, 0) with distance 10,
            // targetDistance is 5 and movement becomes (3, 4, 0).
            distance = Math.Min(distance, targetDistance);
            // Keeps only the direction; the next line scales it to the clamped step length.
            movement.Normalize();
            Vector3.Multiply(ref movement, distance, out movement);
        }
        
    }
}
