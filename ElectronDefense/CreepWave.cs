/*
 * Describes and runs one wave of enemy creeps on a tower-defense grid. CreepWave works out its
 * health, start delay, spawn interval and creep count from the wave number and difficulty
 * multiplier in SetupWave. SetupWave runs whenever Multiplier is set and fills only values that
 * are still zero, so values set beforehand or loaded by Deserialize are kept. Initialize then
 * builds the creeps in advance and a CreepWaveInfo of display strings for the HUD, and Spawn hands
 * the pre-built creeps out one at a time. Waves are saved and loaded as a version number followed
 * by the fields that version writes.
 */
namespace TD
{
    using Microsoft.Xna.Framework.Graphics;
    using System;
    using System.Collections.Generic;
    using System.IO;

    /// <summary>
    /// Display-ready strings and tint for one wave, filled once by the constructor; health and
    /// payout are stored already formatted as text.
    /// </summary>
    public struct CreepWaveInfo
    {
        /// <summary>
        /// The constructor indexes these two tables directly, so a creep type missing from them
        /// makes the lookup throw KeyNotFoundException.
        /// </summary>
        private static Dictionary<CreepType, string> _creepTypeStrings = new Dictionary<CreepType, string> { { CreepType.Normal, "Normal" }, { CreepType.Tough, "Tough" }, { CreepType.Speedy, "Speedy" }, { CreepType.Immune, "Immune" }, { CreepType.Stealth, "Stealth" }, { CreepType.Shielded, "Shielded" }, { CreepType.Regen, "Regen" }, { CreepType.Phantom, "Phantom" }, { CreepType.Quantum, "Quantum" }, { CreepType.BossNormal, "Normal Boss" }, { CreepType.BossTough, "Tough Boss" }, { CreepType.BossSpeedy, "Speedy Boss" }, { CreepType.BossImmune, "Immune Boss" }, { CreepType.BossStealth, "Stealth Boss" }, { CreepType.BossShielded, "Shielded Boss" }, { CreepType.BossRegen, "Regen Boss" }, { CreepType.BossPhantom, "Phantom Boss" }, { CreepType.BossQuantum, "Quantum Boss" } };
        private static Dictionary<CreepType, string> _creepDescriptionStrings = new Dictionary<CreepType, string> { { CreepType.Normal, "Nothing special" }, { CreepType.Tough, "Extra health" }, { CreepType.Speedy, "Moves fast" }, { CreepType.Immune, "Can't be frozen" }, { CreepType.Stealth, "Towers need detector" }, { CreepType.Shielded, "Weak against guns" }, { CreepType.Regen, "Needs constant damage" }, { CreepType.Phantom, "Passes through walls" }, { CreepType.Quantum, "Can't be teleported" }, { CreepType.BossNormal, "Really bossy" }, { CreepType.BossTough, "Extra health" }, { CreepType.BossSpeedy, "Moves fast" }, { CreepType.BossImmune, "Can't be frozen" }, { CreepType.BossStealth, "Towers need detector" }, { CreepType.BossShielded, "Weak against guns" }, { CreepType.BossRegen, "Needs constant damage" }, { CreepType.BossPhantom, "Passes through walls" }, { CreepType.BossQuantum, "Can't be teleported" } };
        public string WaveType;
        public string WaveDescription;
        public string WaveHealth;
        public string WavePayout;
        public Color WaveColor;

