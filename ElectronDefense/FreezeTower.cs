/*
 * Defines a tower that slows creeps with a radial pulse instead of damaging them. All freeze
 * towers share one lazily built edge effect, one tower description and two particle systems, each
 * created on first use through TDGame.Instance. The constructor queues four pulse weapons as
 * upgrades, and Initialize and UpgradeMe install one through SetWeapon, which also sets the slow
 * factor and stun chance for that level. Each frame, HandleCollisions waits for the weapon's
 * JustPulsed flag, then slows or stuns each reachable creep in the spawn's collection and clears
 * the flag.
 */
using System;
using Microsoft.Xna.Framework.Graphics;
using NortaZo.Core;
using NortaZo.Graphics;

namespace TD
{
    public class FreezeTower : Tower
    {
        #region Fields

        /// <summary>
        /// Shared by every freeze tower and built once by the Effect property, so the edge color
        /// set there applies to all of them.
        /// </summary>
        private static IEffectWrapper _effect = null;

        /// <summary>
        /// Public and mutable, but read only when the shared effect is first created, so a later
        /// change does not reach the existing effect.
        /// </summary>
        public static Color DefaultColor = Color.Cyan;

        /// <summary>
        /// Template description built by the TowerInfo property; each new tower receives its own
        /// Clone of it.
        /// </summary>
        private static TowerInfo _towerInfo = null;

        /// <summary>
        /// Snowflake burst particles, passed to all four weapon levels of every freeze tower.
        /// </summary>
        private static ParticleSettings _freezeTowerL1ParticleSettings = null;
        private static ParticleSystem _freezeTowerL1ParticleSystem = null;

        /// <summary>
        /// Ring particles, likewise passed to every weapon level.
        /// </summary>
        private static ParticleSettings _freezeTowerL1RingParticleSettings = null;
        private static ParticleSystem _freezeTowerL1RingParticleSystem = null;

        /// <summary>
        /// One generator for all freeze towers, used for the stun roll in HandleCollisions; it is
        /// public, so other code may draw from it too.
        /// </summary>
        public static Random Random = new Random();

        // Tower weapon.
        private RadialPulseWeapon _weapon = null;
        /// <summary>
        /// Set in Initialize to the spawn's creep collection and walked on every pulse; cleared on
        /// dispose.
        /// </summary>
        private CreepCollection _creeps = null;

        /// <summary>
        /// Slow duration for an ordinary hit; SetWeapon does not change it.
        /// </summary>
        private TimeSpan _freezeTime = new TimeSpan(0, 0, 0, 0, 700);
        /// <summary>
        /// Value written to a hit creep's SpeedModifier. SetWeapon replaces it per level, from 0.8
        /// down to 0.5, which matches each weapon's label: 0.8 is the "20%" slow.
        /// </summary>
        private float _freezeSpeed = 0.8f;
        /// <summary>
        /// Freeze duration used instead of _freezeTime when the stun roll succeeds, with speed
        /// forced to 0.
        /// </summary>
        private TimeSpan _stunTime = new TimeSpan(0, 0, 1);
        /// <summary>
        /// Chance from 0 to 1, where zero skips the stun roll. Only the level-4 branch of SetWeapon
        /// sets it, to 0.04, a 4% chance per creep per pulse.
        /// </summary>
        private float _stunChance = 0;

        #endregion // Fields

        #region Properties

        /// <summary>
        /// Gets the effect for this object. Lazy creation.
        /// </summary>
        private static IEffectWrapper Effect
        {
            get
            {
                // The first access creates the effect, and later freeze towers reuse the same
                // instance.
                if ( _effect == null )
                {
                    _effect = EffectFactory.Create(EffectType.EdgeFuzz);
                    EdgeFuzzEffectWrapper effect = _effect as EdgeFuzzEffectWrapper;
                    effect.EdgeColor = FreezeTower.DefaultColor;
                }

                return _effect;
            }
        }

