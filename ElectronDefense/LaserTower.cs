/*
 * Defines the laser tower, a single-target tower with four upgrade levels of LinearPulseWeapon
 * that deals damage once per pulse and draws its beam as particles. Effect, TowerInfo, three
 * particle settings and three particle systems are static and created on first access, so every
 * laser tower shares them. Each tower owns only its weapons and its fire sound cue.
 * HandleCollisions applies damage when the weapon reports a new pulse, with shielded creeps taking
 * an eighth, and Render scatters particles along the line to the target while firing.
 */
using System;
using NortaZo.Graphics;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Audio;

namespace TD
{
    public class LaserTower : SingleTargetTower
    {
        #region Fields

        /// <summary>
        /// Shared by every laser tower's shape and built once by the Effect getter.
        /// </summary>
        private static NortaZo.Graphics.IEffectWrapper _effect;
        /// <summary>
        /// Read only when the shared effect is first created, so changing it later does not recolor
        /// that effect.
        /// </summary>
        public static Color DefaultColor = Color.Lime;
        /// <summary>
        /// Shared random source for placing beam particles, seeded from the clock's tick count cast
        /// to int.
        /// </summary>
        internal static Random Random=new Random((int)(DateTime.Now.Ticks));
        /// <summary>
        /// Template info shared by the class; the constructor hands each tower a Clone of it.
        /// </summary>
        private static TowerInfo _towerInfo;
        private static ParticleSettings _laserTowerL1ParticleSettings;
        private static ParticleSettings _laserTowerL2ParticleSettings;
        private static ParticleSettings _laserTowerL3ParticleSettings;
        private static ParticleSystem _laserTowerL1ParticleSystem;
        private static ParticleSystem _laserTowerL2ParticleSystem;
        private static ParticleSystem _laserTowerL3ParticleSystem;
        /// <summary>
        /// This tower's fire sound cue; null after Update or Dispose has stopped and released it.
        /// </summary>
        private Cue _fireSound;
        #endregion

        private static NortaZo.Graphics.IEffectWrapper Effect
        {
            get
            {
                if (_effect == null)
                {
                    // The result is cast to EdgeFuzzEffectWrapper to set its edge color, so the
                    // factory must return that type for FuzzyEdge.
                    _effect = EffectFactory.Create(EffectType.FuzzyEdge);
                    EdgeFuzzEffectWrapper effect = _effect as EdgeFuzzEffectWrapper;
                    effect.EdgeColor = DefaultColor;
                }
                return _effect;
            }
        }

        internal static TowerInfo TowerInfo
        {
            get
            {
                if (_towerInfo == null)
                {
                    // Built once on first access; the constructor gives the base class a clone
                    // rather than this instance.
                    _towerInfo = new TowerInfo(TowerType.Laser, 125, 10, 25, "Laser Tower",
                        ModelType.Laser, 10, 1, 4);
                }

                return _towerInfo;
            }
        }

