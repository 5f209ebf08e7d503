#region File Description
//-----------------------------------------------------------------------------
// CreepSpawn
//
// Description: Represents a set of creeps that belong to a specific wave
//-----------------------------------------------------------------------------
#endregion

#region Using Directives

using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using NortaZo.Core;

#endregion

namespace TD
{
    /// <summary>
    /// Drives wave spawning for one play session. The constructor splits a total payout across the
    /// waves and sets their start delays. Spawn is called every update with the elapsed time; it
    /// advances its own clock, starts waves on a timer and emits creeps. ForceNextWave moves the
    /// first queued wave into the spawning list. Spawned creeps go into a collection that is added
    /// as a child scene item.
    /// </summary>
    public class CreepSpawn : HierarchicalSceneItem
    {
        #region Fields

        /// <summary>
        /// Static, so every CreepSpawn shares it. The constructor and ForceNextWave set it to
        /// whether the next wave waits for a manual start, meaning the time to the next wave is
        /// TimeSpan.MaxValue.
        /// </summary>
        private static bool _isWaiting;     // Returns true when the next wave is waiting to spawn

        Random _random = new Random();

        Grid _grid;
        /// <summary>
        /// Spawn tiles from the grid with teleport exits left out; the constructor hands this list
        /// to every wave.
        /// </summary>
        List<SpawnTile> _spawnGridLocations;
        /// <summary>
        /// Waves not yet started, in order; ForceNextWave always takes index 0 and then removes it.
        /// </summary>
        List<CreepWave> _waves;

        /// <summary>
        /// Waves that have started and still have creeps to emit; a wave leaves once its SpawnCount
        /// is zero or below.
        /// </summary>
        List<CreepWave> _spawning;
        /// <summary>
        /// Scratch list reused on each Spawn call for the waves to remove after the loop, because
        /// removing from Spawning inside its own foreach would throw.
        /// </summary>
        List<CreepWave> _finishedWaves;
        CreepCollection _spawnedCreeps;

        int _totalWaveCount;
        int _totalCreepCount;

        /// <summary>
        /// Clock built from the elapsed times passed to Spawn, or replaced by ForceNextWave's
        /// argument; all wave timing is measured against it.
        /// </summary>
        TimeSpan _totalGameTime = TimeSpan.Zero;
        TimeSpan _currentWaveStart = TimeSpan.Zero;
        /// <summary>
        /// Countdown shown to the player; TimeSpan.MaxValue means the next wave waits for a manual
        /// ForceNextWave.
        /// </summary>
        TimeSpan _timeToNextWave = TimeSpan.Zero;
        /// <summary>
        /// Delay after the current wave's start before the next wave is forced. A negative value
        /// means no automatic start, and zero means there is no next wave.
        /// </summary>
        TimeSpan _timeBetweenWaves = TimeSpan.Zero;
        /// <summary>
        /// Sum of the time skipped by starting waves before their timer ran out.
        /// </summary>
        TimeSpan _totalEarlyStart = TimeSpan.Zero;

        CreepWave _currentWave;
        CreepWave _nextWave;

        bool _playerIsStalling;
        /// <summary>
        /// How long after the last wave starts, with nothing left to spawn, before PlayerIsStalling
        /// turns true; the constructor sets it to three minutes.
        /// </summary>
        TimeSpan _stallThreshold;

        #endregion

        #region Properties

        public static bool IsWaitingToSpawn
        {
            get { return _isWaiting; }
        }

        public Grid Grid
        {
            get { return _grid; }
            set { _grid = value; }
        }

        public List<SpawnTile> SpawnGridLocations
        {
            get { return _spawnGridLocations; }
        }

        List<CreepWave> Spawning
        {
            get { return _spawning; }
        }

        public List<CreepWave> Waves
        {
            get { return _waves; }
        }

        public int CurrentWave
        {
            get { return _currentWave == null ? 0 : _currentWave.WaveNumber; }
        }

        public string CurrentWaveType
        {
            get { return _currentWave == null ? string.Empty : _currentWave.WaveInfo.WaveType; }
        }

        public string CurrentWaveDescription
        {
            get { return _currentWave == null ? string.Empty : _currentWave.WaveInfo.WaveDescription; }
        }

        public Color CurrentWaveColor
        {
            get { return _currentWave == null ? Color.Black : _currentWave.WaveInfo.WaveColor; }
        }

        public string CurrentWaveHealth
        {
            get { return _currentWave == null ? string.Empty : _currentWave.WaveInfo.WaveHealth; }
        }

        public string CurrentWavePayout
        {
            get { return _currentWave == null ? string.Empty : _currentWave.WaveInfo.WavePayout; }
        }

