/*
 * Defines the burn tower, whose four upgrade levels are radial pulse weapons that share one static
 * edge-fuzz effect and two static particle systems, each built on first access. The constructor
 * sets up the shape and queues the four levels in _upgrades. Initialize attaches level one and
 * starts it firing, and UpgradeMe swaps in the current upgrade and restarts it. HandleCollisions
 * acts only after the weapon reports a pulse, damaging and igniting reachable creeps from the
 * spawn's collection, while Update forces the pulse off whenever the tower is not active.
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
    public class BurnTower : Tower
    {
        static private IEffectWrapper _effect;
        static private TowerInfo _towerInfo;

        static public Color DefaultColor = Color.Red;

        /// <summary>
        /// Builds the edge-fuzz effect on first use and sets its edge to DefaultColor. The colour
        /// is copied only then, so later changes to DefaultColor do not reach this effect, which
        /// every burn tower shares.
        /// </summary>
        private static IEffectWrapper Effect
        {
            get
            {
                if (_effect == null)
                {
                    _effect = EffectFactory.Create(EffectType.EdgeFuzz);
                    EdgeFuzzEffectWrapper wrapper = _effect as EdgeFuzzEffectWrapper;
                    wrapper.EdgeColor = DefaultColor;
                }
                return _effect;
            }
        }

        /// <summary>
        /// Builds the template info on first use. The constructor hands the base class a Clone of
        /// it, so each tower receives a clone rather than this shared template.
        /// </summary>
        internal static TowerInfo TowerInfo
        {
            get
            {
                if (_towerInfo == null)
                {
                    _towerInfo = new TowerInfo(TowerType.Burn, 100, 5, 10.0f, "Burn Tower", ModelType.Burn, 6.5f, 1, 4);
                }
                return _towerInfo;
            }
        }

        static private ParticleSettings _burnTowerL1ParticleSettings;
        /// <summary>
        /// Settings for the main burn particles: a 3 second life with random variation, a pull of
        /// -2 along Z, and velocities within ±0.5. Source-alpha onto One blending is additive, so
        /// overlapping particles brighten.
        /// </summary>
        static public ParticleSettings BurnTowerL1ParticleSettings
        {
            get
            {
                if (_burnTowerL1ParticleSettings == null)
                {
                    _burnTowerL1ParticleSettings = new ParticleSettings();
                    _burnTowerL1ParticleSettings.TextureName = @"Textures/Particles/creep_particle_white";
                    _burnTowerL1ParticleSettings.MaxParticles = 2000;
                    _burnTowerL1ParticleSettings.Duration = TimeSpan.FromSeconds(3);
                    _burnTowerL1ParticleSettings.DurationRandomness = 1.5f;
                    _burnTowerL1ParticleSettings.EmitterVelocitySensitivity = 0.1f;
                    _burnTowerL1ParticleSettings.Gravity = new Vector3(0, 0, -2);
                    _burnTowerL1ParticleSettings.MinHorizontalVelocity = -0.5f;
                    _burnTowerL1ParticleSettings.MaxHorizontalVelocity = 0.5f;
                    _burnTowerL1ParticleSettings.MinVerticalVelocity = -0.5f;
                    _burnTowerL1ParticleSettings.MaxVerticalVelocity = 0.5f;
                    _burnTowerL1ParticleSettings.MinColor = Color.DarkOrange;
                    _burnTowerL1ParticleSettings.MaxColor = Color.DarkRed;
                    _burnTowerL1ParticleSettings.MinRotateSpeed = -3.0f;
                    _burnTowerL1ParticleSettings.MaxRotateSpeed = 3.0f;
                    _burnTowerL1ParticleSettings.MinStartSize = 2f;
                    _burnTowerL1ParticleSettings.MaxStartSize = 2.5f;
                    _burnTowerL1ParticleSettings.MinEndSize = 3f;
                    _burnTowerL1ParticleSettings.MaxEndSize = 3.5f;
                    _burnTowerL1ParticleSettings.SourceBlend = Blend.SourceAlpha;
                    _burnTowerL1ParticleSettings.DestinationBlend = Blend.One;
                }

                return _burnTowerL1ParticleSettings;
            }
        }

        static private ParticleSystem _burnTowerL1ParticleSystem;
        /// <summary>
        /// Created on first access from TDGame.Instance, its camera and its content manager, so the
        /// game instance must exist before any burn weapon is built. All four weapon levels share
        /// this system.
        /// </summary>
        static public ParticleSystem BurnTowerL1ParticleSystem
        {
            get
            {
                if (_burnTowerL1ParticleSystem == null)
                {
                    _burnTowerL1ParticleSystem = new ParticleSystem(TDGame.Instance,
                                                                    TDGame.Instance.Camera,
                                                                    TDGame.Instance.GraphicsManager.Content,
                                                                    BurnTowerL1ParticleSettings);
                }

                return _burnTowerL1ParticleSystem;
            }
        }

        static private ParticleSettings _burnTowerL1RingParticleSettings;
        /// <summary>
        /// Ring particles have no duration randomness, no gravity and no pickup of emitter
        /// velocity, so every particle gets the same 2.75 second life and moves only by its own
        /// velocity within ±2.5.
        /// </summary>
        static public ParticleSettings BurnTowerL1RingParticleSettings
        {
            get
            {
                if (_burnTowerL1RingParticleSettings == null)
                {
                    _burnTowerL1RingParticleSettings = new ParticleSettings();
                    _burnTowerL1RingParticleSettings.TextureName = @"Textures/Particles/fire";
                    _burnTowerL1RingParticleSettings.MaxParticles = 2000;
                    _burnTowerL1RingParticleSettings.Duration = TimeSpan.FromSeconds(2.75);
                    _burnTowerL1RingParticleSettings.DurationRandomness = 0.0f;
                    _burnTowerL1RingParticleSettings.EmitterVelocitySensitivity = 0.0f;
                    _burnTowerL1RingParticleSettings.Gravity = new Vector3(0, 0, 0.0f);
                    _burnTowerL1RingParticleSettings.MinHorizontalVelocity = -2.5f;
                    _burnTowerL1RingParticleSettings.MaxHorizontalVelocity = 2.5f;
                    _burnTowerL1RingParticleSettings.MinVerticalVelocity = -2.5f;
                    _burnTowerL1RingParticleSettings.MaxVerticalVelocity = 2.5f;
                    _burnTowerL1RingParticleSettings.MinColor = Color.DarkOrange;
                    _burnTowerL1RingParticleSettings.MaxColor = Color.DarkRed;
                    _burnTowerL1RingParticleSettings.MinRotateSpeed = -5.25f;
                    _burnTowerL1RingParticleSettings.MaxRotateSpeed = 5.25f;
                    _burnTowerL1RingParticleSettings.MinStartSize = 1.25f;
                    _burnTowerL1RingParticleSettings.MaxStartSize = 1.25f;
                    _burnTowerL1RingParticleSettings.MinEndSize = 3.5f;
                    _burnTowerL1RingParticleSettings.MaxEndSize = 3.5f;
                    _burnTowerL1RingParticleSettings.SourceBlend = Blend.SourceAlpha;
                    _burnTowerL1RingParticleSettings.DestinationBlend = Blend.One;
                }

                return _burnTowerL1RingParticleSettings;
            }
        }

        static private ParticleSystem _burnTowerL1RingParticleSystem;
        /// <summary>
        /// Built the same way as the main system and shared in the same way by all four levels.
        /// </summary>
        static public ParticleSystem BurnTowerL1RingParticleSystem
        {
            get
            {
                if (_burnTowerL1RingParticleSystem == null)
                {
                    _burnTowerL1RingParticleSystem = new ParticleSystem(TDGame.Instance,
                                                                        TDGame.Instance.Camera,
                                                                        TDGame.Instance.GraphicsManager.Content,
                                                                        BurnTowerL1RingParticleSettings);
                }

                return _burnTowerL1RingParticleSystem;
            }
        }

        /// <summary>
        /// Level one sets no TimeToUpgrade, unlike the other levels. Every level uses a ZOffset of
        /// 4.9 and the same pulse sound.
        /// </summary>
        protected static RadialPulseWeapon WeaponLevel1(Tower tower)
        {
            RadialPulseWeapon weapon = new RadialPulseWeapon(tower, "Burn Tower", 1, 125, 5, 0.5f, 6.5f, BurnTowerL1ParticleSystem, BurnTowerL1RingParticleSystem);
            weapon.ZOffset = 4.9f;
            weapon.PulseSoundName = "Fire Burst";

            return weapon;
        }

        protected static RadialPulseWeapon WeaponLevel2(Tower tower)
        {
            RadialPulseWeapon weapon = new RadialPulseWeapon(tower, "Mr. Burns", 2, 225, 10, 0.5f, 6.5f, BurnTowerL1ParticleSystem, BurnTowerL1RingParticleSystem);
            // Levels two, three and four take 10, 15 and 20 seconds respectively.
            weapon.TimeToUpgrade = new TimeSpan(0, 0, 10);
            weapon.ZOffset = 4.9f;
            weapon.PulseSoundName = "Fire Burst";

            return weapon;
        }

        protected static RadialPulseWeapon WeaponLevel3(Tower tower)
        {
            RadialPulseWeapon weapon = new RadialPulseWeapon(tower, "The Burninator", 3, 375, 12, 0.4f, 6.5f, BurnTowerL1ParticleSystem, BurnTowerL1RingParticleSystem);
            weapon.TimeToUpgrade = new TimeSpan(0, 0, 15);
            weapon.ZOffset = 4.9f;
            weapon.PulseSoundName = "Fire Burst";

            return weapon;
        }

        protected static RadialPulseWeapon WeaponLevel4(Tower tower)
        {
            RadialPulseWeapon weapon = new RadialPulseWeapon(tower, "Burnie Max", 4, 675, 15, 0.3f, 6.5f, BurnTowerL1ParticleSystem, BurnTowerL1RingParticleSystem);
            weapon.TimeToUpgrade = new TimeSpan(0, 0, 20);
            weapon.ZOffset = 4.9f;
            weapon.PulseSoundName = "Fire Burst";

            return weapon;
        }

        private RadialPulseWeapon _weapon;
        private CreepCollection _creeps;

        /// <summary>
        /// Each creep damaged by a pulse has its BurningTime assigned this value, which is one
        /// second unless changed through BurnTime.
        /// </summary>
        private TimeSpan _burnTime = new TimeSpan(0, 0, 1);

        public TimeSpan BurnTime
        {
            get { return _burnTime; }
            set { _burnTime = value; }
        }

        /// <summary>
        /// The shape's Effect is set before BaseModelType and ModelType because those setters
        /// initialize their pooled models with whatever effect is current. _towerInfo is already
        /// non-null here, because evaluating TowerInfo for the base call created it.
        /// </summary>
        internal BurnTower()
            : base(TowerInfo.Clone())
        {
            (_shape as TowerShape).Effect = Effect;
            (_shape as TowerShape).BaseModelType = ModelType.Base3Leg;
            (_shape as TowerShape).ModelType = _towerInfo.ModelType;
            _type = TowerType.Burn;

            // Upgrades are queued in level order, so index 0 is level one, the weapon Initialize
            // attaches.
            _upgrades.Add(WeaponLevel1(this));
            _upgrades.Add(WeaponLevel2(this));
            _upgrades.Add(WeaponLevel3(this));
            _upgrades.Add(WeaponLevel4(this));
        }

        /// <summary>
        /// The base initialization runs first, and then the spawn's creep collection is kept for
        /// HandleCollisions to scan on each pulse.
        /// </summary>
        public override void Initialize(GridTile tile, Grid grid, CreepSpawn creepSpawn, ref TimeSpan buildTimeReduction)
        {
            base.Initialize(tile, grid, creepSpawn, ref buildTimeReduction);

            _creeps = creepSpawn.SpawnedCreeps;

            // StartFiring must follow SetWeapon because it acts on the weapon SetWeapon has just
            // stored.
            SetWeapon(_upgrades[0]);

            _weapon.StartFiring();
        }

        /// <summary>
        /// Removes the previous weapon from the children before adding the new one, so the old
        /// level stops being a child. It then copies the new weapon's Range into Radius, so the
        /// tower's reach follows the current level.
        /// </summary>
        protected override void SetWeapon(IUpgrade weapon)
        {
            if (_children.Contains(_weapon))
            {
                _children.Remove(_weapon);
            }

            _weapon = weapon as RadialPulseWeapon;

            Add(_weapon);

            Radius = _weapon.Range;
        }

        protected override void HandleCollisions(ref TimeSpan time, ref TimeSpan elapsedTime)
        {
            // Work happens only on frames where the weapon has just pulsed. JustPulsed is cleared
            // at the end, so each pulse is handled once.
            if (_weapon.JustPulsed)
            {
                // The state starts Off and turns On only if some creep is hit, so a pulse that
                // reaches nothing leaves it Off.
                _weapon.PulseState = PulseState.Off;

                foreach (Creep creep in _creeps)
                {
                    if (creep.State != CreepState.Destroyed)
                    {
                        // Stealth creeps are skipped unless the tower has a detector.
                        if (!(creep is IStealth) || HasDetector)
                        {
                            if (_weapon.Collide(creep))
                            {
                                // Flying creeps still count as hit and turn the pulse On, but they
                                // take no damage and are not set burning.
                                if (!(creep is IFlying))
                                {
                                    // Shielded creeps take a tenth of the damage, so a Damage of
                                    // 20 deals 2.
                                    creep.TakeDamage((creep is IShielded) ? _weapon.Damage / 10.0f : _weapon.Damage);
                                    creep.BurningTime = _burnTime;
                                }
                                _weapon.PulseState = PulseState.On;
                            }
                        }
                    }
                }

                _weapon.JustPulsed = false;
            }
        }

        public override void Update(ref TimeSpan time, ref TimeSpan elapsedTime)
        {
            // While the tower is inactive, its pulse is forced Off on every update before
            // base.Update runs.
            if (_state != TowerState.Active)
            {
                _weapon.PulseState = PulseState.Off;
            }

            base.Update(ref time, ref elapsedTime);
        }


        /// <summary>
        /// The new level's weapon is a separate object from the one already started, so it is
        /// attached and then started.
        /// </summary>
        protected override void UpgradeMe()
        {
            SetWeapon(GetCurrentUpgrade());

            _weapon.StartFiring();
        }

        protected override void BuildMe()
        {
        }

        protected override void SellMe()
        {
        }

        /// <summary>
        /// Free up resources.
        /// </summary>
        /// <param name="all">Disposing from the destructor will be false.</param>
        protected override void Dispose(bool all)
        {
            // The weapon is disposed here. The creep collection is the spawn's, so only the
            // reference is dropped. _isDisposed is set after base.Dispose, so a second call skips
            // this block.
            if (!_isDisposed)
            {
                if (_weapon != null)
                {
                    _weapon.Dispose();
                    _weapon = null;
                }

                if (_creeps != null)
                {
                    _creeps = null;
                }
            }

            // Call Dispose on your base class.
            base.Dispose(all);

            _isDisposed = true;
        }
    }
}