        // Returns "adjusted" creep health used for display in the HUD.
        // That way it gives users a more accurate number for the actual amount
        // of damage needed to kill a certain wave of creeps.
        public static int ConvertCreepHealth(CreepType creepType, int health)
        {
            // Plain types keep their health, Tough doubles it and Speedy keeps 90% rounded down,
            // so 100 shows as 100, 200 or 90. Bosses are scaled by 9 first: 100 becomes 900,
            // BossTough and BossQuantum 1170 (900 × 1.3 truncated), and BossSpeedy 810.
            switch (creepType)
            {
                case CreepType.Quantum:
                case CreepType.Normal:
                case CreepType.Immune:
                case CreepType.Stealth:
                case CreepType.Shielded:
                case CreepType.Regen:
                case CreepType.Phantom:
                    return health;
                case CreepType.Tough:
                    return health * 2;
                case CreepType.Speedy:
                    return (health * 9) / 10;
                case CreepType.BossNormal:
                case CreepType.BossImmune:
                case CreepType.BossStealth:
                case CreepType.BossShielded:
                case CreepType.BossRegen:
                case CreepType.BossPhantom:
                    return health * 9;
                case CreepType.BossTough:
                case CreepType.BossQuantum:
                    return (int)(health * 9 * 1.3);
                case CreepType.BossSpeedy:
                    return (health * 9 * 9) / 10;
                default:
                    return health;
            }
        }

        /// <summary>
        /// Mixed waves show a generic description and the raw health, or health × 9 for bosses,
        /// because no single type applies. Single-type waves look up both tables and scale health
        /// through ConvertCreepHealth. The color argument is only read.
        /// </summary>
        public CreepWaveInfo(CreepType type, bool isBoss, bool mixedWave, ref Color color, int health, int payout)
        {
            // Every field of the struct must be assigned in its constructor, so the strings start
            // empty before the branches below fill them.
            this.WaveType = string.Empty;
            this.WaveDescription = string.Empty;
            this.WaveHealth = string.Empty;

            this.WavePayout = payout.ToString();
            this.WaveColor = color;

            if (mixedWave)
            {
                this.WaveDescription = "Could be anything";
                this.WaveHealth = health.ToString();
                this.WaveType = "Multiple";

                if (isBoss)
                {
                    // Replaces the health set just above; the factor 9 matches the boss scaling in
                    // ConvertCreepHealth.
                    this.WaveHealth = (health * 9).ToString();
                    this.WaveType += " Bosses";
                }
            }
            else
            {
                this.WaveDescription = _creepDescriptionStrings[type];
                this.WaveType = _creepTypeStrings[type];
                
                this.WaveHealth = ConvertCreepHealth(type, health).ToString();
            }
        }
    }
    
    public class CreepWave
    {
        /// <summary>
        /// Signatures of the per-version read and write routines stored in the two lookup tables
        /// further down.
        /// </summary>
        delegate void SerializeDelegate(CreepWave creepWave, BinaryWriter writer);
        delegate void DeserializeDelegate(CreepWave creepWave, BinaryReader reader);

        /// <summary>
        /// Format tag written as an Int32 ahead of the wave fields; each value needs an entry in
        /// both method tables.
        /// </summary>
        public enum Version
        {
            v1,
        }

        #region Fields and Properties
        private bool _isDisposed = false;

        /// <summary>
        /// Initialize creates this again if it is null. It picks spawn tiles, exits and creep
        /// types.
        /// </summary>
        private Random _random = new Random();
        
        private int _multiplier = 1;
        private int _waveNumber = 1;

        private CreepType _creepType;
        /// <summary>
        /// When non-empty, the first entry decides IsBossWave and the displayed info, and
        /// Initialize draws each creep's type at random from this list.
        /// </summary>
        private List<CreepType> _creepTypes = new List<CreepType>();

        private int _creepHealth = 0;
        private int _payoutPerCreep = 0;

        private TimeSpan _timeBetweenSpawns = TimeSpan.Zero;
        private TimeSpan _timeBeforeStart = TimeSpan.Zero;
        /// <summary>
        /// Null until SetupWave runs. It becomes false when SetupWave computed the start delay
        /// itself, and true when a nonzero delay was already present.
        /// </summary>
        private bool? _fixedStartTime = null;
        /// <summary>
        /// Time passed to the latest Spawn call, recorded whether or not a creep was returned.
        /// </summary>
        private TimeSpan _spawnedAt;
        