        public int NextWave
        {
            get { return _nextWave == null ? 0 : _nextWave.WaveNumber; }
        }

        public string NextWaveType
        {
            get { return _nextWave == null ? string.Empty : _nextWave.WaveInfo.WaveType; }
        }

        public string NextWaveDescription
        {
            get { return _nextWave == null ? string.Empty : _nextWave.WaveInfo.WaveDescription; }
        }

        public Color NextWaveColor
        {
            get { return _nextWave == null ? Color.Black : _nextWave.WaveInfo.WaveColor; }
        }

        public string NextWaveHealth
        {
            get { return _nextWave == null ? string.Empty : _nextWave.WaveInfo.WaveHealth; }
        }

        public string NextWavePayout
        {
            get { return _nextWave == null ? string.Empty : _nextWave.WaveInfo.WavePayout; }
        }

        public double TimeToNextWave
        {
            // Rounded to a tenth of a second, so 12.34 s reads as 12.3. While the spawner waits
            // for a manual start the field holds TimeSpan.MaxValue, so this returns that value's
            // very large second count.
            get { return _currentWave == null || _nextWave == null ? 0.0 : System.Math.Round(_timeToNextWave.TotalSeconds, 1); }
        }

        public int TotalWaveCount
        {
            get { return _totalWaveCount; }
        }

        public int TotalCreepCount
        {
            get { return _totalCreepCount; }
            set { _totalCreepCount = value; }
        }

        public TimeSpan TimeBetweenWaves
        {
            get { return _timeBetweenWaves; }
            set { _timeBetweenWaves = value; }
        }

        public bool FinishedSpawning
        {
            // True once no wave is queued and none is still emitting; creeps already spawned may
            // still be alive.
            get { return _waves.Count == 0 && Spawning.Count == 0; }
        }

        public CreepCollection SpawnedCreeps
        {
            get { return _spawnedCreeps; }
        }

        public TimeSpan TotalEarlyStart
        {
            get { return _totalEarlyStart; }
        }

        public float PercentComplete
        {
            // Uses the current wave's WaveNumber, so wave 3 of 12 gives 0.25. With zero waves this
            // is 0/0 in float, which is NaN.
            get { return (float)CurrentWave / (float)TotalWaveCount; }
        }

        public bool WaitingToSpawn
        {
            // Per-instance form of the static IsWaitingToSpawn, read straight from this spawner's
            // countdown.
            get { return _timeToNextWave == TimeSpan.MaxValue; }
        }

        public bool PlayerIsStalling
        {
            get { return _playerIsStalling; }
        }

        #endregion

        #region Initialization

        /// <summary>
        /// Gives boss waves a quarter of the total payout.
        /// </summary>
        public CreepSpawn(List<CreepWave> creepWaves, int multiplier, int totalPayout, Grid grid, bool setupWaves)
            : this(creepWaves, multiplier, totalPayout, 0.25, grid, setupWaves)
        {
        }

