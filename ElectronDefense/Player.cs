/*
 * Keeps one player's saved options and progress: volumes, cursor speed, display and control
 * toggles, a safe-area rectangle, gamma, the last levels played, and per-game-type lists of
 * per-level best stats, plus a working set of stats for the level in play. SetCurrentStats fills
 * the working set from a level's record before play, and UpdateLevelStats merges it back
 * afterwards as the best of both. UpdateLevelStats, Reset and most setters raise DataChanged.
 * Saving writes a version number and then dispatches through a version-to-method table. Loading
 * reads that number and picks the matching reader; on an unrecognized version it rereads the file
 * from its start with the v1 layout.
 */
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using System.IO;

namespace TD {
    public class Player : IPlayerData, ISaveable {
        /// <summary>
        /// The numeric value is the int32 written at the head of every saved stream. v2 adds
        /// rumble, camera-swap, upgrade-while-building and gamma fields to the v1 layout. Numbers
        /// already written must keep their values so old saves still dispatch.
        /// </summary>
        public enum Version : int {
            v1 = 10,
            v2 = 11
        }

        #region Fields

        /// <summary>
        /// Version written by Save and by the two-argument Serialize. Moving it to a new version
        /// needs matching entries in both method tables below.
        /// </summary>
        static Version _currentVersion = Player.Version.v2;
        /// <summary>
        /// Working stats for the level being played. The Cash through SellUpgrade properties read
        /// and write this object, not the per-level records.
        /// </summary>
        PlayerStat _currentStats = new PlayerStat();
        /// <summary>
        /// Per-level records for each game type, indexed by zero-based level. Lists are created
        /// lazily by the indexer and padded with empty PlayerStat entries on demand.
        /// </summary>
        Dictionary<GameType, List<PlayerStat>> _levelStats;
        /// <summary>
        /// These initial values are replaced by the Settings defaults in the constructor.
        /// </summary>
        float _musicVolume = 0.5f;
        float _effectsVolume = 0.5f;
        float _cursorSpeed = 0.5f;
        bool _musicMuted;
        bool _effectsMuted;
        bool _showCreepHealth = true;
        bool _showTowerUpgrade = true;
        bool _autoSelectTower;
        bool _showTips = true;
        bool _rumbleEnabled = true;
        bool _swapCameraRadialControls = true;
        bool _upgradeWhileBuildMode = true;
        bool _safeAreaDefined;
        int _safeTop;
        int _safeBottom;
        int _safeLeft;
        int _safeRight;
        float _gammaAdjustment;
        int _lastPlayedCampaignLevel;
        int _lastPlayedEternalLevel;

        #endregion

        #region Properties

        /// <summary>
        /// Never returns null. A missing game type gets an empty list added on first access, so
        /// even a read changes the dictionary, though without raising DataChanged.
        /// </summary>
        public List<PlayerStat> this[GameType gameType] {
            get {
                if(!_levelStats.ContainsKey(gameType))
                    _levelStats.Add(gameType, new List<PlayerStat>());
                return _levelStats[gameType];
            }
        }

        public int Cash {
            get { return _currentStats.Cash; }
            set {
                _currentStats.Cash = value;
                OnDataChanged();
            }
        }

        /// <summary>
        /// Unlike the neighbouring stats, setting Health raises no DataChanged. SetCurrentStats
        /// derives it from medals, and it is neither merged into records nor saved.
        /// </summary>
        public int Health {
            get { return _currentStats.Health; }
            set { _currentStats.Health = value; }
        }

        public int Score {
            get { return _currentStats.Score; }
            set {
                _currentStats.Score = value;
                OnDataChanged();
            }
        }

        /// <summary>
        /// A medal can only be gained here. Assigning false leaves an existing medal in place, yet
        /// DataChanged fires on every assignment. For example, with Medal true, setting false keeps
        /// it true and still raises the event.
        /// </summary>
        public bool Medal {
            get { return _currentStats.Medal; }
            set {
                if(_currentStats.Medal != value) {
                    if(value) {
                        _currentStats.Medal = value;
                    }
                }
                OnDataChanged();
            }
        }