        /// <summary>
        /// Creeps still to release; Spawn decrements it, and SetupWave computes it only while it is
        /// zero.
        /// </summary>
        private int _spawnCount = 0;
        /// <summary>
        /// Queue of pre-built creeps, created only by Initialize with setupWave true; Spawn takes
        /// from the front and Dispose disposes whatever is left.
        /// </summary>
        private List<Creep> _createdCreeps;

        public CreepWaveInfo WaveInfo;

        /// <summary>
        /// Setting this reruns SetupWave with the current wave number and creep types, so set
        /// WaveNumber, CreepType and CreepTypes first.
        /// </summary>
        public int Multiplier { get { return _multiplier; } internal set { _multiplier = value; SetupWave(); } }
        public int WaveNumber { get { return _waveNumber; } set { _waveNumber = value; } }
        
        public CreepType CreepType { get { return _creepType; } set { _creepType = value; } }
        public List<CreepType> CreepTypes { get { return _creepTypes; } set { _creepTypes = value; } }

        private static Color GetWaveColor(CreepType creepType)
        {
            Color color;

            switch (creepType)
            {
                case CreepType.Normal: case CreepType.BossNormal:
                    color = Color.White;
                    break;
                case CreepType.Tough: case CreepType.BossTough:
                    color = new Color((byte)1, (byte)1, (byte)1);
                    break;
                case CreepType.Speedy: case CreepType.BossSpeedy:
                    color = Color.DeepPink;
                    break;
                case CreepType.Immune: case CreepType.BossImmune:
                    color = Color.Cyan;
                    break;
                case CreepType.Stealth: case CreepType.BossStealth:
                    color = Color.BlueViolet;
                    break;
                case CreepType.Shielded: case CreepType.BossShielded:
                    color = Color.DarkOrange;
                    break;
                case CreepType.Regen: case CreepType.BossRegen:
                    color = Color.LimeGreen;
                    break;
                case CreepType.Phantom: case CreepType.BossPhantom:
                    color = Color.DodgerBlue;
                    break;
                case CreepType.Quantum: case CreepType.BossQuantum:
                    color = Color.Yellow;
                    break;
                default:
                    color = Color.White;
                    break;
            }

            // Every wave color, including the default, is made half transparent here before it is
            // returned.
            color.A = 128;
            return color;
        }

        public Color CreepColor
        {
            get
            {
                // Waves with several creep types get no single tint.
                if (_creepTypes.Count > 1)
                {
                    return Color.TransparentBlack;
                }

                return GetWaveColor(_creepType);
            }
        }

        public int CreepHealth { get { return _creepHealth; } set { _creepHealth = value; } }
        public int PayoutPerCreep { get { return _payoutPerCreep; } set { _payoutPerCreep = value; } }

        public TimeSpan TimeBetweenSpawns { get { return _timeBetweenSpawns; } set { _timeBetweenSpawns = value; } }
        public TimeSpan TimeBeforeStart { get { return _timeBeforeStart; } set { _timeBeforeStart = value; } }
        /// <summary>
        /// Reports false both before SetupWave has run and when SetupWave computed the delay
        /// itself.
        /// </summary>
        public bool FixedStartTime { get { return _fixedStartTime ?? false; } }
        public TimeSpan SpawnedAt { get { return _spawnedAt; } set { _spawnedAt = value; } }

        public int SpawnCount { get { return _spawnCount; } set { _spawnCount = value; } }

        public bool IsBossWave
        {
            get
            {
                // Any type whose enum value is at or above BossNormal counts as a boss. The first
                // listed type decides when the list is non-empty, and the single CreepType decides
                // otherwise.
                return (_creepTypes != null && _creepTypes.Count > 0) ? _creepTypes[0] >= CreepType.BossNormal : _creepType >= CreepType.BossNormal;
            }
        }
        #endregion

