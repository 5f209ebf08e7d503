/*
 * Defines a boss version of the quantum creep. It lazily builds one shared trail particle system
 * from its own settings, which use bigger particles, a wider spread and a longer life than the
 * normal quantum trail. It then passes that system, together with the inherited death particle
 * system, up through QuantumCreep's protected constructor. Health and size are scaled for the boss
 * as the constructor chain runs.
 */
using System;
using NortaZo.Graphics;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace TD {
	public class QuantumBossCreep : QuantumCreep, IBoss {
		/// <summary>
		/// Both fields stay null until their getters are first read, and every boss instance then
		/// shares the same objects.
		/// </summary>
		private static ParticleSettings _bossParticleSettings;
		private static ParticleSystem _bossParticleSystem;
		
		public static ParticleSettings BossParticleSettings {
			get {
				if(_bossParticleSettings == null) {
					_bossParticleSettings = new ParticleSettings();
					_bossParticleSettings.TextureName = "Textures/Particles/creep_particle_white";
					_bossParticleSettings.MaxParticles = 2000;
					_bossParticleSettings.Duration = TimeSpan.FromSeconds(0.7);
					_bossParticleSettings.DurationRandomness = 1.5f;
					_bossParticleSettings.EmitterVelocitySensitivity = 0.1f;
					_bossParticleSettings.MinHorizontalVelocity = -3.5f;
					_bossParticleSettings.MaxHorizontalVelocity = 3.5f;
					_bossParticleSettings.MinVerticalVelocity = -3.5f;
					_bossParticleSettings.MaxVerticalVelocity = 3.5f;
					_bossParticleSettings.MinColor = Color.Yellow;
					_bossParticleSettings.MaxColor = Color.Purple;
					_bossParticleSettings.MinRotateSpeed = 0.0f;
					_bossParticleSettings.MaxRotateSpeed = 0.0f;
					_bossParticleSettings.MinStartSize = 0.5f;
					_bossParticleSettings.MaxStartSize = 1.25f;
					_bossParticleSettings.MinEndSize = 0.5f;
					_bossParticleSettings.MaxEndSize = 1.25f;
					_bossParticleSettings.SourceBlend = Blend.SourceAlpha;
					_bossParticleSettings.DestinationBlend = Blend.DestinationAlpha;
				}
				return _bossParticleSettings;
			}
		}
		
		public static ParticleSystem BossParticleSystem {
			get {
				if(_bossParticleSystem == null) {
					// Reading BossParticleSettings here builds the settings first if needed.
					// TDGame.Instance, with its Camera and GraphicsManager, must already exist
					// when the first boss is constructed.
					_bossParticleSystem = new ParticleSystem(TDGame.Instance, TDGame.Instance.Camera, TDGame.Instance.GraphicsManager.Content, BossParticleSettings);
				}
				return _bossParticleSystem;
			}
		}
		
		/// <summary>
		/// Health is scaled twice: by 1.1 and the boss multiplier here, then by 1.2 in
		/// QuantumCreep. A health of 100 therefore reaches Creep as 132 times the multiplier.
		/// </summary>
		public QuantumBossCreep (CreepSpawn spawn, GridTile spawnTile, GridTile exitTile, Grid grid, float health, int payout) 
			: base(spawn, spawnTile, exitTile, grid, health*1.1f*_bossHealthMultiplier, payout, BossParticleSystem, DeathParticleSystem) {
			CreepType = CreepType.BossQuantum;
			// This runs after the base constructors, so it triples, in place, whatever Scale they
			// left.
			Vector3.Multiply(ref Scale, 3f, out Scale);
		}
	}
}