        public int DamageUpgrade {
            get { return _currentStats.DamageUpgrade; }
            set {
                _currentStats.DamageUpgrade = value;
                OnDataChanged();
            }
        }

        public int RangeUpgrade {
            get { return _currentStats.RangeUpgrade; }
            set {
                _currentStats.RangeUpgrade = value;
                OnDataChanged();
            }
        }

        public int SpeedUpgrade {
            get { return _currentStats.SpeedUpgrade; }
            set {
                _currentStats.SpeedUpgrade = value;
                OnDataChanged();
            }
        }

        public int PayoutUpgrade {
            get { return _currentStats.PayoutUpgrade; }
            set {
                _currentStats.PayoutUpgrade = value;
                OnDataChanged();
            }
        }

        public int CostUpgrade {
            get { return _currentStats.CostUpgrade; }
            set {
                _currentStats.CostUpgrade = value;
                OnDataChanged();
            }
        }

        public bool SellUpgrade {
            get { return _currentStats.SellUpgrade; }
            set {
                _currentStats.SellUpgrade = value;
                OnDataChanged();
            }
        }

        /// <summary>
        /// Input is clamped to 0..1 first, so 1.4 stores 1.0. Only an actual change is pushed to
        /// Sound and raises DataChanged. The constructor and the loaders write the field directly
        /// and never touch Sound.
        /// </summary>
        public float MusicVolume {
            get { return _musicVolume; }
            set {
                value = MathHelper.Clamp(value, 0f, 1f);
                if (_musicVolume != value) {
                    _musicVolume = value;

                    Sound.MusicVolume = _musicVolume;
                    OnDataChanged();
                }
            }
        }

        /// <summary>
        /// Same clamp-then-compare rule as MusicVolume, applied to Sound.EffectsVolume.
        /// </summary>
        public float EffectsVolume {
            get { return _effectsVolume; }
            set {
                value = MathHelper.Clamp(value, 0f, 1f);
                if (_effectsVolume != value) {
                    _effectsVolume = value;

                    Sound.EffectsVolume = _effectsVolume;
                    OnDataChanged();
                }
            }
        }

        /// <summary>
        /// Clamped to 0..1 like the volumes, but the change reaches other code only through
        /// DataChanged.
        /// </summary>
        public float CursorSpeed {
            get { return _cursorSpeed; }
            set {
                value = MathHelper.Clamp(value, 0f, 1f);
                if (_cursorSpeed != value) {
                    _cursorSpeed = value;

                    OnDataChanged();
                }
            }
        }

        /// <summary>
        /// Gets or sets if the player chose to mute the music separately from the master volume.
        /// </summary>
        public bool MusicMuted {
            get { return _musicMuted; }
            set {
                _musicMuted = value;
                OnDataChanged();
            }
        }

        /// <summary>
        /// Gets or sets if the player chose to mute the effets separately from the master volume.
        /// </summary>
        public bool EffectsMuted {
            get { return _effectsMuted; }
            set {
                _effectsMuted = value;
                OnDataChanged();
            }
        }

        /// <summary>
        /// These toggles store the value and raise DataChanged on every assignment, even of the
        /// same value, unlike the volume setters.
        /// </summary>
        public bool ShowCreepHealth {
            get { return _showCreepHealth; }
            set { _showCreepHealth = value; OnDataChanged(); }
        }

        public bool ShowTowerUpgrade {
            get { return _showTowerUpgrade; }
            set { _showTowerUpgrade = value; OnDataChanged(); }
        }

        public bool AutoSelectTower {
            get { return _autoSelectTower; }
            set { _autoSelectTower = value; OnDataChanged(); }
        }

        public bool ShowTips {
            get { return _showTips; }
            set { _showTips = value; OnDataChanged(); }
        }

        public bool RumbleEnabled {
            get { return _rumbleEnabled; }
            set { _rumbleEnabled = value; OnDataChanged(); }
        }