        public static ParticleSettings LaserTowerL1ParticleSettings
        {
            get
            {
                if (_laserTowerL1ParticleSettings == null)
                {
                    // The three levels' settings are identical except for MinColor and MaxColor:
                    // red here, purple to violet for level 2, and cyan to light blue for level 3.
                    _laserTowerL1ParticleSettings = new ParticleSettings();
                    _laserTowerL1ParticleSettings.TextureName = "Textures/Particles/creep_particle_white";
                    _laserTowerL1ParticleSettings.MaxParticles = 4000;
                    _laserTowerL1ParticleSettings.Duration = TimeSpan.FromSeconds(.25);
                    _laserTowerL1ParticleSettings.DurationRandomness = 0f;
                    _laserTowerL1ParticleSettings.EmitterVelocitySensitivity = .1f;
                    _laserTowerL1ParticleSettings.MinHorizontalVelocity = -.25f;
                    _laserTowerL1ParticleSettings.MaxHorizontalVelocity = .55f;
                    _laserTowerL1ParticleSettings.MinVerticalVelocity = -.25f;
                    _laserTowerL1ParticleSettings.MaxVerticalVelocity = .55f;
                    _laserTowerL1ParticleSettings.MinColor = Color.Red;
                    _laserTowerL1ParticleSettings.MaxColor = Color.Red;
                    _laserTowerL1ParticleSettings.MinRotateSpeed = 0;
                    _laserTowerL1ParticleSettings.MaxRotateSpeed = 0f;
                    _laserTowerL1ParticleSettings.MinStartSize = .25f;
                    _laserTowerL1ParticleSettings.MaxStartSize = .25f;
                    _laserTowerL1ParticleSettings.MinEndSize = .35f;
                    _laserTowerL1ParticleSettings.MaxEndSize = .45f;
                    // SourceAlpha as source with One as destination blends additively, so
                    // overlapping particles brighten each other rather than covering.
                    _laserTowerL1ParticleSettings.SourceBlend = Blend.SourceAlpha;
                    _laserTowerL1ParticleSettings.DestinationBlend = Blend.One;
                }
                return _laserTowerL1ParticleSettings;
            }
        }
        public static ParticleSettings LaserTowerL2ParticleSettings
        {
            get
            {
                if (_laserTowerL2ParticleSettings == null)
                {
                    _laserTowerL2ParticleSettings = new ParticleSettings();
                    _laserTowerL2ParticleSettings.TextureName = "Textures/Particles/creep_particle_white";
                    _laserTowerL2ParticleSettings.MaxParticles = 4000;
                    _laserTowerL2ParticleSettings.Duration = TimeSpan.FromSeconds(.25);
                    _laserTowerL2ParticleSettings.DurationRandomness = 0f;
                    _laserTowerL2ParticleSettings.EmitterVelocitySensitivity = .1f;
                    _laserTowerL2ParticleSettings.MinHorizontalVelocity = -.25f;
                    _laserTowerL2ParticleSettings.MaxHorizontalVelocity = .55f;
                    _laserTowerL2ParticleSettings.MinVerticalVelocity = -.25f;
                    _laserTowerL2ParticleSettings.MaxVerticalVelocity = .55f;
                    _laserTowerL2ParticleSettings.MinColor = Color.Purple;
                    _laserTowerL2ParticleSettings.MaxColor = Color.Violet;
                    _laserTowerL2ParticleSettings.MinRotateSpeed = 0f;
                    _laserTowerL2ParticleSettings.MaxRotateSpeed = 0f;
                    _laserTowerL2ParticleSettings.MinStartSize = .25f;
                    _laserTowerL2ParticleSettings.MaxStartSize = .25f;
                    _laserTowerL2ParticleSettings.MinEndSize = .35f;
                    _laserTowerL2ParticleSettings.MaxEndSize = .45f;
                    _laserTowerL2ParticleSettings.SourceBlend = Blend.SourceAlpha;
                    _laserTowerL2ParticleSettings.DestinationBlend = Blend.One;
                }
                return _laserTowerL2ParticleSettings;
            }
        }
        public static ParticleSettings LaserTowerL3ParticleSettings
        {
            get
            {
                if (_laserTowerL3ParticleSettings == null)
                {
                    _laserTowerL3ParticleSettings = new ParticleSettings();
                    _laserTowerL3ParticleSettings.TextureName = "Textures/Particles/creep_particle_white";
                    _laserTowerL3ParticleSettings.MaxParticles = 4000;
                    _laserTowerL3ParticleSettings.Duration = TimeSpan.FromSeconds(.25);
                    _laserTowerL3ParticleSettings.DurationRandomness = 0f;
                    _laserTowerL3ParticleSettings.EmitterVelocitySensitivity = .1f;
                    _laserTowerL3ParticleSettings.MinHorizontalVelocity = -.25f;
                    _laserTowerL3ParticleSettings.MaxHorizontalVelocity = .55f;
                    _laserTowerL3ParticleSettings.MinVerticalVelocity = -.25f;
                    _laserTowerL3ParticleSettings.MaxVerticalVelocity = .55f;
                    _laserTowerL3ParticleSettings.MinColor = Color.Cyan;
                    _laserTowerL3ParticleSettings.MaxColor = Color.LightBlue;
                    _laserTowerL3ParticleSettings.MinRotateSpeed = 0;
                    _laserTowerL3ParticleSettings.MaxRotateSpeed = 0f;
                    _laserTowerL3ParticleSettings.MinStartSize = .25f;
                    _laserTowerL3ParticleSettings.MaxStartSize = .25f;
                    _laserTowerL3ParticleSettings.MinEndSize = .35f;
                    _laserTowerL3ParticleSettings.MaxEndSize = .45f;
                    _laserTowerL3ParticleSettings.SourceBlend = Blend.SourceAlpha;
                    _laserTowerL3ParticleSettings.DestinationBlend = Blend.One;
                }
                return _laserTowerL3ParticleSettings;
            }
        }

