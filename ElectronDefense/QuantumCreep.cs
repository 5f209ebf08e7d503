/*
 * Defines the quantum creep type: a creep with 1.2 times the given health, 1.2 times the base
 * speed and a dense yellow-to-purple particle trail. Two settings objects and two particle systems
 * are held in statics and built on first read. All quantum creeps, including the boss subclass,
 * therefore draw into the same death system. The public constructor uses the shared trail system,
 * and the protected one lets a subclass supply its own. Both constructors set the type tag, the
 * trail rate and the speed after the base constructor has run.
 */
using System;
using NortaZo.Graphics;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace TD {
	public class QuantumCreep : Creep, IQuantum {
		/// <summary>
		/// Each static stays null until its getter is first read; later reads return the same
		/// object.
		/// </summary>
		private static ParticleSettings _particleSettings;
		private static ParticleSettings _deathParticleSettings;
		private static ParticleSystem _particleSystem;
		private static ParticleSystem _deathParticleSystem;
		
		public static ParticleSettings ParticleSettings {
			get {
				if(_particleSettings == null) {
					_particleSettings = new ParticleSettings();
					_particleSettings.TextureName = "Textures/Particles/creep_particle_white";
					// Every quantum creep that uses this trail system shares this cap of 5000
					// particles, because there is only one system.
					_particleSettings.MaxParticles = 5000;
					_particleSettings.Duration = TimeSpan.FromSeconds(0.5);
					_particleSettings.DurationRandomness = 1.5f;
					_particleSettings.EmitterVelocitySensitivity = 0.1f;
					// Trail velocities are drawn from -3 to 3 on each axis, and particle colors
					// fall between yellow and purple.
					_particleSettings.MinHorizontalVelocity = -3f;
					_particleSettings.MaxHorizontalVelocity = 3f;
					_particleSettings.MinVerticalVelocity = -3f;
					_particleSettings.MaxVerticalVelocity = 3f;
					_particleSettings.MinColor = Color.Yellow;
					_particleSettings.MaxColor = Color.Purple;
					_particleSettings.MinRotateSpeed = 0.0f;
					_particleSettings.MaxRotateSpeed = 0.0f;
					_particleSettings.MinStartSize = 0.25f;
					_particleSettings.MaxStartSize = 0.75f;
					_particleSettings.MinEndSize = 0.25f;
					_particleSettings.MaxEndSize = 0.75f;
					_particleSettings.SourceBlend = Blend.SourceAlpha;
					_particleSettings.DestinationBlend = Blend.DestinationAlpha;
				}
				return _particleSettings;
			}
		}
		
		public static ParticleSettings DeathParticleSettings {
			get {
				if(_deathParticleSettings == null) {
					_deathParticleSettings = new ParticleSettings();
					_deathParticleSettings.TextureName = "Textures/Particles/creep_particle_white";
					_deathParticleSettings.MaxParticles = 10000;
					// Death particles live about 0.95 s with little randomness, feel no gravity
					// and shrink from a start size of 0.65–0.75 to an end size of 0.25–0.35.
					_deathParticleSettings.Duration = TimeSpan.FromSeconds(0.95);
					_deathParticleSettings.DurationRandomness = 0.25f;
					_deathParticleSettings.Gravity = new Microsoft.Xna.Framework.Vector3(0, 0, 0);
					_deathParticleSettings.EmitterVelocitySensitivity = 0.4f;
					_deathParticleSettings.MinHorizontalVelocity = -1.25f;
					_deathParticleSettings.MaxHorizontalVelocity = 1.55f;
					_deathParticleSettings.MinVerticalVelocity = -1.25f;
					_deathParticleSettings.MaxVerticalVelocity = 1.55f;
					_deathParticleSettings.MinColor = Color.Yellow;
					_deathParticleSettings.MaxColor = Color.Purple;
					_deathParticleSettings.MinRotateSpeed = 0.0f;
					_deathParticleSettings.MaxRotateSpeed = 0.0f;
					_deathParticleSettings.MinStartSize = 0.65f;
					_deathParticleSettings.MaxStartSize = 0.75f;
					_deathParticleSettings.MinEndSize = 0.25f;
					_deathParticleSettings.MaxEndSize = 0.35f;
					_deathParticleSettings.SourceBlend = Blend.SourceAlpha;
					_deathParticleSettings.DestinationBlend = Blend.DestinationAlpha;
				}
				return _deathParticleSettings;
			}
		}
		
		public static ParticleSystem ParticleSystem {
			get {
				if(_particleSystem == null) {
					// The settings are read through their getter, so they exist before the system
					// is built. TDGame.Instance, its Camera and its GraphicsManager must be ready
					// before the first quantum creep is created.
					_particleSystem = new ParticleSystem(TDGame.Instance, TDGame.Instance.Camera, TDGame.Instance.GraphicsManager.Content, ParticleSettings);
				}
				return _particleSystem;
			}
		}
		
		public static ParticleSystem DeathParticleSystem {
			get {
				if(_deathParticleSystem == null) {
					_deathParticleSystem = new ParticleSystem(TDGame.Instance, TDGame.Instance.Camera, TDGame.Instance.GraphicsManager.Content, DeathParticleSettings);
				}
				return _deathParticleSystem;
			}
		}
		
		/// <summary>
		/// The health is scaled in the argument itself, so a health of 50 reaches Creep as 60.
		/// </summary>
		public QuantumCreep (CreepSpawn spawn, GridTile spawnTile, GridTile exitTile, Grid grid, float health, int payout) 
			: base(spawn, spawnTile, exitTile, grid, health*1.2f, payout, 7, ParticleSystem, DeathParticleSystem) {
			CreepType = CreepType.Quantum;
			
			// These assignments come after the base constructor, so they overwrite the trail rate
			// it set and scale the speed it set.
			_trailParticlesPerSecond = 100;
			_speed *= 1.2F;
		}
		
		/// <summary>
		/// This applies the same scaling as the public constructor, but takes the trail and death
		/// systems from the caller; QuantumBossCreep uses it.
		/// </summary>
		protected QuantumCreep (CreepSpawn spawn, GridTile spawnTile, GridTile exitTile, Grid grid, float health, int payout, ParticleSystem particleSystem, ParticleSystem deathParticleSystem) 
			: base(spawn, spawnTile, exitTile, grid, health*1.2f, payout, 7, particleSystem, deathParticleSystem) {
			CreepType = CreepType.Quantum;
			
			_trailParticlesPerSecond = 100;
			_speed *= 1.2F;
		}
	}
}