        public bool SwapCameraRadialControls {
            get { return _swapCameraRadialControls; }
            set { _swapCameraRadialControls = value; OnDataChanged(); }
        }

        public bool UpgradeWhileBuildMode {
            get { return _upgradeWhileBuildMode; }
            set { _upgradeWhileBuildMode = value; OnDataChanged(); }
        }

        public bool SafeAreaDefined {
            get { return _safeAreaDefined; }
            set { _safeAreaDefined = value; OnDataChanged(); }
        }

        /// <summary>
        /// The four safe-area edges are saved in top, left, bottom, right order, which differs from
        /// the order of these properties.
        /// </summary>
        public int SafeAreaTop {
            get { return _safeTop; }
            set { _safeTop = value; OnDataChanged(); }
        }

        public int SafeAreaBottom {
            get { return _safeBottom; }
            set { _safeBottom = value; OnDataChanged(); }
        }

        public int SafeAreaLeft {
            get { return _safeLeft; }
            set { _safeLeft = value; OnDataChanged(); }
        }

        public int SafeAreaRight {
            get { return _safeRight; }
            set { _safeRight = value; OnDataChanged(); }
        }

        public float GammaAdjustment {
            get { return _gammaAdjustment; }
            set { _gammaAdjustment = value; OnDataChanged(); }
        }

        public int LastPlayedCampaignLevel {
            get { return _lastPlayedCampaignLevel; }
            set { _lastPlayedCampaignLevel = value; OnDataChanged(); }
        }

        public int LastPlayedEternalLevel {
            get { return _lastPlayedEternalLevel; }
            set { _lastPlayedEternalLevel = value; OnDataChanged(); }
        }
        #endregion

        #region Constructor

        /// <summary>
        /// Needs TDGame.Instance and its Settings to exist, so a Player cannot be built before the
        /// game is. Fields not set here, such as the mute flags, show-tips and the safe area, keep
        /// their field initializers.
        /// </summary>
        public Player() {
            _levelStats = new Dictionary<GameType, List<PlayerStat>>();

            Settings settings = TDGame.Instance.Settings;

            _cursorSpeed = settings.DefaultCursorSpeed;
            _musicVolume = settings.DefaultMusicVolume;
            _gammaAdjustment = settings.DefaultGammaAdjustment;
            _effectsVolume = settings.DefaultEffectsVolume;

            _showCreepHealth = settings.DefaultShowCreepHealth;
            _showTowerUpgrade = settings.DefaultShowTowerUpgrade;
            _autoSelectTower = settings.DefaultAutoSelectTower;

            _rumbleEnabled = settings.DefaultRumbleEnabled;
            _swapCameraRadialControls = settings.DefaultSwapCameraRadialControls;
            _upgradeWhileBuildMode = settings.DefaultUpgradeWhileBuildMode;
        }

        #endregion

        #region Methods

        /// <summary>
        /// Sets the current stats.  If levelNumber is negative,
        /// it will reset the player's stats with no cash, score, or upgrades.  Otherwise, the current
        /// stats will be set based on the database.
        /// </summary>
        public void SetCurrentStats(GameType gameType, int levelNumber) {
            // A negative level means no record applies. A fresh, empty set replaces the current
            // stats, and no list is padded.
            if(levelNumber < 0) {
                _currentStats = new PlayerStat();
                return;
            }

            // Pads the list with empty records until index levelNumber exists. For level 3 on an
            // empty list, four entries are added.
            while(this[gameType].Count <= levelNumber) {
                this[gameType].Add(new PlayerStat());
            }
            // The working set is built from the level's record, then Health is overwritten with
            // the medal count over levels 0 through levelNumber inclusive. For example, with
            // medals on levels 0 and 2 and levelNumber 2, Health becomes 2. No DataChanged is
            // raised here.
            _currentStats = new PlayerStat(this[gameType][levelNumber]);
            _currentStats.Health = GetAdditionalHealth(gameType, levelNumber + 1);
        }