        /// <summary>
        /// Gets TowerInfo for this tower type. Lazy creation.
        /// </summary>
        internal static TowerInfo TowerInfo
        {
            get
            {
                if ( _towerInfo == null )
                {
                    // Created on first access and kept afterwards; the constructor hands each
                    // tower a Clone.
                    _towerInfo = new TowerInfo(TowerType.Freeze, 25, 0, 0.0f, "Freeze Tower", ModelType.Freeze, 6.5f, 1, 4,
                        "Slow:", "20%");
                }

                return _towerInfo;
            }
        }

        public static ParticleSettings FreezeTowerL1ParticleSettings
        {
            get
            {
                if ( _freezeTowerL1ParticleSettings == null )
                {
                    // Snowflake burst: lifetimes vary through DurationRandomness, sizes and spins
                    // are randomized within the ranges below, and a constant Gravity of 1.5 on Z
                    // accelerates the particles along that axis.
                    _freezeTowerL1ParticleSettings = new ParticleSettings();

                    _freezeTowerL1ParticleSettings.TextureName = "Textures/Particles/tower_particle_snowflake";
                    _freezeTowerL1ParticleSettings.MaxParticles = 2000;

                    _freezeTowerL1ParticleSettings.Duration = TimeSpan.FromSeconds(2);

                    _freezeTowerL1ParticleSettings.DurationRandomness = 1.1f;
                    _freezeTowerL1ParticleSettings.EmitterVelocitySensitivity = 0.2f;

                    _freezeTowerL1ParticleSettings.Gravity = new Microsoft.Xna.Framework.Vector3(0.0f, 0.0f, 1.5f);

                    _freezeTowerL1ParticleSettings.MinHorizontalVelocity = -1.2f;
                    _freezeTowerL1ParticleSettings.MaxHorizontalVelocity = 1.2f;
                    _freezeTowerL1ParticleSettings.MinVerticalVelocity = -0.5f;
                    _freezeTowerL1ParticleSettings.MaxVerticalVelocity = 1.5f;

                    _freezeTowerL1ParticleSettings.MinColor = Microsoft.Xna.Framework.Color.LightCyan;
                    _freezeTowerL1ParticleSettings.MaxColor = Microsoft.Xna.Framework.Color.DarkCyan;

                    _freezeTowerL1ParticleSettings.MinRotateSpeed = -3.0f;
                    _freezeTowerL1ParticleSettings.MaxRotateSpeed = 3.0f;

                    _freezeTowerL1ParticleSettings.MinStartSize = 1.0f;
                    _freezeTowerL1ParticleSettings.MaxStartSize = 1.5f;

                    _freezeTowerL1ParticleSettings.MinEndSize = 1.0f;
                    _freezeTowerL1ParticleSettings.MaxEndSize = 1.75f;

                    // Use particle blend.
                    _freezeTowerL1ParticleSettings.SourceBlend = Microsoft.Xna.Framework.Graphics.Blend.InverseSourceColor;
                    _freezeTowerL1ParticleSettings.DestinationBlend = Microsoft.Xna.Framework.Graphics.Blend.InverseSourceAlpha;
                }

                return _freezeTowerL1ParticleSettings;
            }
        }

        public static ParticleSystem FreezeTowerL1ParticleSystem
        {
            get
            {
                // Lazy creation dereferences TDGame.Instance, its Camera and its content manager,
                // so the first access must come after the game has set these up.
                if ( _freezeTowerL1ParticleSystem == null )
                {
                    _freezeTowerL1ParticleSystem = new ParticleSystem(TDGame.Instance, TDGame.Instance.Camera,
                        TDGame.Instance.GraphicsManager.Content, FreezeTowerL1ParticleSettings);
                }

                return _freezeTowerL1ParticleSystem;
            }
        }