        // Serialization Info
        private static Version _currentVersion = Version.v1;
        /// <summary>
        /// Keyed by the version read from the stream; an unknown version makes Deserialize throw
        /// IndexOutOfRangeException.
        /// </summary>
        private static Dictionary<Version, DeserializeDelegate> _deserializationMethods = new Dictionary<Version, DeserializeDelegate>
        {
            { Version.v1, DeserializeV1 },
        };
        private static Dictionary<Version, SerializeDelegate> _serializationMethods = new Dictionary<Version, SerializeDelegate>
        {
            { Version.v1, SerializeV1 },
        };

        #region Constructors
        public CreepWave()
        {
        }
        #endregion

        /// <summary>
        /// With setupWave false, only the random source is ensured. Otherwise the payout comes from
        /// the argument unless one is already set, the type list falls back to the single
        /// CreepType, the creeps are built in advance, and WaveInfo is filled for the HUD. Spawn
        /// needs this call first because it reads the creep queue.
        /// </summary>
        public void Initialize(int multiplier, int payoutPerCreep, CreepSpawn owner, Grid grid, List<SpawnTile> spawnTiles, bool setupWave)
        {
            if (_random == null)
            {
                _random = new Random();
            }

            if (setupWave)
            {
                if (_payoutPerCreep == 0)
                {
                    _payoutPerCreep = payoutPerCreep;
                }

                if (_creepTypes == null || _creepTypes.Count == 0)
                {
                    _creepTypes = new List<CreepType>();
                    _creepTypes.Add(_creepType);
                }

                _createdCreeps = new List<Creep>();

                // Each attempt uses a random spawn tile and is skipped if that tile is null or has
                // no valid exit. The queue can therefore end up shorter than _spawnCount, and
                // Spawn stops returning creeps once it empties.
                for (int i = 0; i < _spawnCount; ++i)
                {
                    SpawnTile spawn = spawnTiles[_random.Next(0, spawnTiles.Count)];
                    if (spawn != null)
                    {
                        List<ExitTile> exitTiles = grid.GetValidExitTiles(spawn);

                        if (exitTiles.Count > 0)
                        {
                            ExitTile exit = exitTiles[_random.Next(0, exitTiles.Count)];
                            if (exit != null)
                            {
                                // The type is drawn uniformly from the list, while health, payout
                                // and wave number are shared by every creep in the wave.
                                _createdCreeps.Add(Creep.Create(owner, _creepTypes[_random.Next(_creepTypes.Count)], grid, _creepHealth, _payoutPerCreep, WaveNumber));
                            }
                        }
                    }
                }

                Color waveColor = this.CreepColor;
                // The color is copied into a local so it can be passed by ref, which a property
                // value cannot be.
                WaveInfo = new CreepWaveInfo(this.CreepTypes[0], IsBossWave, CreepTypes.Count > 1, ref waveColor, this.CreepHealth, this.PayoutPerCreep);
            }
        }