        /// <summary>
        /// Updates the stats for a particular level. This should only be done if the player's
        /// current stats are better than recorded in the database.
        /// </summary>
        public void UpdateLevelStats(GameType gameType, int levelNumber) {
            // Same padding as SetCurrentStats, so recording a level past the end leaves empty
            // records for the skipped levels.
            while(this[gameType].Count <= levelNumber) {
                this[gameType].Add(new PlayerStat());
            }
            // Each field becomes the better of the working value and the record: the maximum for
            // counts, logical or for flags. With a working Score of 500 and a recorded 800, both
            // end at 800. The working set itself changes too, and Health is not merged.
            _currentStats.Cash = Math.Max(_currentStats.Cash, this[gameType][levelNumber].Cash);
            _currentStats.Medal = _currentStats.Medal || this[gameType][levelNumber].Medal;
            _currentStats.Score = Math.Max(_currentStats.Score, this[gameType][levelNumber].Score);
            _currentStats.CostUpgrade = Math.Max(_currentStats.CostUpgrade, this[gameType][levelNumber].CostUpgrade);
            _currentStats.DamageUpgrade = Math.Max(_currentStats.DamageUpgrade, this[gameType][levelNumber].DamageUpgrade);
            _currentStats.PayoutUpgrade = Math.Max(_currentStats.PayoutUpgrade, this[gameType][levelNumber].PayoutUpgrade);
            _currentStats.RangeUpgrade = Math.Max(_currentStats.RangeUpgrade, this[gameType][levelNumber].RangeUpgrade);
            _currentStats.SellUpgrade = _currentStats.SellUpgrade || this[gameType][levelNumber].SellUpgrade;
            _currentStats.SpeedUpgrade = Math.Max(_currentStats.SpeedUpgrade, this[gameType][levelNumber].SpeedUpgrade);

            // The merged working set becomes the level's record, and DataChanged lets listeners
            // see the new best.
            this[gameType][levelNumber] = _currentStats;
            OnDataChanged();

        }

        /// <summary>
        /// Gets the additional player health available to the player for each medal in the
        /// database that is before the current level.  This assumes the current level is complete
        /// and has a medal, but checks the database to make sure it hasn't been fudged.
        /// </summary>
        public int GetAdditionalHealth(GameType gameType, int levelNumber) {
            // Counts medalled records at zero-based indices below levelNumber, skipping indices
            // past the list without padding it, so levelNumber 0 or less returns 0. With records
            // [medal, none, medal], levelNumber 2 gives 1 and levelNumber 3 gives 2.
            int additionalHealth = 0;
            for(int i = 0; i < levelNumber; i++) {
                if(i < this[gameType].Count)
                    additionalHealth += this[gameType][i].Medal ? 1 : 0;
            }
            return additionalHealth;
        }


        /// <summary>
        /// levelNumber is one-based here: level 3 checks the record at index 2, and a list shorter
        /// than that gives false.
        /// </summary>
        public bool HasMedalled(GameType gameType, int levelNumber) {
            return levelNumber - 1 < this[gameType].Count && this[gameType][levelNumber - 1].Medal;
        }

        /// <summary>
        /// Clears progress, working stats and the last-played levels only. Volumes, toggles, safe
        /// area and gamma are kept.
        /// </summary>
        public void Reset() {
            _currentStats = new PlayerStat();
            _levelStats = new Dictionary<GameType, List<PlayerStat>>();
            _lastPlayedCampaignLevel = 0;
            _lastPlayedEternalLevel = 0;
            OnDataChanged();
        }
        #endregion

        #region ISaveable Members

        /// <summary>
        /// Always writes the current version's layout.
        /// </summary>
        public void Save(BinaryWriter writer) {
            Serialize(this, writer);
        }

        public void Load(BinaryReader reader) {
            Deserialize(this, reader);
        }

        /// <summary>
        /// Builds a new Player with Settings defaults, then overwrites it from the stream. Anything
        /// the chosen layout does not carry keeps those defaults.
        /// </summary>
        public static Player Deserialize(BinaryReader reader) {
            Player player = new Player();
            Deserialize(player, reader);
            return player;
        }

