/*
 * Boss version of the phantom creep. It keeps its own lazily built trail particle system with
 * larger particles and shares the phantom death particle system. It scales health by
 * _bossHealthMultiplier and doubles its Scale.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using NortaZo.Graphics;
using System;

namespace TD
{
    public class PhantomBossCreep : PhantomCreep, IBoss
    {
        /// <summary>
        /// Static, so all phantom bosses share one settings object and one particle system.
        /// </summary>
        private static ParticleSettings _bossParticleSettings;
        private static ParticleSystem _bossParticleSystem;        

        public static ParticleSettings BossParticleSettings
        {
            get
            {
                if (_bossParticleSettings == null)
                {
                    _bossParticleSettings = new ParticleSettings();
                    _bossParticleSettings.TextureName = "Textures/Particles/creep_particle_cloudy";
                    _bossParticleSettings.MaxParticles = 2000;
                    _bossParticleSettings.Duration = TimeSpan.FromSeconds(1.5);
                    _bossParticleSettings.DurationRandomness = 1.5f;
                    _bossParticleSettings.EmitterVelocitySensitivity = .1f;
                    _bossParticleSettings.MinHorizontalVelocity = -.75f;
                    _bossParticleSettings.MaxHorizontalVelocity = .75f;
                    _bossParticleSettings.MinVerticalVelocity = -.75f;
                    _bossParticleSettings.MaxVerticalVelocity = .75f;
                    _bossParticleSettings.MinColor = Color.LightSkyBlue;
                    _bossParticleSettings.MaxColor = Color.DodgerBlue;
                    _bossParticleSettings.MinRotateSpeed = -1f;
                    _bossParticleSettings.MaxRotateSpeed = 1f;
                    // Matches the phantom trail settings except for sizes: start 3 to 6 and end 4
                    // to 8, against 0.75 to 1.5 and 1.5 to 3.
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

        public static ParticleSystem BossParticleSystem
        {
            get
            {
                if (_bossParticleSystem == null)
                {
                    // Created on first access, so TDGame.Instance with its camera and content must
                    // be ready by then.
                    _bossParticleSystem = new ParticleSystem(TDGame.Instance, TDGame.Instance.Camera, TDGame.Instance.GraphicsManager.Content, BossParticleSettings);
                }
                return _bossParticleSystem;
            }
        }

        /// <summary>
        /// Passes the boss trail system through the protected PhantomCreep constructor, which first
        /// sets CreepType to Phantom.
        /// </summary>
        public PhantomBossCreep(CreepSpawn spawn, GridTile spawnTile, GridTile exitTile, Grid grid, float health, int payout)
            : base(spawn, spawnTile, exitTile, grid, health * _bossHealthMultiplier, payout, BossParticleSystem, DeathParticleSystem)
        {
            // Overrides the Phantom type set by the base constructor.
            CreepType = CreepType.BossPhantom;
            // Doubles Scale in place on every axis.
            Vector3.Multiply(ref Scale, 2, out Scale);
        }
    }
}