        /// <summary>
        /// Each block fills a value only while it is still zero, so values set by hand or loaded by
        /// Deserialize are kept.
        /// </summary>
        private void SetupWave()
        {
            if (_creepHealth == 0)
            {
                // Example with wave 60 and multiplier 10: waveMultiplier = 50 + 10/2 = 55 (integer
                // division), and creepMultiplier stays 10. waveRush = (1 - 10/91) × 55 × 10 ≈
                // 489.6, and health = (10 - 10/15) × 10 + 489.6 ≈ 582.9, truncated to 582.
                double waveMultiplier = _waveNumber;
                if (_waveNumber > 50) // More conservative after wave 50
                {
                    waveMultiplier = 50 + ((_waveNumber - 50) / 2);
                }

                double creepMultiplier = _multiplier;
                if (_multiplier >= 20) // More conservative after multiplier level 20
                {
                    creepMultiplier = 20 + ((_multiplier - 20) / 2);
                }

                // The first factor shrinks as the multiplier rises and turns negative above 50
                // (50/51 is below 1, 51/50 above), so at such multipliers this term lowers the
                // health.
                double waveRush = (1.0 - (_multiplier / (101.0 - _multiplier))) * waveMultiplier * creepMultiplier;
                _creepHealth = (int)((10.0 - (_multiplier / 15.0)) * _multiplier + waveRush);
            }

            if (_timeBeforeStart == TimeSpan.Zero)
            {
                // Whole seconds, 40 + m/2 - w/4 with integer division and a floor of 15:
                // multiplier 10 at wave 60 waits 40 + 5 - 15 = 30 s.
                _timeBeforeStart = new TimeSpan(0, 0, Math.Max(15, 40 + (_multiplier / 2) - (_waveNumber / 4)));
                _fixedStartTime = false;
            }
            else if (_fixedStartTime == null)
            {
                _fixedStartTime = true;
            }

            if (_timeBetweenSpawns == TimeSpan.Zero)
            {
                // Drops 5 ms per multiplier level and per wave, down to 250 ms: multiplier 10 at
                // wave 60 gives 1100 - 50 - 300 = 750 ms. Boss waves replace this with 2000 ms
                // before the type adjustment.
                int milliseconds = Math.Max(250, 1100 - (5 * _multiplier) - (5 * _waveNumber));

                if (IsBossWave)
                {
                    milliseconds = 2000;
                }

                // Checks the single CreepType, not the list: Speedy turns 750 ms into 525 ms, and
                // Tough turns it into 1050 ms.
                if (this.CreepType == CreepType.Speedy || this.CreepType == CreepType.BossSpeedy)
                {
                    milliseconds = (int)(milliseconds * 0.7f);
                }
                else if (this.CreepType == CreepType.Tough || this.CreepType == CreepType.BossTough)
                {
                    milliseconds = (int)(milliseconds * 1.4f);
                }

                _timeBetweenSpawns = new TimeSpan(0, 0, 0, 0, milliseconds);
            }

            if (_spawnCount == 0)
            {
                if (IsBossWave)
                {
                    // Multiplier 10 gives ceil(2.0) = 2 bosses, and any multiplier from 1 to 5
                    // gives 1.
                    _spawnCount = (int)Math.Ceiling(_multiplier * 0.2);
                }
                else
                {
                    // Multiplier 10 at wave 60 gives 10 + 5 + 30 = 45 creeps, with 100 as the cap.
                    _spawnCount = Math.Min(100, 10 + (_multiplier / 2) + (_waveNumber / 2));
                }
            }
        }

        /// <summary>
        /// Returns the next pre-built creep and plays the matching sound, or returns null once the
        /// count or the queue runs out.
        /// </summary>
        public Creep Spawn(TimeSpan spawnTime)
        {
            Creep createdCreep = null;

            if ((_spawnCount > 0) && _createdCreeps.Count > 0)
            {
                createdCreep = _createdCreeps[0];
                _createdCreeps.Remove(createdCreep);
                --_spawnCount;

                if (IsBossWave)
                {
                    Sound.Play("Boss Spawn");
                }
                else
                {
                    Sound.Play("Creep Spawn");
                }
            }

            _spawnedAt = spawnTime;
            return createdCreep;
        }

        #region Dispose
        /// <summary>
        /// Only creeps still queued are disposed; those already returned by Spawn have left the
        /// list. The flag makes repeated calls do nothing.
        /// </summary>
        protected void Dispose(bool all)
        {
            if (!_isDisposed)
            {
                if (_createdCreeps != null)
                {
                    foreach (Creep creep in _createdCreeps)
                    {
                        creep.Dispose();
                    }

                    _createdCreeps = null;
                }
            }

            _isDisposed = true;
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }
        #endregion

        #region Info
        /// <summary>
        /// Produces text such as "Speedy : 45 x 0.75": the type, or Multiple Types / Multiple
        /// Bosses when several are listed, then the creeps left and the spawn interval in seconds.
        /// Boss detection here uses the name prefix rather than the enum order.
        /// </summary>
        public override string ToString()
        {
            string creepType = _creepType.ToString();
            if (_creepTypes.Count == 1)
            {
                creepType = _creepTypes[0].ToString();
            }
            else if (this.CreepTypes.Count > 1)
            {
                creepType = _creepTypes[0].ToString().StartsWith("Boss") ? "Multiple Bosses" : "Multiple Types";
            }

            return string.Format("{0} : {1} x {2}", creepType, this.SpawnCount, this.TimeBetweenSpawns.TotalSeconds);
        }
        #endregion