        public static ParticleSettings FreezeTowerL1RingParticleSettings
        {
            get
            {
                if ( _freezeTowerL1RingParticleSettings == null )
                {
                    // Unlike the snowflake settings, these use no randomness, no gravity and no
                    // emitter velocity, with fixed sizes, so every ring particle grows the same
                    // way from 1.25 to 3.5 over its 2.75 second life while spreading at up to 2.5
                    // in each direction.
                    _freezeTowerL1RingParticleSettings = new ParticleSettings();

                    _freezeTowerL1RingParticleSettings.TextureName = "Textures/Particles/creep_particle_cloudy";
                    _freezeTowerL1RingParticleSettings.MaxParticles = 2000;

                    _freezeTowerL1RingParticleSettings.Duration = TimeSpan.FromSeconds(2.75);

                    _freezeTowerL1RingParticleSettings.DurationRandomness = 0.0f;
                    _freezeTowerL1RingParticleSettings.EmitterVelocitySensitivity = 0.0f;

                    _freezeTowerL1RingParticleSettings.Gravity = new Microsoft.Xna.Framework.Vector3(0.0f, 0.0f, 0.0f);

                    _freezeTowerL1RingParticleSettings.MinHorizontalVelocity = -2.5f;
                    _freezeTowerL1RingParticleSettings.MaxHorizontalVelocity = 2.5f;
                    _freezeTowerL1RingParticleSettings.MinVerticalVelocity = -2.5f;
                    _freezeTowerL1RingParticleSettings.MaxVerticalVelocity = 2.5f;

                    _freezeTowerL1RingParticleSettings.MinColor = Microsoft.Xna.Framework.Color.LightCyan;
                    _freezeTowerL1RingParticleSettings.MaxColor = Microsoft.Xna.Framework.Color.DarkCyan;

                    _freezeTowerL1RingParticleSettings.MinRotateSpeed = -5.25f;
                    _freezeTowerL1RingParticleSettings.MaxRotateSpeed = 5.25f;

                    _freezeTowerL1RingParticleSettings.MinStartSize = 1.25f;
                    _freezeTowerL1RingParticleSettings.MaxStartSize = 1.25f;

                    _freezeTowerL1RingParticleSettings.MinEndSize = 3.5f;
                    _freezeTowerL1RingParticleSettings.MaxEndSize = 3.5f;

                    // Use particle blend.
                    _freezeTowerL1RingParticleSettings.SourceBlend = Microsoft.Xna.Framework.Graphics.Blend.InverseSourceColor;
                    _freezeTowerL1RingParticleSettings.DestinationBlend = Microsoft.Xna.Framework.Graphics.Blend.InverseSourceAlpha;
                }

                return _freezeTowerL1RingParticleSettings;
            }
        }

        public static ParticleSystem FreezeTowerL1RingParticleSystem
        {
            get
            {
                if ( _freezeTowerL1RingParticleSystem == null )
                {
                    _freezeTowerL1RingParticleSystem = new ParticleSystem(TDGame.Instance, TDGame.Instance.Camera,
                        TDGame.Instance.GraphicsManager.Content, FreezeTowerL1RingParticleSettings);
                }

                return _freezeTowerL1RingParticleSystem;
            }
        }

        #endregion // Properties

        #region Weapons

        /// <summary>
        /// Each level builder gives its weapon both shared particle systems, a ZOffset of 7.0 and
        /// the "Ice Wave" sound. Levels differ in name, level number, some numeric arguments and
        /// the slow label, which tracks the speed SetWeapon assigns for that level.
        /// </summary>
        protected static RadialPulseWeapon WeaponLevel1(Tower tower)
        {
            RadialPulseWeapon weapon = new RadialPulseWeapon(tower, "Freeze Tower", 1, 25, 0, 0.5f, 6.5f,
                FreezeTowerL1ParticleSystem, FreezeTowerL1RingParticleSystem, "Slow:", "20%");
            weapon.ZOffset = 7.0f;
            weapon.PulseSoundName = "Ice Wave";

            return weapon;
        }

        protected static RadialPulseWeapon WeaponLevel2(Tower tower)
        {
            return new RadialPulseWeapon(tower, "Mr. Blizzard", 2, 25, 0, 0.4f, 6.5f,
                FreezeTowerL1ParticleSystem, FreezeTowerL1RingParticleSystem, "Slow:", "30%")
            {
                ZOffset = 7.0f,
                PulseSoundName = "Ice Wave",
            };
        }