        public CreepSpawn(List<CreepWave> creepWaves, int multiplier, int totalPayout, double bossPayoutPercentage, Grid grid, bool setupWaves)
            : base(TDGame.Instance.Camera)
        {
            _waves = creepWaves;
            _finishedWaves = new List<CreepWave>(_waves.Count);
            _spawning = new List<CreepWave>(_waves.Count);

            _totalWaveCount = _waves.Count;

            _grid = grid;

            // Starts with a negative gap so Spawn never forces the first wave by itself;
            // ForceNextWave must start it.
            _timeBetweenWaves = new TimeSpan(0, 0, -1);
            _timeToNextWave = TimeSpan.MaxValue;
            
            _spawnGridLocations = new List<SpawnTile>();
            foreach (SpawnTile spawnTile in _grid.SpawnTiles)
            {
                // Teleport exits count as spawn tiles on the grid but are kept out of the list
                // waves spawn from.
                if (!(spawnTile is TeleportExitTile))
                {
                    _spawnGridLocations.Add(spawnTile);
                }
            }

            int commonSpawnCount = 0;
            int bossSpawnCount = 0;
            foreach (CreepWave wave in _waves)
            {
                if (setupWaves)
                {
                    // Only when setupWaves is set are the waves' multipliers overwritten.
                    wave.Multiplier = multiplier;
                }

                // These totals size the creep collection below and split the payout into a boss
                // pool and a common pool.
                _totalCreepCount += wave.SpawnCount;

                if (wave.IsBossWave)
                {
                    bossSpawnCount += wave.SpawnCount;
                }
                else
                {
                    commonSpawnCount += wave.SpawnCount;
                }
            }

            _spawnedCreeps = new CreepCollection(_totalCreepCount);
            
            // With totalPayout 1000 at 0.25, bossPayout is 250 and 750 is left for common creeps;
            // the cast drops any fraction.
            int bossPayout = (int)(totalPayout * bossPayoutPercentage);
            totalPayout -= bossPayout;

            // Integer split, with the count floored at 1 so it never divides by zero. 250 over 4
            // boss creeps gives 62 each, leaving 2.
            int bossPayoutPerCreep = bossPayout / System.Math.Max(bossSpawnCount, 1);
            int remainingBossPayout = bossPayout - (bossSpawnCount * bossPayoutPerCreep);

            // Same split for common creeps: 750 over 40 gives 18 each, leaving 30 for the loop
            // below.
            int commonPayoutPerCreep = totalPayout / System.Math.Max(commonSpawnCount, 1);
            int remainingPayout = totalPayout - commonSpawnCount * commonPayoutPerCreep;

            int waveCount = _waves.Count;
            int giftPerCreep;

            // Go through waves backwards, handing out the leftover payout and shortening the wait before any wave that follows a boss
            for (int i = waveCount - 1; i >= 0; --i)
            {
                giftPerCreep = 0;

                if (_waves[i].IsBossWave)
                {
                    giftPerCreep = bossPayoutPerCreep;
                    // While leftover remains, a whole wave gets one extra per creep and the
                    // leftover drops by that wave's SpawnCount. Starting from the last wave, 2
                    // leftover over a 4-creep boss wave pays 63 each and takes the leftover to -2.
                    if (remainingBossPayout > 0)
                    {
                        giftPerCreep++;
                        remainingBossPayout -= _waves[i].SpawnCount;
                    }
                }
                else
                {
                    giftPerCreep = commonPayoutPerCreep;
                    if (remainingPayout > 0)
                    {
                        // With 30 leftover and waves of 10 creeps at the end, the last three waves
                        // pay 19 per creep and earlier waves pay 18.
                        giftPerCreep++;
                        remainingPayout -= _waves[i].SpawnCount;
                    }
                }
                
                // Payout per creep is at least 1, so an empty pool still pays 1 per creep.
                _waves[i].Initialize(multiplier, System.Math.Max(giftPerCreep, 1), this, _grid, _spawnGridLocations, setupWaves);

                if (i > 0)
                {
                    // A wave that follows a boss wave starts sooner unless its start time is
                    // fixed; a 20 s wait becomes 12 s.
                    if (setupWaves && _waves[i - 1].IsBossWave && !_waves[i].FixedStartTime)
                    {
                        _waves[i].TimeBeforeStart = new TimeSpan((long)(_waves[i].TimeBeforeStart.Ticks * 0.6));
                    }
                }
            }

            // The first wave begins the count towards the next wave
            if (_waves.Count > 0)
            {
                // Only _nextWave is set here; _currentWave stays null, so the CurrentWave
                // properties report their defaults until the first ForceNextWave.
                _nextWave = _waves[0];
            }

            // Spawned creeps become a child of this scene item.
            Add(_spawnedCreeps);

            // Always true here, because _timeToNextWave was set to MaxValue above.
            _isWaiting = _timeToNextWave == TimeSpan.MaxValue;

            _stallThreshold = new TimeSpan(0, 3, 0);
        }

        #endregion

        #region Main

        /// <summary>
        /// Perfoms the actual spawn
        /// </summary>
        /// <param name="elapsedGameTime">Game time that has elapsed since last update</param>
        public void Spawn(TimeSpan elapsedGameTime)
        {
            _totalGameTime += elapsedGameTime;
            // Time since the current wave started; before any wave starts it is measured from
            // zero.
            TimeSpan currentWaveTime = _totalGameTime - _currentWaveStart;

            // With nothing queued or emitting, only the stall check runs, measured from the last
            // wave's start.
            if (_waves.Count == 0 && Spawning.Count == 0)
            {
                if (currentWaveTime >= _stallThreshold)
                {
                    _playerIsStalling = true;
                }
                return;
            }
            
            // The timer runs only for a positive gap. A negative gap (manual start) or a zero gap
            // (after the last wave) skips it.
            if (_timeBetweenWaves > TimeSpan.Zero)
            {
                _timeToNextWave = _timeBetweenWaves - currentWaveTime;
                if (currentWaveTime >= _timeBetweenWaves)
                {
                    // The gap has fully elapsed, so ForceNextWave adds nothing to the early-start
                    // total. It also resets _currentWaveStart, which restarts the countdown for
                    // the following wave.
                    ForceNextWave(_totalGameTime);
                }
            }

            _finishedWaves.Clear();
            foreach (CreepWave wave in Spawning)
            {
                TimeSpan totalWaveTime = _totalGameTime - wave.SpawnedAt;
                // A wave emits at most one creep per call. The first call after ForceNextWave
                // passes this check because SpawnedAt was set back by one interval.
                if (totalWaveTime >= wave.TimeBetweenSpawns)
                {
                    Creep creep = wave.Spawn(_totalGameTime);
                    // wave.Spawn may return null, and the wave is still checked for completion.
                    if (creep != null)
                    {                        
                        _spawnedCreeps.Add(creep);
                    }

                    if (wave.SpawnCount <= 0)
                    {
                        _finishedWaves.Add(wave);
                    }
                }
            }

            foreach (CreepWave wave in _finishedWaves)
            {
                Spawning.Remove(wave);
            }
        }