        public static void Deserialize(Player player, BinaryReader reader) {
            // Only IndexOutOfRangeException leads to the fallback below. Other read errors, such
            // as running out of stream, propagate unchanged.
            try {
                // The first int32 picks the reader. An unknown number becomes the same exception
                // the catch below handles.
                Version version = (Version) reader.ReadInt32();
                DeserializeDelegate method = null;

                if(!_deserializationMethods.TryGetValue(version, out method)) {
                    throw new IndexOutOfRangeException("Unrecognized Player version");
                }

                method(player, reader);
            }
            catch(IndexOutOfRangeException) {
                // Reopens the file behind the reader by name, which needs its base stream to be a
                // FileStream, and reads it from byte zero with the v1 layout without consuming a
                // version number first. Reset drops any progress the failed attempt loaded, while
                // v2-only fields keep their prior values. Any failure is rethrown as
                // IndexOutOfRangeException with the cause inside, and the second reader is closed
                // either way.
                FileStream stream = new FileStream((reader.BaseStream as FileStream).Name, FileMode.Open, FileAccess.Read);
                BinaryReader reader2 = new BinaryReader(stream);

                try {
                    player.Reset();
                    _deserializationMethods[Player.Version.v1](player, reader2);
                }
                catch(Exception e) {
                    throw new IndexOutOfRangeException("Unrecognized Player version", e);
                }
                finally {
                    reader2.Close();
                }
            }
        }

        public static void Serialize(Player player, BinaryWriter writer) {
            Serialize(player, writer, _currentVersion);
        }

        /// <summary>
        /// The version number is written before the lookup, so an unknown version leaves those four
        /// bytes in the output ahead of the exception.
        /// </summary>
        public static void Serialize(Player player, BinaryWriter writer, Version version) {
            writer.Write((int) version);

            SerializeDelegate method = null;

            if(!_serializationMethods.TryGetValue(version, out method)) {
                throw new IndexOutOfRangeException("Unrecognized Player version");
            }

            method(player, writer);
        }

        /// <summary>
        /// The layout must mirror DeserializeV2 field for field. At BinaryWriter's sizes the
        /// settings take 50 bytes: three floats, ten bools, four safe-area ints, gamma and two
        /// level ints. Each stat record then takes 30 bytes, seven int32s and two bools.
        /// </summary>
        private static void SerializeV2(Player player, BinaryWriter writer) {
            writer.Write(player._cursorSpeed);
            writer.Write(player._musicVolume);
            writer.Write(player._effectsVolume);
            writer.Write(player._musicMuted);
            writer.Write(player._effectsMuted);
            writer.Write(player._showCreepHealth);
            writer.Write(player._showTowerUpgrade);
            writer.Write(player._autoSelectTower);
            writer.Write(player._showTips);
            writer.Write(player._rumbleEnabled);
            writer.Write(player._swapCameraRadialControls);
            writer.Write(player._upgradeWhileBuildMode);
            writer.Write(player._safeAreaDefined);
            writer.Write(player._safeTop);
            writer.Write(player._safeLeft);
            writer.Write(player._safeBottom);
            writer.Write(player._safeRight);
            writer.Write(player._gammaAdjustment);

            writer.Write(player._lastPlayedCampaignLevel);
            writer.Write(player._lastPlayedEternalLevel);

            // Level stats follow as a game-type count, then for each type its int key, its record
            // count and its records. One type with two levels takes 4 + 4 + 4 + 2 × 30 = 72 bytes.
            writer.Write(player._levelStats.Count);
            foreach(KeyValuePair<GameType, List<PlayerStat>> KVP in player._levelStats) {
                writer.Write((int)KVP.Key);
                writer.Write(KVP.Value.Count);
                foreach(PlayerStat stat in KVP.Value) {
                    writer.Write(stat.Cash);
                    writer.Write(stat.Score);
                    writer.Write(stat.Medal);
                    writer.Write(stat.DamageUpgrade);
                    writer.Write(stat.RangeUpgrade);
                    writer.Write(stat.SpeedUpgrade);
                    writer.Write(stat.PayoutUpgrade);
                    writer.Write(stat.CostUpgrade);
                    writer.Write(stat.SellUpgrade);
                }
            }
        }

