/*
 * Defines a gun tower whose four upgrade levels each fire a projectile with its own trail and
 * explosion particle effects, plus a bare projectile shape. Everything shared by every gun tower
 * sits in static fields that are filled on first read and then reused: the rendering effect, the
 * tower template, eight particle settings and eight particle systems. The constructor builds the
 * four weapons in level order and wires each one to the trail and explosion systems of its level,
 * so creating the first tower also creates all of those systems. Initialize then lowers every
 * weapon and its projectile on Z. HandleCollisions passes the current target to the active weapon.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using NortaZo.Core;
using NortaZo.Graphics;

namespace TD
{
    /// <summary>
    /// Single-target tower whose per-instance state is the upgrade list filled in the constructor.
    /// The effect, template, particle settings and particle systems are all static and shared, so
    /// changing any of them affects every gun tower at once.
    /// </summary>
    public class GunTower : SingleTargetTower
    {
        /// <summary>
        /// Shared effect for the shape of every gun tower; stays null until Effect is first read.
        /// </summary>
        private static IEffectWrapper _effect;

        /// <summary>
        /// Public and mutable, but read only when the shared effect is first created. Assigning a
        /// new colour after that does not reach the existing effect.
        /// </summary>
        public static Color DefaultColor = Color.Orange;
        /// <summary>
        /// Creates the Phong effect on first access and caches it. Every GunTower constructor
        /// assigns this same instance to its shape.
        /// </summary>
        private static IEffectWrapper Effect
        {
            get
            {
                if (_effect == null)
                {
					_effect = EffectFactory.Create(EffectType.Phong);
					var effectWrapper = _effect as EdgeFuzzEffectWrapper;
                    // The edge colour is set once, here. The cast result is dereferenced directly,
                    // so this line requires the Phong effect from the factory to be an
                    // EdgeFuzzEffectWrapper.
                    effectWrapper.EdgeColor = DefaultColor;
                }
                return _effect;
            }
        }

        /// <summary>
        /// Template shared by all gun towers. The constructor reads it once through the TowerInfo
        /// property and then directly through this field.
        /// </summary>
        private static TowerInfo _towerInfo;
        internal static TowerInfo TowerInfo
        {
            get
            {
                if (_towerInfo == null)
                {
                    // Built on first access only, and later reads return this same object. Towers
                    // receive the result of Clone, not this reference.
                    _towerInfo = new TowerInfo(TowerType.Gun, 25, 5, 5, "Gun Tower", ModelType.Gun, 8, 1, 4);
                }
                return _towerInfo;
            }
        }

        #region Particles

        /// <summary>
        /// Trail settings for level-one projectiles. All four trail settings share the texture, the
        /// 4000 particle cap, the 0.127 second duration with zero randomness and the 0.35 to 0.45
        /// velocity range. They differ in colour range and sizes.
        /// </summary>
        private static ParticleSettings _gunTowerL1ParticleSettings;
        public static ParticleSettings GunTowerL1ParticleSettings
        {
            get
            {
                if (_gunTowerL1ParticleSettings == null)
                {
                    _gunTowerL1ParticleSettings = new ParticleSettings();
                    _gunTowerL1ParticleSettings.TextureName = "Textures/Particles/creep_particle_white";
                    _gunTowerL1ParticleSettings.MaxParticles = 4000;
                    _gunTowerL1ParticleSettings.Duration = TimeSpan.FromSeconds(.127d);
                    _gunTowerL1ParticleSettings.DurationRandomness = 0f;
                    _gunTowerL1ParticleSettings.EmitterVelocitySensitivity = 0f;
                    _gunTowerL1ParticleSettings.MinHorizontalVelocity = .35f;
                    _gunTowerL1ParticleSettings.MaxHorizontalVelocity = .45f;
                    _gunTowerL1ParticleSettings.MinVerticalVelocity = .35f;
                    _gunTowerL1ParticleSettings.MaxVerticalVelocity = .45f;
                    _gunTowerL1ParticleSettings.MinColor = Color.Firebrick;
                    _gunTowerL1ParticleSettings.MaxColor = Color.DarkRed;
                    _gunTowerL1ParticleSettings.MinRotateSpeed = 0f;
                    _gunTowerL1ParticleSettings.MaxRotateSpeed = 0f;
                    // Min and max are equal for both sizes, so each level-one trail particle has a
                    // start size of 0.90 and an end size of 0.65. Levels two to four go the other
                    // way, from 0.75 to 0.90.
                    _gunTowerL1ParticleSettings.MinStartSize = .90f;
                    _gunTowerL1ParticleSettings.MaxStartSize = .90f;
                    _gunTowerL1ParticleSettings.MinEndSize = .65f;
                    _gunTowerL1ParticleSettings.MaxEndSize = .65f;
                    // SourceAlpha over One is additive blending, so overlapping particles add
                    // their brightness instead of covering each other. Every settings object in
                    // this file uses it.
                    _gunTowerL1ParticleSettings.SourceBlend = Blend.SourceAlpha;
                    _gunTowerL1ParticleSettings.DestinationBlend = Blend.One;
                }
                return _gunTowerL1ParticleSettings;
            }
        }

        /// <summary>
        /// Level-two trail settings. From this level on, the trail settings differ only in their
        /// MinColor and MaxColor.
        /// </summary>
        private static ParticleSettings _gunTowerL2ParticleSettings;
        public static ParticleSettings GunTowerL2ParticleSettings
        {
            get
            {
                if (_gunTowerL2ParticleSettings == null)
                {
                    _gunTowerL2ParticleSettings = new ParticleSettings();
                    _gunTowerL2ParticleSettings.TextureName = "Textures/Particles/creep_particle_white";
                    _gunTowerL2ParticleSettings.MaxParticles = 4000;
                    _gunTowerL2ParticleSettings.Duration = TimeSpan.FromSeconds(.127d);
                    _gunTowerL2ParticleSettings.DurationRandomness = 0f;
                    _gunTowerL2ParticleSettings.EmitterVelocitySensitivity = 0f;
                    _gunTowerL2ParticleSettings.MinHorizontalVelocity = .35f;
                    _gunTowerL2ParticleSettings.MaxHorizontalVelocity = .45f;
                    _gunTowerL2ParticleSettings.MinVerticalVelocity = .35f;
                    _gunTowerL2ParticleSettings.MaxVerticalVelocity = .45f;
                    _gunTowerL2ParticleSettings.MinColor = Color.DarkOrange;
                    _gunTowerL2ParticleSettings.MaxColor = Color.OrangeRed;
                    _gunTowerL2ParticleSettings.MinRotateSpeed = 0f;
                    _gunTowerL2ParticleSettings.MaxRotateSpeed = 0f;
                    _gunTowerL2ParticleSettings.MinStartSize = .75f;
                    _gunTowerL2ParticleSettings.MaxStartSize = .75f;
                    _gunTowerL2ParticleSettings.MinEndSize = .90f;
                    _gunTowerL2ParticleSettings.MaxEndSize = .90f;
                    _gunTowerL2ParticleSettings.SourceBlend = Blend.SourceAlpha;
                    _gunTowerL2ParticleSettings.DestinationBlend = Blend.One;
                }
                return _gunTowerL2ParticleSettings;
            }
        }

        /// <summary>
        /// Level-three trail settings; same values as level two apart from the green colour range.
        /// </summary>
        private static ParticleSettings _gunTowerL3ParticleSettings;
        public static ParticleSettings GunTowerL3ParticleSettings
        {
            get
            {
                if (_gunTowerL3ParticleSettings == null)
                {
                    _gunTowerL3ParticleSettings = new ParticleSettings();
                    _gunTowerL3ParticleSettings.TextureName = "Textures/Particles/creep_particle_white";
                    _gunTowerL3ParticleSettings.MaxParticles = 4000;
                    _gunTowerL3ParticleSettings.Duration = TimeSpan.FromSeconds(.127d);
                    _gunTowerL3ParticleSettings.DurationRandomness = 0f;
                    _gunTowerL3ParticleSettings.EmitterVelocitySensitivity = 0f;
                    _gunTowerL3ParticleSettings.MinHorizontalVelocity = .35f;
                    _gunTowerL3ParticleSettings.MaxHorizontalVelocity = .45f;
                    _gunTowerL3ParticleSettings.MinVerticalVelocity = .35f;
                    _gunTowerL3ParticleSettings.MaxVerticalVelocity = .45f;
                    _gunTowerL3ParticleSettings.MinColor = Color.DarkGreen;
                    _gunTowerL3ParticleSettings.MaxColor = Color.LimeGreen;
                    _gunTowerL3ParticleSettings.MinRotateSpeed = 0f;
                    _gunTowerL3ParticleSettings.MaxRotateSpeed = 0f;
                    _gunTowerL3ParticleSettings.MinStartSize = .75f;
                    _gunTowerL3ParticleSettings.MaxStartSize = .75f;
                    _gunTowerL3ParticleSettings.MinEndSize = .90f;
                    _gunTowerL3ParticleSettings.MaxEndSize = .90f;
                    _gunTowerL3ParticleSettings.SourceBlend = Blend.SourceAlpha;
                    _gunTowerL3ParticleSettings.DestinationBlend = Blend.One;
                }
                return _gunTowerL3ParticleSettings;
            }
        }

        /// <summary>
        /// Level-four trail settings; same values as levels two and three apart from the colour
        /// range.
        /// </summary>
        private static ParticleSettings _gunTowerL4ParticleSettings;
        public static ParticleSettings GunTowerL4ParticleSettings
        {
            get
            {
                if (_gunTowerL4ParticleSettings == null)
                {
                    _gunTowerL4ParticleSettings = new ParticleSettings();
                    _gunTowerL4ParticleSettings.TextureName = "Textures/Particles/creep_particle_white";
                    _gunTowerL4ParticleSettings.MaxParticles = 4000;
                    _gunTowerL4ParticleSettings.Duration = TimeSpan.FromSeconds(.127d);
                    _gunTowerL4ParticleSettings.DurationRandomness = 0f;
                    _gunTowerL4ParticleSettings.EmitterVelocitySensitivity = 0f;
                    _gunTowerL4ParticleSettings.MinHorizontalVelocity = .35f;
                    _gunTowerL4ParticleSettings.MaxHorizontalVelocity = .45f;
                    _gunTowerL4ParticleSettings.MinVerticalVelocity = .35f;
                    _gunTowerL4ParticleSettings.MaxVerticalVelocity = .45f;
                    _gunTowerL4ParticleSettings.MinColor = Color.DarkBlue;
                    _gunTowerL4ParticleSettings.MaxColor = Color.LightGoldenrodYellow;
                    _gunTowerL4ParticleSettings.MinRotateSpeed = 0f;
                    _gunTowerL4ParticleSettings.MaxRotateSpeed = 0f;
                    _gunTowerL4ParticleSettings.MinStartSize = .75f;
                    _gunTowerL4ParticleSettings.MaxStartSize = .75f;
                    _gunTowerL4ParticleSettings.MinEndSize = .90f;
                    _gunTowerL4ParticleSettings.MaxEndSize = .90f;
                    _gunTowerL4ParticleSettings.SourceBlend = Blend.SourceAlpha;
                    _gunTowerL4ParticleSettings.DestinationBlend = Blend.One;
                }
                return _gunTowerL4ParticleSettings;
            }
        }

        #region ExplodeParticles

        /// <summary>
        /// Explosion settings for level one. Compared with the trail they allow 2000 particles,
        /// last 0.75 seconds with a randomness of 1.5, and take velocities from -1.75 to 1.75 on
        /// both axes, so the spread includes negative directions.
        /// </summary>
        private static ParticleSettings _gunTowerL1ParticleExplodeSettings;
        public static ParticleSettings GunTowerL1ParticleExplodeSettings
        {
            get
            {
                if (_gunTowerL1ParticleExplodeSettings == null)
                {
                    _gunTowerL1ParticleExplodeSettings = new ParticleSettings();
                    _gunTowerL1ParticleExplodeSettings.TextureName = "Textures/Particles/creep_particle_white";
                    _gunTowerL1ParticleExplodeSettings.MaxParticles = 2000;
                    _gunTowerL1ParticleExplodeSettings.Duration = TimeSpan.FromSeconds(.75d);
                    _gunTowerL1ParticleExplodeSettings.DurationRandomness = 1.5f;
                    // An emitter velocity sensitivity of 0.1 here, while every trail setting uses
                    // 0.
                    _gunTowerL1ParticleExplodeSettings.EmitterVelocitySensitivity = .1f;
                    _gunTowerL1ParticleExplodeSettings.MinHorizontalVelocity = -1.75f;
                    _gunTowerL1ParticleExplodeSettings.MaxHorizontalVelocity = 1.75f;
                    _gunTowerL1ParticleExplodeSettings.MinVerticalVelocity = -1.75f;
                    _gunTowerL1ParticleExplodeSettings.MaxVerticalVelocity = 1.75f;
                    // Reading GunTowerL1ParticleSettings creates the trail settings first if they
                    // do not exist yet. The explosion therefore always starts with the trail's
                    // colours. Color is a struct, so later changes to the trail colours are not
                    // carried over.
                    _gunTowerL1ParticleExplodeSettings.MinColor = GunTowerL1ParticleSettings.MinColor;
                    _gunTowerL1ParticleExplodeSettings.MaxColor = GunTowerL1ParticleSettings.MaxColor;
                    _gunTowerL1ParticleExplodeSettings.MinRotateSpeed = 0f;
                    _gunTowerL1ParticleExplodeSettings.MaxRotateSpeed = 0f;
                    _gunTowerL1ParticleExplodeSettings.MinStartSize = .35f;
                    _gunTowerL1ParticleExplodeSettings.MaxStartSize = .35f;
                    // End size varies between 0.375 and 0.395, while the start size is fixed at
                    // 0.35.
                    _gunTowerL1ParticleExplodeSettings.MinEndSize = .375f;
                    _gunTowerL1ParticleExplodeSettings.MaxEndSize = .395f;
                    _gunTowerL1ParticleExplodeSettings.SourceBlend = Blend.SourceAlpha;
                    _gunTowerL1ParticleExplodeSettings.DestinationBlend = Blend.One;
                }
                return _gunTowerL1ParticleExplodeSettings;
            }
        }

        /// <summary>
        /// Level-two explosion settings; identical to level one apart from the colours.
        /// </summary>
        private static ParticleSettings _gunTowerL2ParticleExplodeSettings;
        public static ParticleSettings GunTowerL2ParticleExplodeSettings
        {
            get
            {
                if (_gunTowerL2ParticleExplodeSettings == null)
                {
                    _gunTowerL2ParticleExplodeSettings = new ParticleSettings();
                    _gunTowerL2ParticleExplodeSettings.TextureName = "Textures/Particles/creep_particle_white";
                    _gunTowerL2ParticleExplodeSettings.MaxParticles = 2000;
                    _gunTowerL2ParticleExplodeSettings.Duration = TimeSpan.FromSeconds(.75d);
                    _gunTowerL2ParticleExplodeSettings.DurationRandomness = 1.5f;
                    _gunTowerL2ParticleExplodeSettings.EmitterVelocitySensitivity = .1f;
                    _gunTowerL2ParticleExplodeSettings.MinHorizontalVelocity = -1.75f;
                    _gunTowerL2ParticleExplodeSettings.MaxHorizontalVelocity = 1.75f;
                    _gunTowerL2ParticleExplodeSettings.MinVerticalVelocity = -1.75f;
                    _gunTowerL2ParticleExplodeSettings.MaxVerticalVelocity = 1.75f;
                    // Same pattern as level one: the colours come from the level-two trail
                    // settings, which are created here if needed.
                    _gunTowerL2ParticleExplodeSettings.MinColor = GunTowerL2ParticleSettings.MinColor;
                    _gunTowerL2ParticleExplodeSettings.MaxColor = GunTowerL2ParticleSettings.MaxColor;
                    _gunTowerL2ParticleExplodeSettings.MinRotateSpeed = 0f;
                    _gunTowerL2ParticleExplodeSettings.MaxRotateSpeed = 0f;
                    _gunTowerL2ParticleExplodeSettings.MinStartSize = .35f;
                    _gunTowerL2ParticleExplodeSettings.MaxStartSize = .35f;
                    _gunTowerL2ParticleExplodeSettings.MinEndSize = .375f;
                    _gunTowerL2ParticleExplodeSettings.MaxEndSize = .395f;
                    _gunTowerL2ParticleExplodeSettings.SourceBlend = Blend.SourceAlpha;
                    _gunTowerL2ParticleExplodeSettings.DestinationBlend = Blend.One;
                }
                return _gunTowerL2ParticleExplodeSettings;
            }
        }

        private static ParticleSettings _gunTowerL3ParticleExplodeSettings;
        public static ParticleSettings GunTowerL3ParticleExplodeSettings
        {
            get
            {
                if (_gunTowerL3ParticleExplodeSettings == null)
                {
                    _gunTowerL3ParticleExplodeSettings = new ParticleSettings();
                    _gunTowerL3ParticleExplodeSettings.TextureName = "Textures/Particles/creep_particle_white";
                    _gunTowerL3ParticleExplodeSettings.MaxParticles = 2000;
                    _gunTowerL3ParticleExplodeSettings.Duration = TimeSpan.FromSeconds(.75d);
                    _gunTowerL3ParticleExplodeSettings.DurationRandomness = 1.5f;
                    _gunTowerL3ParticleExplodeSettings.EmitterVelocitySensitivity = .1f;
                    _gunTowerL3ParticleExplodeSettings.MinHorizontalVelocity = -1.75f;
                    _gunTowerL3ParticleExplodeSettings.MaxHorizontalVelocity = 1.75f;
                    _gunTowerL3ParticleExplodeSettings.MinVerticalVelocity = -1.75f;
                    _gunTowerL3ParticleExplodeSettings.MaxVerticalVelocity = 1.75f;
                    // The level-three colours come from the matching trail settings, which are
                    // created first if needed.
                    _gunTowerL3ParticleExplodeSettings.MinColor = GunTowerL3ParticleSettings.MinColor;
                    _gunTowerL3ParticleExplodeSettings.MaxColor = GunTowerL3ParticleSettings.MaxColor;
                    _gunTowerL3ParticleExplodeSettings.MinRotateSpeed = 0f;
                    _gunTowerL3ParticleExplodeSettings.MaxRotateSpeed = 0f;
                    _gunTowerL3ParticleExplodeSettings.MinStartSize = .35f;
                    _gunTowerL3ParticleExplodeSettings.MaxStartSize = .35f;
                    _gunTowerL3ParticleExplodeSettings.MinEndSize = .375f;
                    _gunTowerL3ParticleExplodeSettings.MaxEndSize = .395f;
                    _gunTowerL3ParticleExplodeSettings.SourceBlend = Blend.SourceAlpha;
                    _gunTowerL3ParticleExplodeSettings.DestinationBlend = Blend.One;
                }
                return _gunTowerL3ParticleExplodeSettings;
            }
        }

        private static ParticleSettings _gunTowerL4ParticleExplodeSettings;
        public static ParticleSettings GunTowerL4ParticleExplodeSettings
        {
            get
            {
                if (_gunTowerL4ParticleExplodeSettings == null)
                {
                    _gunTowerL4ParticleExplodeSettings = new ParticleSettings();
                    _gunTowerL4ParticleExplodeSettings.TextureName = "Textures/Particles/creep_particle_white";
                    _gunTowerL4ParticleExplodeSettings.MaxParticles = 2000;
                    _gunTowerL4ParticleExplodeSettings.Duration = TimeSpan.FromSeconds(.75d);
                    _gunTowerL4ParticleExplodeSettings.DurationRandomness = 1.5f;
                    _gunTowerL4ParticleExplodeSettings.EmitterVelocitySensitivity = .1f;
                    _gunTowerL4ParticleExplodeSettings.MinHorizontalVelocity = -1.75f;
                    _gunTowerL4ParticleExplodeSettings.MaxHorizontalVelocity = 1.75f;
                    _gunTowerL4ParticleExplodeSettings.MinVerticalVelocity = -1.75f;
                    _gunTowerL4ParticleExplodeSettings.MaxVerticalVelocity = 1.75f;
                    // The level-four colours come from the level-four trail settings, so the
                    // explosion shares the trail's range from dark blue to light goldenrod yellow.
                    _gunTowerL4ParticleExplodeSettings.MinColor = GunTowerL4ParticleSettings.MinColor;
                    _gunTowerL4ParticleExplodeSettings.MaxColor = GunTowerL4ParticleSettings.MaxColor;
                    _gunTowerL4ParticleExplodeSettings.MinRotateSpeed = 0f;
                    _gunTowerL4ParticleExplodeSettings.MaxRotateSpeed = 0f;
                    _gunTowerL4ParticleExplodeSettings.MinStartSize = .35f;
                    _gunTowerL4ParticleExplodeSettings.MaxStartSize = .35f;
                    _gunTowerL4ParticleExplodeSettings.MinEndSize = .375f;
                    _gunTowerL4ParticleExplodeSettings.MaxEndSize = .395f;
                    _gunTowerL4ParticleExplodeSettings.SourceBlend = Blend.SourceAlpha;
                    _gunTowerL4ParticleExplodeSettings.DestinationBlend = Blend.One;
                }
                return _gunTowerL4ParticleExplodeSettings;
            }
        }

        #endregion

        /// <summary>
        /// Trail system for level one, created on first read and shared by every level-one
        /// projectile of every gun tower.
        /// </summary>
        private static ParticleSystem _gunTowerL1ParticleSystem;
        public static ParticleSystem GunTowerL1ParticleSystem
        {
            get
            {
                if (_gunTowerL1ParticleSystem == null)
                {
                    // Construction dereferences TDGame.Instance, its Camera and its
                    // GraphicsManager, so the first read must come after those are set up. In this
                    // file that first read happens inside the GunTower constructor, through
                    // WeaponLevel1. Passing the settings property also creates those settings on
                    // demand.
                    _gunTowerL1ParticleSystem = new ParticleSystem(TDGame.Instance, TDGame.Instance.Camera, TDGame.Instance.GraphicsManager.Content, GunTowerL1ParticleSettings);
                }
                return _gunTowerL1ParticleSystem;
            }
        }

        /// <summary>
        /// Level-two trail system; it is built from GunTowerL2ParticleSettings with the same game,
        /// camera and content arguments.
        /// </summary>
        private static ParticleSystem _gunTowerL2ParticleSystem;
        public static ParticleSystem GunTowerL2ParticleSystem
        {
            get
            {
                if (_gunTowerL2ParticleSystem == null)
                {
                    _gunTowerL2ParticleSystem = new ParticleSystem(TDGame.Instance, TDGame.Instance.Camera, TDGame.Instance.GraphicsManager.Content, GunTowerL2ParticleSettings);
                }
                return _gunTowerL2ParticleSystem;
            }
        }

        /// <summary>
        /// Level-three trail system; same construction and the same precondition on
        /// TDGame.Instance.
        /// </summary>
        private static ParticleSystem _gunTowerL3ParticleSystem;
        public static ParticleSystem GunTowerL3ParticleSystem
        {
            get
            {
                if (_gunTowerL3ParticleSystem == null)
                {
                    _gunTowerL3ParticleSystem = new ParticleSystem(TDGame.Instance, TDGame.Instance.Camera, TDGame.Instance.GraphicsManager.Content, GunTowerL3ParticleSettings);
                }
                return _gunTowerL3ParticleSystem;
            }
        }

        /// <summary>
        /// Level-four trail system; same construction and the same precondition on TDGame.Instance.
        /// </summary>
        private static ParticleSystem _gunTowerL4ParticleSystem;
        public static ParticleSystem GunTowerL4ParticleSystem
        {
            get
            {
                if (_gunTowerL4ParticleSystem == null)
                {
                    _gunTowerL4ParticleSystem = new ParticleSystem(TDGame.Instance, TDGame.Instance.Camera, TDGame.Instance.GraphicsManager.Content, GunTowerL4ParticleSettings);
                }
                return _gunTowerL4ParticleSystem;
            }
        }

        /// <summary>
        /// Explosion counterpart for level one. Its first read can create the level-one explosion
        /// settings and, through their colours, the level-one trail settings.
        /// </summary>
        private static ParticleSystem _gunTowerL1ExplosionParticleSystem;
        public static ParticleSystem GunTowerL1ExplosionParticleSystem
        {
            get
            {
                if (_gunTowerL1ExplosionParticleSystem == null)
                {
                    // Uses the same game, camera and content as the trail systems. Only the
                    // settings object differs.
                    _gunTowerL1ExplosionParticleSystem = new ParticleSystem(TDGame.Instance, TDGame.Instance.Camera, TDGame.Instance.GraphicsManager.Content, GunTowerL1ParticleExplodeSettings);
                }
                return _gunTowerL1ExplosionParticleSystem;
            }
        }

        /// <summary>
        /// Level-two explosion system, built from GunTowerL2ParticleExplodeSettings.
        /// </summary>
        private static ParticleSystem _gunTowerL2ExplosionParticleSystem;
        public static ParticleSystem GunTowerL2ExplosionParticleSystem
        {
            get
            {
                if (_gunTowerL2ExplosionParticleSystem == null)
                {
                    _gunTowerL2ExplosionParticleSystem = new ParticleSystem(TDGame.Instance, TDGame.Instance.Camera, TDGame.Instance.GraphicsManager.Content, GunTowerL2ParticleExplodeSettings);
                }
                return _gunTowerL2ExplosionParticleSystem;
            }
        }

        /// <summary>
        /// Level-three explosion system, built from GunTowerL3ParticleExplodeSettings.
        /// </summary>
        private static ParticleSystem _gunTowerL3ExplosionParticleSystem;
        public static ParticleSystem GunTowerL3ExplosionParticleSystem
        {
            get
            {
                if (_gunTowerL3ExplosionParticleSystem == null)
                {
                    _gunTowerL3ExplosionParticleSystem = new ParticleSystem(TDGame.Instance, TDGame.Instance.Camera, TDGame.Instance.GraphicsManager.Content, GunTowerL3ParticleExplodeSettings);
                }
                return _gunTowerL3ExplosionParticleSystem;
            }
        }

        /// <summary>
        /// Level-four explosion system, built from GunTowerL4ParticleExplodeSettings.
        /// </summary>
        private static ParticleSystem _gunTowerL4ExplosionParticleSystem;
        public static ParticleSystem GunTowerL4ExplosionParticleSystem
        {
            get
            {
                if (_gunTowerL4ExplosionParticleSystem == null)
                {
                    _gunTowerL4ExplosionParticleSystem = new ParticleSystem(TDGame.Instance, TDGame.Instance.Camera, TDGame.Instance.GraphicsManager.Content, GunTowerL4ParticleExplodeSettings);
                }
                return _gunTowerL4ExplosionParticleSystem;
            }
        }


        #endregion

        /// <summary>
        /// Builds the level-one weapon and its projectile. The weapon is constructed first because
        /// the projectile takes its start position, acceleration and damage from it. Assigning
        /// Projectile at the end links the two. The tower is passed in so the weapon belongs to the
        /// calling instance.
        /// </summary>
        protected static ProjectileWeapon WeaponLevel1(Tower tower)
        {
            var projectileWeapon = new ProjectileWeapon(tower, "Gun Tower", 1, 25, 5, 1, 8, 50, 0);
            Vector3 position;
            // The position read here is replaced later, because Initialize lowers the weapon on Z
            // and copies that position onto the projectile.
            projectileWeapon.GetPosition(out position);

            // Velocity starts at zero. Every acceleration component is set to the weapon's
            // ProjectileAccelleration, so a value of 3 would give (3, 3, 3).
            Vector3 velocity = Vector3.Zero;
            Vector3 accelleration = Vector3.Zero;
            accelleration.X = projectileWeapon.ProjectileAccelleration;
            accelleration.Y = projectileWeapon.ProjectileAccelleration;
            accelleration.Z = projectileWeapon.ProjectileAccelleration;
            // The damage comes from the weapon, so the projectile matches whatever the weapon
            // constructor set. Every level emits 400 trail particles per second.
            var projectile = new Projectile(ref position, ref velocity, ref accelleration, projectileWeapon.Damage, projectileWeapon)
            {
                ProjectileTrailParticles = GunTowerL1ParticleSystem,
                ExplosionParticles = GunTowerL1ExplosionParticleSystem,
                TrailParticlesPerSecond = 400f,
            };

            // Initialize reaches the projectile through the weapon's _projectile, so this link
            // must exist before Initialize runs.
            projectileWeapon.Projectile = projectile;

            return projectileWeapon;
        }

        /// <summary>
        /// Level two repeats the level-one steps. Only the constructor arguments and the two
        /// level-two particle systems change.
        /// </summary>
        protected static ProjectileWeapon WeaponLevel2(Tower tower)
        {
            var projectileWeapon = new ProjectileWeapon(tower, "Gundhi", 2, 45, 5, .5f, 9, 60, 0);
            Vector3 position;
            projectileWeapon.GetPosition(out position);

            Vector3 velocity = Vector3.Zero;
            Vector3 accelleration = Vector3.Zero;
            accelleration.X = projectileWeapon.ProjectileAccelleration;
            accelleration.Y = projectileWeapon.ProjectileAccelleration;
            accelleration.Z = projectileWeapon.ProjectileAccelleration;
            var projectile = new Projectile(ref position, ref velocity, ref accelleration, projectileWeapon.Damage, projectileWeapon)
            {
                ProjectileTrailParticles = GunTowerL2ParticleSystem,
                ExplosionParticles = GunTowerL2ExplosionParticleSystem,
                TrailParticlesPerSecond = 400f,
                
            }; 
            projectileWeapon.Projectile = projectile;

            return projectileWeapon;
        }

        /// <summary>
        /// Level three follows the same steps, using the level-three particle systems.
        /// </summary>
        protected static ProjectileWeapon WeaponLevel3(Tower tower)
        {
            var projectileWeapon = new ProjectileWeapon(tower, "Princess", 3, 80, 8, .4f, 10, 65, 0);
            Vector3 position;
            projectileWeapon.GetPosition(out position);

            Vector3 velocity = Vector3.Zero;
            Vector3 accelleration = Vector3.Zero;
            accelleration.X = projectileWeapon.ProjectileAccelleration;
            accelleration.Y = projectileWeapon.ProjectileAccelleration;
            accelleration.Z = projectileWeapon.ProjectileAccelleration;
            var projectile = new Projectile(ref position, ref velocity, ref accelleration, projectileWeapon.Damage, projectileWeapon)
            {
                ProjectileTrailParticles = GunTowerL3ParticleSystem,
                ExplosionParticles = GunTowerL3ExplosionParticleSystem,
                TrailParticlesPerSecond = 400f,

            };
            // This link must be in place before Initialize runs, as with the other levels.
            projectileWeapon.Projectile = projectile;

            return projectileWeapon;
        }


		/// <summary>
		/// Level four follows the same steps, using the level-four particle systems.
		/// </summary>
		protected static ProjectileWeapon WeaponLevel4(Tower tower)
		{
            var projectileWeapon = new ProjectileWeapon(tower, "Shooter McGavin", 4, 150, 15, .3f, 12, 70, 0);
            Vector3 position;
            projectileWeapon.GetPosition(out position);

            Vector3 velocity = Vector3.Zero;
            Vector3 accelleration = Vector3.Zero;
            accelleration.X = projectileWeapon.ProjectileAccelleration;
            accelleration.Y = projectileWeapon.ProjectileAccelleration;
            accelleration.Z = projectileWeapon.ProjectileAccelleration;
            var projectile = new Projectile(ref position, ref velocity, ref accelleration, projectileWeapon.Damage, projectileWeapon)
            {
                ProjectileTrailParticles = GunTowerL4ParticleSystem,
                ExplosionParticles = GunTowerL4ExplosionParticleSystem,
                TrailParticlesPerSecond = 400f,

            }; projectileWeapon.Projectile = projectile;

            return projectileWeapon;
		}

        /// <summary>
        /// Reading TowerInfo in the base call fills _towerInfo, and that is why the body can read
        /// the field directly afterwards. The body casts _shape to TowerShape for each assignment:
        /// the shared effect, a three-leg base model and the template's model type.
        /// </summary>
        internal GunTower()
            : base(TowerInfo.Clone())
        {
            (_shape as TowerShape).Effect = Effect;
            (_shape as TowerShape).BaseModelType = ModelType.Base3Leg;
            (_shape as TowerShape).ModelType = _towerInfo.ModelType;

            _type = TowerType.Gun;

            // Upgrades are added in level order, so index 0 is level one and index 3 is level
            // four. Each call also creates that level's particle systems on first use.
            _upgrades.Add(WeaponLevel1(this));
            _upgrades.Add(WeaponLevel2(this));
            _upgrades.Add(WeaponLevel3(this));
            _upgrades.Add(WeaponLevel4(this));
        }

        /// <summary>
        /// base.Initialize runs first, then every upgrade is adjusted. The cast to ProjectileWeapon
        /// works because the constructor adds nothing else to _upgrades.
        /// </summary>
        public override void Initialize(GridTile tile, Grid grid, CreepSpawn creepSpawn, ref TimeSpan buildTimeReduction)
        {
            base.Initialize(tile, grid, creepSpawn, ref buildTimeReduction);

            foreach (IUpgrade upgrade in _upgrades)
            {
                var projectileWeapon = upgrade as ProjectileWeapon;

                // Position is changed in place, so a weapon at Z 6.0 ends at Z 1.32. Each further
                // call to Initialize would lower it another 4.68.
                projectileWeapon.Position.Z -= 4.68f;

                // Vector3 is a struct, so the projectile gets a copy of the lowered position.
                // Later changes to the weapon's Position do not reach it.
                projectileWeapon._projectile.Position = projectileWeapon.Position;
            }
        }

        /// <summary>
        /// Does nothing while there is no target. Otherwise it casts the current weapon to
        /// ProjectileWeapon and passes the target to HandleProjectileCollisions.
        /// </summary>
        protected override void HandleCollisions(ref TimeSpan time, ref TimeSpan elapsedTime)
        {
            if (CurrentTarget == null)
            {
                return;
            }
            (_weapon as ProjectileWeapon).HandleProjectileCollisions(CurrentTarget);
        }

        /// <summary>
        /// Plays the named sound; no tower state is read.
        /// </summary>
        public override void PlaySound()
        {
			Sound.Play("Gun Tower Fire");
        }
    }

    /// <summary>
    /// Shape whose Create does nothing, so it builds no geometry of its own. The constructor only
    /// passes the game instance and its camera to the base class.
    /// </summary>
    internal class ProjectileShape : Shape
    {
        public ProjectileShape()
            : base(TDGame.Instance, TDGame.Instance.Camera)
        {
        }

        public override void Create()
        {
        }

        /// <summary>
        /// Static field initializers run in textual order, so white is set before color reads it,
        /// and color starts as White.
        /// </summary>
        private static Color white = Color.White;
        private static Color color = white;
    }
}