        /// <summary>
        /// Starts the first queued wave at once, whether its timer ran out or the player skipped
        /// ahead; does nothing when no wave is queued.
        /// </summary>
        public void ForceNextWave(TimeSpan gameTime)
        {
            if (_waves.Count > 0)
            {
                // The caller's time replaces the accumulated clock.
                _totalGameTime = gameTime;                

                TimeSpan waveDurationTime = _totalGameTime - _currentWaveStart;
                // A 30 s gap started after 18 s adds 12 s. With a zero or negative gap nothing is
                // added.
                if (waveDurationTime < _timeBetweenWaves && _timeBetweenWaves > TimeSpan.Zero)
                {
                    _totalEarlyStart += _timeBetweenWaves - waveDurationTime;
                }

                CreepWave wave = _waves[0];
                // Setting SpawnedAt back by one spawn interval makes the next Spawn call emit the
                // first creep immediately.
                wave.SpawnedAt = _totalGameTime - wave.TimeBetweenSpawns;

                Spawning.Add(wave);

                _currentWave = wave;
                _currentWaveStart = _totalGameTime;
                // Index 1 is used because index 0 is removed below, which leaves this wave at the
                // head of the queue.
                _nextWave = _waves.Count > 1 ? _waves[1] : null;

                if (_nextWave != null)
                {
                    // The gap comes from the following wave's own TimeBeforeStart; a negative
                    // value makes it wait for a manual start.
                    _timeBetweenWaves = _nextWave.TimeBeforeStart;
                    if (_timeBetweenWaves < TimeSpan.Zero)
                    {
                        _timeToNextWave = TimeSpan.MaxValue;
                    }
                    else
                    {
                        _timeToNextWave = _timeBetweenWaves;
                    }
                }
                else
                {
                    // After the last wave, a zero gap disables the timer in Spawn, and
                    // TimeToNextWave reports 0 because _nextWave is null.
                    _timeBetweenWaves = _timeToNextWave = TimeSpan.Zero;
                }

                _waves.RemoveAt(0);

                Sound.Play("Wave Spawn");
                _isWaiting = _timeToNextWave == TimeSpan.MaxValue;
            }
        }
        #endregion

        #region Disposable

        /// <summary>
        /// Cleanup any resources
        /// </summary>
        /// <param name="all">Called by GC?</param>
        protected override void Dispose(bool all)
        {
            // Guards against disposing the members twice; base.Dispose still runs on every call.
            if (!_isDisposed)
            {
                if (_grid != null)
                {
                    // The grid passed to the constructor is disposed here, so it can't be used
                    // once this spawner is disposed.
                    _grid.Dispose();
                    _grid = null;
                }

                if (_currentWave != null)
                {
                    _currentWave.Dispose();
                    _currentWave = null;
                }

                if (_nextWave != null)
                {
                    _nextWave.Dispose();
                    _nextWave = null;
                }

                if (_waves != null)
                {
                    foreach (CreepWave wave in _waves)
                    {
                        wave.Dispose();
                    }
                    _waves = null;
                }

                if (_spawnedCreeps != null)
                {
                    foreach (Creep creep in _spawnedCreeps)
                    {
                        creep.Dispose();
                    }
                    _spawnedCreeps = null;
                }

                if (_spawning != null)
                {
                    foreach (CreepWave wave in _spawning)
                    {
                        wave.Dispose();
                    }
                    _spawning = null;
                }

                // These tiles came from the grid and are disposed here one by one.
                if (_spawnGridLocations != null)
                {
                    foreach (GridTile gridTile in _spawnGridLocations)
                    {
                        gridTile.Dispose();
                    }
                    _spawnGridLocations = null;
                }
            }

            base.Dispose(all);
            _isDisposed = true;
        }

        #endregion
    }
}