        #region Serialization
        /// <summary>
        /// A fresh wave starts with an empty type list, so DeserializeV1 appending to it yields
        /// exactly the stored types.
        /// </summary>
        public static CreepWave Deserialize(BinaryReader reader)
        {
            CreepWave creepWave = new CreepWave();      
            Deserialize(creepWave, reader);

            return creepWave;
        }

        /// <summary>
        /// The leading Int32 picks the reader; the rest of the stream must follow the layout that
        /// the same version's writer produced.
        /// </summary>
        public static void Deserialize(CreepWave creepWave, BinaryReader reader)
        {
            Version version = (Version)reader.ReadInt32();

            DeserializeDelegate method = null;
            if (!_deserializationMethods.TryGetValue(version, out method))
            {
                throw new IndexOutOfRangeException("Unrecognized CreepWave version");
            }

            method(creepWave, reader);
        }

        public static void Serialize(CreepWave creepWave, BinaryWriter writer)
        {
            Serialize(creepWave, writer, _currentVersion);
        }

        /// <summary>
        /// The version tag is written before the lookup, so an unknown version leaves that tag in
        /// the stream when the exception is thrown.
        /// </summary>
        public static void Serialize(CreepWave creepWave, BinaryWriter writer, Version version)
        {
            writer.Write((int)version);

            SerializeDelegate method = null;
            if (!_serializationMethods.TryGetValue(version, out method))
            {
                throw new IndexOutOfRangeException("Unrecognized CreepWave version");
            }

            method(creepWave, writer);
        }

        /// <summary>
        /// Field order here is the file format, and DeserializeV1 must read in the same order.
        /// Times are stored as Int64 ticks, and the type list as a count followed by one Int32 per
        /// type. The multiplier and the fixed-start flag are not written.
        /// </summary>
        private static void SerializeV1(CreepWave creepWave, BinaryWriter writer)
        {
            writer.Write(creepWave._waveNumber);
            writer.Write(creepWave._creepHealth);
            writer.Write(creepWave._payoutPerCreep);
            writer.Write(creepWave._spawnCount);
            writer.Write((Int32)creepWave._creepType);
            writer.Write(creepWave._timeBeforeStart.Ticks);
            writer.Write(creepWave._timeBetweenSpawns.Ticks);
            writer.Write(creepWave._spawnedAt.Ticks);
            writer.Write(creepWave._creepTypes.Count);
            for (int i = 0; i < creepWave._creepTypes.Count; ++i)
            {
                writer.Write((Int32)creepWave._creepTypes[i]);
            }
        }

        /// <summary>
        /// Appends to the existing type list rather than replacing it, so reading into a wave that
        /// already has types keeps the old entries in front.
        /// </summary>
        private static void DeserializeV1(CreepWave creepWave, BinaryReader reader)
        {
            creepWave._waveNumber = reader.ReadInt32();
            creepWave._creepHealth = reader.ReadInt32();
            creepWave._payoutPerCreep = reader.ReadInt32();
            creepWave._spawnCount = reader.ReadInt32();
            creepWave._creepType = (CreepType)reader.ReadInt32();
            creepWave._timeBeforeStart = new TimeSpan(reader.ReadInt64());
            creepWave._timeBetweenSpawns = new TimeSpan(reader.ReadInt64());
            creepWave._spawnedAt = new TimeSpan(reader.ReadInt64());

            Int32 creepTypeCount = reader.ReadInt32();
            for (int i = 0; i < creepTypeCount; ++i)
            {
                creepWave._creepTypes.Add((CreepType)reader.ReadInt32());
            }
        }
        #endregion
    }
}