        protected static RadialPulseWeapon WeaponLevel3(Tower tower)
        {
            return new RadialPulseWeapon(tower, "Slowmotional", 3, 50, 0, 0.3f, 6.5f,
                FreezeTowerL1ParticleSystem, FreezeTowerL1RingParticleSystem, "Slow:", "40%")
            {
                ZOffset = 7.0f,
                PulseSoundName = "Ice Wave",
            };
        }

        protected static RadialPulseWeapon WeaponLevel4(Tower tower)
        {
            // Only level 4 sets Power, matching the stun chance that SetWeapon turns on for this
            // level.
            return new RadialPulseWeapon(tower, "George Castunza", 4, 100, 0, 0.2f, 6.5f,
                FreezeTowerL1ParticleSystem, FreezeTowerL1RingParticleSystem, "Slow:", "50%")
            {
                Power = "Chance to Stun",
                ZOffset = 7.0f,
                PulseSoundName = "Ice Wave",
            };
        }

        /// <summary>
        /// Public tuning accessors. HandleCollisions reads the backing fields on the next pulse,
        /// but SetWeapon overwrites FreezeSpeed, and for level 4 StunChance, whenever a weapon is
        /// installed.
        /// </summary>
        public TimeSpan FreezeTime
        {
            get { return _freezeTime; }
            set { _freezeTime = value; }
        }

        public float FreezeSpeed
        {
            get { return _freezeSpeed; }
            set { _freezeSpeed = value; }
        }

        public TimeSpan StunTime
        {
            get { return _stunTime; }
            set { _stunTime = value; }
        }

        public float StunChance
        {
            get { return _stunChance; }
            set { _stunChance = value; }
        }

        #endregion // Weapons

        #region Initialization

        /// <summary>
        /// The base call runs before the body, so reading TowerInfo there has already created
        /// _towerInfo by the time its ModelType is used directly below.
        /// </summary>
        internal FreezeTower() : base(TowerInfo.Clone())
        {
            (_shape as TowerShape).Effect = Effect;
            (_shape as TowerShape).BaseModelType = ModelType.Base3Leg;
            (_shape as TowerShape).ModelType = _towerInfo.ModelType;

            _type = TowerType.Freeze;

            // Order matters: _upgrades[0] is level 1, which Initialize installs, and the later
            // entries are levels 2 to 4 in sequence.
            _upgrades.Add(WeaponLevel1(this));
            _upgrades.Add(WeaponLevel2(this));
            _upgrades.Add(WeaponLevel3(this));
            _upgrades.Add(WeaponLevel4(this));
        }

        public override void Initialize(GridTile tile, Grid grid, CreepSpawn creepSpawn, ref TimeSpan buildTimeReduction)
        {
            base.Initialize(tile, grid, creepSpawn, ref buildTimeReduction);

            // HandleCollisions iterates this collection, so it must be set before the weapon
            // starts firing just below.
            _creeps = creepSpawn.SpawnedCreeps;

            // Start first weapon upgrade
            SetWeapon(_upgrades[0]);
            // SetWeapon only swaps the weapon in, so firing is started separately here.
            _weapon.StartFiring();
        }

        #endregion // Initialization

        #region Methods
        
        protected override void SetWeapon(IUpgrade weapon)
        {
            // Detaches the previous weapon so that only the new one is a child. On the first call
            // _weapon is still null.
            if ( _children.Contains(_weapon) )
            {
                _children.Remove(_weapon);
            }

            // Upgrade weapon values.
            switch ( weapon.UpgradeLevel )
            {
                // Level to slow factor: 1 gives 0.8, 2 gives 0.7, 3 gives 0.6, and 4 gives 0.5
                // plus a 0.04 stun chance. Any other level leaves creeps at full speed, 1.0.
                case 1:
                    _freezeSpeed = 0.8f;
                    break;

                case 2:
                    _freezeSpeed = 0.7f;
                    break;

                case 3:
                    _freezeSpeed = 0.6f;
                    break;

                case 4:
                    _freezeSpeed = 0.5f;
                    _stunChance = 0.04f;
                    break;

                default:
                    _freezeSpeed = 1.0f;
                    break;
            }

            // The cast expects a RadialPulseWeapon, as all four upgrades built in the constructor
            // are.
            _weapon = weapon as RadialPulseWeapon;
            this.Add(_weapon);

            // The tower's radius follows the installed weapon's range.
            base.Radius = _weapon.Range;
        }
        