        public static ParticleSystem LaserTowerL1ParticleSystem
        {
            get
            {
                if (_laserTowerL1ParticleSystem == null)
                {
                    // Built on first access from the matching settings; one system serves every
                    // laser tower at this level.
                    _laserTowerL1ParticleSystem = new ParticleSystem(TDGame.Instance, TDGame.Instance.Camera, TDGame.Instance.GraphicsManager.Content, LaserTowerL1ParticleSettings);
                }
                return _laserTowerL1ParticleSystem;
            }
        }
        public static ParticleSystem LaserTowerL2ParticleSystem
        {
            get
            {
                if (_laserTowerL2ParticleSystem == null)
                {
                    _laserTowerL2ParticleSystem = new ParticleSystem(TDGame.Instance, TDGame.Instance.Camera, TDGame.Instance.GraphicsManager.Content, LaserTowerL2ParticleSettings);
                }
                return _laserTowerL2ParticleSystem;
            }
        }
        public static ParticleSystem LaserTowerL3ParticleSystem
        {
            get
            {
                if (_laserTowerL3ParticleSystem == null)
                {
                    _laserTowerL3ParticleSystem = new ParticleSystem(TDGame.Instance, TDGame.Instance.Camera, TDGame.Instance.GraphicsManager.Content, LaserTowerL3ParticleSettings);
                }
                return _laserTowerL3ParticleSystem;
            }
        }

        protected static LinearPulseWeapon WeaponLevel1(Tower tower)
        {
            // Level 1 sets no TimeToUpgrade and keeps the weapon's own value.
            LinearPulseWeapon weapon = new LinearPulseWeapon(tower, "Laser Tower", 1, 125, 10, .4f, 10, LaserTowerL1ParticleSystem);
            return weapon;
        }

        protected static LinearPulseWeapon WeaponLevel2(Tower tower)
        {
            LinearPulseWeapon weapon = new LinearPulseWeapon(tower, "Dr. Ouch", 2, 200, 15, .3f, 13, LaserTowerL2ParticleSystem);
            // TimeSpan(0, 0, 10) is ten seconds; levels 3 and 4 use 15 and 20 seconds.
            weapon.TimeToUpgrade = new TimeSpan(0, 0, 10);
            return weapon;
        }

        protected static LinearPulseWeapon WeaponLevel3(Tower tower)
        {
            LinearPulseWeapon weapon = new LinearPulseWeapon(tower, "Sparkle", 3, 375, 25, .25f, 16, LaserTowerL3ParticleSystem);
            weapon.TimeToUpgrade = new TimeSpan(0, 0, 15);
            return weapon;
        }

        protected static LinearPulseWeapon WeaponLevel4(Tower tower)
        {
            // Level 4 reuses the level 3 particle system, so its beam has the same cyan colors.
            LinearPulseWeapon weapon = new LinearPulseWeapon(tower, "Dude", 4, 700, 50, .25f, 20, LaserTowerL3ParticleSystem);
            weapon.TimeToUpgrade = new TimeSpan(0, 0, 20);
            return weapon;
        }

        #region Constructors
        /// <summary>
        /// The TowerInfo getter runs in the base call before this body, so _towerInfo already
        /// exists when the body reads its ModelType.
        /// </summary>
        internal LaserTower() : base(TowerInfo.Clone())
        {
            (_shape as TowerShape).Effect = Effect;
            (_shape as TowerShape).BaseModelType = ModelType.Base3Leg;
            (_shape as TowerShape).ModelType = _towerInfo.ModelType;
            _type = TowerType.Laser;

            // Order matters: index 0 is level 1, which SingleTargetTower.Initialize equips first.
            _upgrades.Add(WeaponLevel1(this));
            _upgrades.Add(WeaponLevel2(this));
            _upgrades.Add(WeaponLevel3(this));
            _upgrades.Add(WeaponLevel4(this));

            // Replaces the 0.2 default from SingleTargetTower.
            _turnSpeed = .25f;
        }
        #endregion Constructors

