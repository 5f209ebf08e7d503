/*
 * Holds one tower's stats as read-only values set once by a constructor; Power is the only
 * settable one. Clone copies the fields one by one and gives the copy its own cost holder. The
 * upgrade time grows with the stored level.
 */
using System;

namespace TD
{
    public class TowerInfo : IUpgrade
    {
        /// <summary>
        /// Created here so that the parameterless constructor also yields a usable Cost holder; the
        /// full constructor only sets its Value.
        /// </summary>
        private StringableValue<int> _cost = new StringableValue<int>();
        private TowerType _towerType;
        private float _damage;
        private float _dps;
        private string _name;
        private ModelType _modelType;
        private float _range;
        private int _upgradeLevel;
        private int _maxLevel;
        private string _special = string.Empty;
        private string _specialValue = string.Empty;
        private string _power = string.Empty;

        public StringableValue<int> Cost
        {
            get { return _cost; }
        }

        public float Damage
        {
            get { return _damage; }
        }

        /// <summary>
        /// BaseDamage and BaseDPS read the same fields as Damage and DPS.
        /// </summary>
        public float BaseDamage
        {
            get { return _damage; }
        }

        public float DPS
        {
            get { return _dps; }
        }

        public float BaseDPS
        {
            get { return _dps; }
        }

        public string Name
        {
            get { return _name; }
        }

        public ModelType ModelType
        {
            get { return _modelType; }
        }

        public float Range
        {
            get { return _range; }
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
            // Two seconds per level: level 3 gives 00:00:06, and level 0 gives zero.
            get { return new TimeSpan(0, 0, _upgradeLevel * 2); }
        }

        public TowerType TowerType
        {
            get { return _towerType; }
        }

        public int UpgradeLevel
        {
            get { return _upgradeLevel; }
        }

        public int MaxLevel
        {
            get { return _maxLevel; }
        }

        public TowerInfo()
        {
        }

        /// <summary>
        /// Chains to the full constructor with empty Special and SpecialValue, so they stay
        /// non-null like the field defaults.
        /// </summary>
        public TowerInfo(TowerType type, int cost, int damage, float dps, string name, ModelType modelType, float range, int level, int maxLevel)
            : this(type, cost, damage, dps, name, modelType, range, level, maxLevel, string.Empty, string.Empty)
        {
        }

        public TowerInfo(TowerType type, int cost, int damage, float dps, string name, ModelType modelType, float range, int level, int maxLevel, string special, string specialValue)
        {
            _towerType = type;
            _cost.Value = cost;
            _damage = damage;
            _dps = dps;
            _name = name;
            _modelType = modelType;
            _range = range;
            _upgradeLevel = level;
            _maxLevel = maxLevel;
            _special = special;
            _specialValue = specialValue;
        }

        public TowerInfo Clone()
        {
            // MemberwiseClone copies every field as it is; the next line then replaces the copied
            // cost holder with a new one built from the same value, so setting Cost.Value on one
            // tower leaves the other's cost unchanged.
            TowerInfo clone = (TowerInfo)MemberwiseClone();
            clone._cost = new StringableValue<int>(_cost.Value);
            return clone;
        }
    }
}
