/*
 * Defines the boss version of the stealth creep. It builds its own shared trail system with
 * larger, faint lilac particles and passes it, together with the inherited stealth death system,
 * to StealthCreep's second constructor. The boss's health is scaled only by the boss multiplier,
 * because StealthCreep passes health on unchanged. Its scale is doubled once the base constructors
 * have run.
 */
using System;
using NortaZo.Graphics;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace TD {
	public class StealthBossCreep : StealthCreep, IBoss {
		/// <summary>
		/// Null until first read, then reused by every stealth boss.
		/// </summary>
		private static ParticleSettings _bossParticleSettings;
		private static ParticleSystem _bossParticleSystem;
		
		public static ParticleSettings BossParticleSettings {
			get {
				if(_bossParticleSettings == null) {
					_bossParticleSettings = new ParticleSettings();
					_bossParticleSettings.TextureName = "Textures/Particles/creep_particle_white";
					_bossParticleSettings.MaxParticles = 2000;
					_bossParticleSettings.Duration = TimeSpan.FromSeconds(0.5);
					_bossParticleSettings.DurationRandomness = 1.5f;
					_bossParticleSettings.EmitterVelocitySensitivity = 0.1f;
					_bossParticleSettings.MinHorizontalVelocity = -0.75f;
					_bossParticleSettings.MaxHorizontalVelocity = 0.75f;
					_bossParticleSettings.MinVerticalVelocity = -0.75f;
					_bossParticleSettings.MaxVerticalVelocity = 0.75f;
					_bossParticleSettings.MinColor = Color.Thistle;
					// MinColor is a Color struct field, so only the alpha of the copied Thistle
					// value changes. A minimum alpha of 64 and a maximum of 128 keep the trail
					// partly transparent.
					_bossParticleSettings.MinColor.A = 64;
					_bossParticleSettings.MaxColor = Color.DarkOrchid;
					_bossParticleSettings.MaxColor.A = 128;
					_bossParticleSettings.MinRotateSpeed = 0.0f;
					_bossParticleSettings.MaxRotateSpeed = 0.0f;
					// Start sizes of 3 to 6 and end sizes of 4 to 8 are roughly double the normal
					// stealth trail's sizes.
					_bossParticleSettings.MinStartSize = 3f;
					_bossParticleSettings.MaxStartSize = 6f;
					_bossParticleSettings.MinEndSize = 4f;
					_bossParticleSettings.MaxEndSize = 8f;
					_bossParticleSettings.SourceBlend = Blend.SourceAlphaSaturation;
					_bossParticleSettings.DestinationBlend = Blend.InverseSourceAlpha;
				}
				return _bossParticleSettings;
			}
		}
		
		public static ParticleSystem BossParticleSystem {
			get {
				if(_bossParticleSystem == null) {
					// Building the system reads BossParticleSettings first. TDGame.Instance must
					// be ready when the first stealth boss is created.
					_bossParticleSystem = new ParticleSystem(TDGame.Instance, TDGame.Instance.Camera, TDGame.Instance.GraphicsManager.Content, BossParticleSettings);
				}
				return _bossParticleSystem;
			}
		}
		
		/// <summary>
		/// A health of 100 reaches Creep as 100 times the boss multiplier.
		/// </summary>
		public StealthBossCreep (CreepSpawn spawn, GridTile spawnTile, GridTile exitTile, Grid grid, float health, int payout) 
			: base(spawn, spawnTile, exitTile, grid, health*_bossHealthMultiplier, payout, BossParticleSystem, DeathParticleSystem) {
			CreepType = CreepType.BossStealth;
			// Runs after the base chain and doubles Scale in place.
			Vector3.Multiply(ref Scale, 2f, out Scale);
		}
	}
}