        /// <summary>
        /// Reads exactly the sequence SerializeV2 writes. It neither clamps volumes, updates Sound
        /// nor raises DataChanged.
        /// </summary>
        private static void DeserializeV2(Player player, BinaryReader reader) {
            player._cursorSpeed = reader.ReadSingle();
            player._musicVolume = reader.ReadSingle();
            player._effectsVolume = reader.ReadSingle();
            player._musicMuted = reader.ReadBoolean();
            player._effectsMuted = reader.ReadBoolean();
            player._showCreepHealth = reader.ReadBoolean();
            player._showTowerUpgrade = reader.ReadBoolean();
            player._autoSelectTower = reader.ReadBoolean();
            player._showTips = reader.ReadBoolean();
            player._rumbleEnabled = reader.ReadBoolean();
            player._swapCameraRadialControls = reader.ReadBoolean();
            player._upgradeWhileBuildMode = reader.ReadBoolean();
            player._safeAreaDefined = reader.ReadBoolean();
            player._safeTop = reader.ReadInt32();
            player._safeLeft = reader.ReadInt32();
            player._safeBottom = reader.ReadInt32();
            player._safeRight = reader.ReadInt32();
            player._gammaAdjustment = reader.ReadSingle();

            player._lastPlayedCampaignLevel = reader.ReadInt32();
            player._lastPlayedEternalLevel = reader.ReadInt32();

            int count = reader.ReadInt32();
            int statCount;
            GameType gameType;
            // The dictionary is replaced, not merged, so loaded records fully supersede what the
            // player held. A game type repeated in the stream makes Dictionary.Add throw.
            player._levelStats = new Dictionary<GameType, List<PlayerStat>>();
            for(int loopCounter = 0; loopCounter < count; loopCounter++) {
                gameType = (GameType)reader.ReadInt32();
                statCount = reader.ReadInt32();
                player._levelStats.Add(gameType, new List<PlayerStat>(statCount));
                for(int i = 0; i < statCount; i++) {
                    PlayerStat stat = new PlayerStat();

                    stat.Cash = reader.ReadInt32();
                    stat.Score = reader.ReadInt32();
                    stat.Medal = reader.ReadBoolean();
                    stat.DamageUpgrade= reader.ReadInt32();
                    stat.RangeUpgrade= reader.ReadInt32();
                    stat.SpeedUpgrade= reader.ReadInt32();
                    stat.PayoutUpgrade = reader.ReadInt32();
                    stat.CostUpgrade = reader.ReadInt32();
                    stat.SellUpgrade = reader.ReadBoolean();

                    player._levelStats[gameType].Add(stat);
                }
            }
        }

        /// <summary>
        /// v1 layout: the v2 settings without rumble, camera swap, upgrade-while-building and
        /// gamma, 43 bytes in all, followed by the same level-stats section.
        /// </summary>
        private static void SerializeV1(Player player, BinaryWriter writer) {
            writer.Write(player._cursorSpeed);
            writer.Write(player._musicVolume);
            writer.Write(player._effectsVolume);
            writer.Write(player._musicMuted);
            writer.Write(player._effectsMuted);
            writer.Write(player._showCreepHealth);
            writer.Write(player._showTowerUpgrade);
            writer.Write(player._autoSelectTower);
            writer.Write(player._showTips);
            writer.Write(player._safeAreaDefined);
            writer.Write(player._safeTop);
            writer.Write(player._safeLeft);
            writer.Write(player._safeBottom);
            writer.Write(player._safeRight);

            writer.Write(player._lastPlayedCampaignLevel);
            writer.Write(player._lastPlayedEternalLevel);

            writer.Write(player._levelStats.Count);
            foreach(KeyValuePair<GameType, List<PlayerStat>> KVP in player._levelStats) {
                writer.Write((int)KVP.Key);
                writer.Write(KVP.Value.Count);
                foreach(PlayerStat stat in KVP.Value) {
                    writer.Write(stat.Cash);
                    writer.Write(stat.Score);
                    writer.Write(stat.Medal);
                    writer.Write(stat.DamageUpgrade);
                    writer.Write(stat.RangeUpgrade);
                    writer.Write(stat.SpeedUpgrade);
                    writer.Write(stat.PayoutUpgrade);
                    writer.Write(stat.CostUpgrade);
                    writer.Write(stat.SellUpgrade);
                }
            }
        }