        #region Methods

        #region Public Methods
        public override void Initialize(GridTile tile, Grid grid, CreepSpawn creepSpawn, ref TimeSpan buildTimeReduction)
        {
            base.Initialize(tile, grid, creepSpawn, ref buildTimeReduction);

            // The constructor created every upgrade as a LinearPulseWeapon, so this cast holds.
            // Each one is lowered 5.8 units on Z after base initialization; calling Initialize
            // again would lower them again.
            foreach (IUpgrade upgrade in _upgrades)
            {
                LinearPulseWeapon weapon = upgrade as LinearPulseWeapon;
                weapon.Position -= new Vector3(0, 0, 5.8f);
            }
        }
        public override void Activated()
        {
            base.Activated();

            // A new cue is fetched only if there is none or the last one has finished, so repeated
            // activations do not stack sounds.
            if (_fireSound == null || !_fireSound.IsPlaying)
            {
                _fireSound = Sound.GetCue("Laser Tower Fire");
                _fireSound.Play();
            }
        }
        public override void Update(ref TimeSpan time, ref TimeSpan elapsedTime)
        {
            base.Update(ref time, ref elapsedTime);
            // Runs after base.Update, which may clear the target, so the sound is stopped and
            // released as soon as the tower has nothing to shoot.
            if (CurrentTarget == null && _fireSound != null && _fireSound.IsPlaying)
            {
                _fireSound.Stop(AudioStopOptions.Immediate);
                _fireSound.Dispose();
                _fireSound = null;
            }
        }

        protected override void HandleCollisions(ref TimeSpan time, ref TimeSpan elapsedTime)
        {
            if (CurrentTarget == null)
            {
                return;
            }

            PulseWeapon weapon = Weapon as PulseWeapon;
            // JustPulsed is cleared after the damage is applied, so each pulse hurts the target
            // once no matter how many frames pass before the next pulse.
            if (weapon.JustPulsed)
            {
                // Shielded creeps take one eighth of the weapon's damage.
                CurrentTarget.TakeDamage(CurrentTarget is IShielded ? _weapon.Damage / 8 : _weapon.Damage);
                weapon.JustPulsed = false;
            }
        }

        public override void Render()
        {
            // Particles are added only while firing at a target and while the game is running; a
            // paused game adds no new beam particles.
            if (_weapon.IsFiring && CurrentTarget != null && !TDGame.Instance.Paused)
            {
                Vector3 shotVector;
                // Vector from the weapon to the target; its length is the beam length.
                Vector3.Subtract(ref CurrentTarget.Position,ref Weapon.Position, out shotVector);
                float magnitude = shotVector.Length();
                Vector3 velocity = shotVector;
                velocity.Normalize();
                // Every particle gets the same velocity: 10 units long, pointing at the target,
                // whatever the distance.
                velocity *= 10f;

                // Ten particles per frame at random points along the beam. For example, a
                // lengthScale of 0.5 with the target 20 units away places a particle 10 units out
                // from the weapon.
                for (int i = 0; i < 10; i++)
                {
                    float lengthScale = (float)Random.NextDouble();
                    Vector3 position = Weapon.Position;
                    position.X += shotVector.X * lengthScale;
                    position.Y += shotVector.Y * lengthScale;
                    position.Z += shotVector.Z * lengthScale;
                    (_weapon as PulseWeapon).ParticleSystem.AddParticle(ref position, ref velocity);
                }
            }

            base.Render();
        }

        protected override void Dispose(bool all)
        {
            if (!_isDisposed)
            {
                if (_weapon != null)
                {
                    // Firing is stopped before the cue is released and before base disposal runs.
                    _weapon.StopFiring();
                }
                if (_fireSound != null)
                {
                    if (_fireSound.IsPlaying)
                    {
                        _fireSound.Stop(AudioStopOptions.Immediate);
                    }
                    _fireSound.Dispose();
                    _fireSound = null;
                }
            }
            base.Dispose(all);
            _isDisposed = true;
        }
        #endregion
        #endregion

    }
}