        protected override void HandleCollisions(ref TimeSpan time, ref TimeSpan elapsedTime)
        {
            // JustPulsed marks a pulse not yet applied. It is cleared at the end, so each pulse
            // acts on creeps once, and PulseState stays On only if at least one visible creep was
            // in reach.
            if ( _weapon.JustPulsed )
            {
                // Cease drawing.
                _weapon.PulseState = PulseState.Off;

                // Collide against creeps in the arrays.
                foreach ( Creep creep in _creeps )
                {
                    if ( _weapon.Collide(creep) )
                    {
                        // Stealth creeps count only when the tower has a detector. An undetected
                        // one is not slowed and does not turn the pulse drawing back on.
                        if ( !(creep is IStealth) || HasDetector )
                        {
                            // Hit, hurt creep.
                            if ( !creep.IsStunned && !creep.IsBurning )
                            {
                                // Creeps already stunned or burning are left unchanged but still
                                // turn the drawing on. Otherwise the roll runs only when a stun
                                // chance exists: at level 4, NextDouble at or below 0.04 stops the
                                // creep for _stunTime.
                                if ( _stunChance > 0 && (float)Random.NextDouble() <= _stunChance )
                                {
                                    creep.FrozenTime = _stunTime;
                                    creep.SpeedModifier = 0;
                                }
                                else
                                {
                                    // Math.Min keeps whichever slow is stronger, so a weaker pulse
                                    // never speeds up a creep that is already slowed.
                                    creep.FrozenTime = _freezeTime;
                                    // Speedy creeps lose an extra fifth of the factor: at 0.8 they
                                    // drop to 0.8 - 0.16 = 0.64, and at 0.5 they drop to 0.4.
                                    if ( creep is ISpeedy )
                                    {
                                        creep.SpeedModifier = Math.Min(_freezeSpeed - (_freezeSpeed / 5.0f), creep.SpeedModifier);
                                    }
                                    else
                                    {
                                        creep.SpeedModifier = Math.Min(_freezeSpeed, creep.SpeedModifier);
                                    }
                                }
                            }

                            // Set turn variables.
                            _weapon.PulseState = PulseState.On;
                        }
                    }
                }

                _weapon.JustPulsed = false;
            }
        }

        public override void Update(ref TimeSpan time, ref TimeSpan elapsedTime)
        {
            // While the tower is not Active its pulse is kept hidden; base.Update still runs.
            if ( _state != TowerState.Active )
            {
                _weapon.PulseState = PulseState.Off;
            }

            base.Update(ref time, ref elapsedTime);
        }

        protected override void UpgradeMe()
        {
            // Set Weapon to current upgrade in list
            SetWeapon(GetCurrentUpgrade());
            // The newly installed weapon has to be started again, because SetWeapon does not start
            // it.
            _weapon.StartFiring();
        }

        protected override void BuildMe()
        {
            // Empty.
        }

        protected override void SellMe()
        {
            // Empty.
        }

        #endregion // Methods

        #region IDisposable

        /// <summary>
        /// The weapon is released only on the first call, while base.Dispose runs on every call and
        /// _isDisposed is set after it.
        /// </summary>
        protected override void Dispose(bool all)
        {
            // Ensures this only disposes once.
            if ( !_isDisposed )
            {
                if ( _weapon != null )
                {
                    _weapon.Dispose();
                    _weapon = null;
                }

                if ( _creeps != null )
                {
                    _creeps = null;
                }
            }

            base.Dispose(all);
            _isDisposed = true;
        }

        #endregion // IDisposable
    }
}