        /// <summary>
        /// Leaves the four v2-only fields untouched, so they keep whatever the Player already held.
        /// </summary>
        private static void DeserializeV1(Player player, BinaryReader reader) {
            player._cursorSpeed = reader.ReadSingle();
            player._musicVolume = reader.ReadSingle();
            player._effectsVolume = reader.ReadSingle();
            player._musicMuted = reader.ReadBoolean();
            player._effectsMuted = reader.ReadBoolean();
            player._showCreepHealth = reader.ReadBoolean();
            player._showTowerUpgrade = reader.ReadBoolean();
            player._autoSelectTower = reader.ReadBoolean();
            player._showTips = reader.ReadBoolean();
            player._safeAreaDefined = reader.ReadBoolean();
            player._safeTop = reader.ReadInt32();
            player._safeLeft = reader.ReadInt32();
            player._safeBottom = reader.ReadInt32();
            player._safeRight = reader.ReadInt32();

            player._lastPlayedCampaignLevel = reader.ReadInt32();
            player._lastPlayedEternalLevel = reader.ReadInt32();

            int count = reader.ReadInt32();
            int statCount;
            GameType gameType;
            player._levelStats = new Dictionary<GameType, List<PlayerStat>>();
            for(int loopCounter = 0; loopCounter < count; loopCounter++) {
                gameType = (GameType) reader.ReadInt32();
                statCount = reader.ReadInt32();
                player._levelStats.Add(gameType, new List<PlayerStat>(statCount));
                for(int i = 0; i < statCount; i++) {
                    PlayerStat stat = new PlayerStat();

                    stat.Cash = reader.ReadInt32();
                    stat.Score = reader.ReadInt32();
                    stat.Medal = reader.ReadBoolean();
                    stat.DamageUpgrade = reader.ReadInt32();
                    stat.RangeUpgrade = reader.ReadInt32();
                    stat.SpeedUpgrade = reader.ReadInt32();
                    stat.PayoutUpgrade = reader.ReadInt32();
                    stat.CostUpgrade = reader.ReadInt32();
                    stat.SellUpgrade = reader.ReadBoolean();

                    player._levelStats[gameType].Add(stat);
                }
            }
        }

        private delegate void DeserializeDelegate(Player player, BinaryReader reader);

        private delegate void SerializeDelegate(Player player, BinaryWriter writer);

        /// <summary>
        /// Version-to-reader table used by Deserialize. The fallback also calls the v1 entry
        /// directly, so that entry must stay.
        /// </summary>
        private static Dictionary<Version, DeserializeDelegate> _deserializationMethods =
            new Dictionary<Version, DeserializeDelegate> {
                {Version.v1, DeserializeV1},
                {Version.v2, DeserializeV2}
            };

        /// <summary>
        /// Version-to-writer table. Every Version that can be saved needs an entry here and one in
        /// the reader table.
        /// </summary>
        private static Dictionary<Version, SerializeDelegate> _serializationMethods =
            new Dictionary<Version, SerializeDelegate> {
                {Version.v1, SerializeV1},
                {Version.v2, SerializeV2}
            };

        /// <summary>
        /// Raised by OnDataChanged with this Player as sender and null EventArgs. The setters,
        /// UpdateLevelStats and Reset call it, but loading does not.
        /// </summary>
        public event EventHandler DataChanged;

        public void OnDataChanged() {
            if(DataChanged != null)
                DataChanged(this, null);
        }

        #endregion
    }
}
