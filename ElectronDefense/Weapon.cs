/*
 * Defines the base tower weapon: its stats, an upgrade timing rule and a fire timer driven from
 * Update. StartFiring and StopFiring switch the timer on and off and tell the owning tower. Each
 * time the timer runs out, Fire is called, and subclasses override it. Position, scale and
 * collision radius are set at construction, with the radius taken from the weapon's range.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using NortaZo.Core;
using NortaZo.Graphics;

namespace TD
{
    public class Weapon : BasicSceneItem, IUpgrade
    {
        private StringableValue<int> _cost = new StringableValue<int>();
        private Tower _tower;
        private ITargetable _currentTarget;
        private float _damage;
        private bool _firing;
        private string _name;
        private float _range;
        private float _rateOfFire;
        private string _special;
        private string _specialValue;
        private string _power = string.Empty;
        private TimeSpan _timeToUpgrade;
        private int _upgradeLevel;

        // accumulator for firing
        private double _timeUntilNextFire;

        public StringableValue<int> Cost
        {
            get { return _cost; }
        }

        public Tower Tower
        {
            get { return _tower; }
        }

        public ITargetable CurrentTarget
        {
            get { return _currentTarget; }
            set { _currentTarget = value; }
        }

        public float Damage
        {
            // Each point of tower Boost adds a tenth of base damage: damage 20 with Boost 3 gives
            // 20 + 60 / 10 = 26. The product is a float, so there is no integer rounding, and the
            // tower must not be null.
            get { return _damage + (_damage * _tower.Boost) / 10; }
        }

        public float BaseDamage
        {
            get { return _damage; }
        }

        public float DPS
        {
            // RateOfFire is seconds between shots, as Update uses it, so 26 damage every 0.5
            // seconds gives 52; a rate of 0 with positive damage yields infinity.
            get { return Damage / _rateOfFire; }
        }

        public float BaseDPS
        {
            get { return BaseDamage / _rateOfFire; }
        }

        public bool IsFiring
        {
            get { return _firing; }
        }

        public ModelType ModelType
        {
            get { return _tower.ModelType; }
        }

        public string Name
        {
            get { return _name; }
        }

        public float Range
        {
            get { return _range; }
        }

        public float RateOfFire
        {
            get { return _rateOfFire; }
        }

        public string Special
        {
            get { return _special; }
        }

        public string SpecialValue
        {
            get { return _specialValue; }
        }

        public string Power
        {
            get { return _power; }
            set { _power = value; }
        }

        public TimeSpan TimeToUpgrade
        {
            get
            {
                // An unset or zero value falls back to two seconds per upgrade level, so level 3
                // waits 6 seconds.
                if (_timeToUpgrade == TimeSpan.Zero)
                    return new TimeSpan(0, 0, _upgradeLevel * 2);
                return _timeToUpgrade;
            }
            set { _timeToUpgrade = value; }
        }

        public TowerType TowerType
        {
            get { return _tower.TowerType; }
        }

        public int UpgradeLevel
        {
            get { return _upgradeLevel; }
            set { _upgradeLevel = value; }
        }

        public int MaxLevel
        {
            get { return _tower.MaxLevel; }
        }

        public Weapon(Tower tower, string name, int level, int cost, int damage, float rateOfFire, float range)
            : this(tower, name, level, cost, damage, rateOfFire, range, string.Empty, string.Empty)
        {
        }

        public Weapon(Tower tower, string name, int level, int cost, int damage, float rateOfFire, float range, string special, string specialValue)
           : base(TDGame.Instance.Camera)
        {
            _tower = tower;
            Position = tower.Position;
            _name = name;
            _upgradeLevel = level;
            Cost.Value = cost;
            _damage = damage;
            _rateOfFire = rateOfFire;
            _range = Radius = range;
            _special = special;
            _specialValue = specialValue;
            Scale.X = 10f;
            Scale.Y = 10f;
            Scale.Z = 10f;
        }

        public virtual void Initialize(ref Vector3 position)
        {
            Position = position;
            Rotation = Vector3.Zero;
        }

        /// <summary>
        /// The tower's shape must be a TowerShape, or the cast gives null and the forwarding call
        /// throws.
        /// </summary>
        public void Rotate(ref Vector3 rotation)
        {
            Rotation.X = rotation.X;
            Rotation.Y = rotation.Y;
            Rotation.Z = rotation.Z;
            (_tower.ShapeItem as TowerShape).RotateWeapon(ref rotation);
        }

        public virtual void StartFiring()
        {
            _firing = true;
            _tower.Activated();
        }

        public virtual void StopFiring()
        {
            _firing = false;
            _tower.Deactivated();
        }

        public void ResetTimeUntilNextFire()
        {
            // With the timer at zero, the next update that finds the weapon firing fires at once.
            _timeUntilNextFire = 0;
        }

        public override void Update(ref TimeSpan time, ref TimeSpan elapsedTime)
        {
            base.Update(ref time, ref elapsedTime);

            if (_firing)
            {
                // At most one shot fires per update: the timer gains RateOfFire when it fires and
                // loses the frame time on every update. With a rate of 0.5 and 0.016-second
                // frames, the first update fires and the next shot comes 32 updates later. Frames
                // longer than the rate push the timer steadily negative, so the weapon then fires
                // every update.
                if (_timeUntilNextFire <= 0)
                {
                    Fire();
                    _timeUntilNextFire += _rateOfFire;
                }

                _timeUntilNextFire -= elapsedTime.TotalSeconds;
            }
        }

        protected virtual void Fire()
        {
            _tower.PlaySound();
        }

        protected override void Dispose(bool all)
        {
            if (!_isDisposed)
            {
                // Only the reference to the tower is dropped; the tower itself is not disposed
                // here, unlike in GridTile, which disposes the tower it holds.
                if (_tower != null)
                    _tower = null;
            }
            base.Dispose(all);
            _isDisposed = true;
        }
    }
}
