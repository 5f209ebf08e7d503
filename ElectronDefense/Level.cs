/*
 * Builds and runs one playable level from a LevelProperties record. With a player, the constructor
 * crops the grid to its occupied tiles. Initialize then fills unset properties from the level
 * number and attaches backdrop, grid, cursor, creep spawner, coin spawner and tower collection as
 * children. Each Update runs the children; with a player it also settles destroyed and escaped
 * creeps against cash, score and health, and advances the level from Active to Failing/Failed or
 * Completing/Complete. Save and Load pass LevelProperties through a binary file. A loaded level
 * has no player, so cropping, defaults and state updates are skipped.
 */
using System;
using System.Collections.Generic;
using System.IO;

using NortaZo.Core;
using NortaZo.HexGrid;
using NortaZo.Graphics;

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace TD
{
  public class Level : HierarchicalSceneItem
  {
    /// <summary>
    /// Backdrop names chosen by level. Initialize uses (level / 4) % 9 as the index, so levels 1–3
    /// use index 0, levels 4–7 use index 1, and level 36 wraps back to index 0.
    /// </summary>
    static private List<string> _backdrops = new List<string>(9)
    {
     "matrix",
     "circuit",
     "crackly",
     "stained_glass",
     "topo",
     "squares",
     "cloudy",
     "lego",
     "points"
    };

    private TDGame _tdGame;

    private LevelProperties _levelProperties = null;
    private LevelState _state = LevelState.Active;
    private GameCursor _cursor = null;


    /// <summary>
    /// Scratch list that UpdateCreeps reuses each frame; Initialize sizes it to the spawner's total
    /// creep count.
    /// </summary>
    private List<Creep> _deletedCreeps = null;


    private HierarchicalSceneItem _backdropSceneItem = null;
    private HierarchicalSceneItem _cursorSceneItem = null;
    private HierarchicalSceneItem _gridSceneItem = null;

    private CreepSpawn _creepSpawn = null;
    private CoinSpawn _coinSpawn = null;
    private TowerCollection _towerCollection = null;
    private Player _player;

    public LevelProperties LevelProperties
    {
      get { return _levelProperties; }
    }

    public LevelState State
    {
      get { return _state; }
    }

    public TimeSpan EndLevelBuffer
    {
      get { return _endLevelBuffer; }
    }
    /// <summary>
    /// Countdown between entering Failing or Completing and reaching Failed or Complete.
    /// UpdateState sets it to 1 s or 2 s and reduces it by the elapsed time each frame.
    /// </summary>
    private TimeSpan _endLevelBuffer = TimeSpan.Zero;

    public int LevelNumber
    {
      get { return _levelProperties.LevelNumber; }
      set { _levelProperties.LevelNumber = value; }
    }

    public int StartingCash
    {
      get { return _levelProperties.StartingCash; }
      set { _levelProperties.StartingCash = value; }
    }

    public int StartingHealth
    {
      get { return _levelProperties.StartingHealth; }
      set { _levelProperties.StartingHealth = value; }
    }

    public TimeSpan TimeBetweenWaves
    {
      get { return _levelProperties.TimeBetweenWaves; }
      set { _levelProperties.TimeBetweenWaves = value; }
    }

    public Grid Grid
    {
      get { return _levelProperties.Grid; }
    }

    /// <summary>
    /// Built lazily from AvailableTowerNames on the first read while the cache is empty. Later
    /// changes to the names are not reflected until the cache is empty again. Any TowerType outside
    /// the seven handled ones throws.
    /// </summary>
    public List<TowerInfo> AvailableTowers
    {
      get
      {
        if (_availTowers.Count == 0)
        {
          foreach (TowerType tt in _levelProperties.AvailableTowerNames)
          {
            switch (tt)
            {
              case TowerType.Wall:
                _availTowers.Add(TowerBase.TowerInfo);
                break;

              case TowerType.Gun:
                _availTowers.Add(GunTower.TowerInfo);
                break;

              case TowerType.Freeze:
                _availTowers.Add(FreezeTower.TowerInfo);
                break;

              case TowerType.Laser:
                _availTowers.Add(LaserTower.TowerInfo);
                break;

              case TowerType.Burn:
                _availTowers.Add(BurnTower.TowerInfo);
                break;

              case TowerType.Teleport:
                _availTowers.Add(TeleportTower.TowerInfo);
                break;

              case TowerType.Boost:
                _availTowers.Add(BoostTower.TowerInfo);
                break;

              default:
                throw new Exception("Unhandled Tower Type");
            }
          }
        }

        return _availTowers;
      }
      // Replaces the cache and rebuilds AvailableTowerNames, in list order, by matching each
      // entry's Name against the known tower infos. An unknown name throws after the names list
      // has already been cleared and partly refilled.
      set
      {
        _availTowers = value;
        _levelProperties.AvailableTowerNames.Clear();
        foreach (IUpgrade tower in _availTowers)
        {
          if (tower.Name == TowerBase.TowerInfo.Name)
            _levelProperties.AvailableTowerNames.Add(TowerType.Wall);

          else if (tower.Name == GunTower.TowerInfo.Name)
            _levelProperties.AvailableTowerNames.Add(TowerType.Gun);

          else if (tower.Name == FreezeTower.TowerInfo.Name)
            _levelProperties.AvailableTowerNames.Add(TowerType.Freeze);

          else if (tower.Name == TowerBase.TowerInfo.Name)
            _levelProperties.AvailableTowerNames.Add(TowerType.Wall);

          else if (tower.Name == LaserTower.TowerInfo.Name)
            _levelProperties.AvailableTowerNames.Add(TowerType.Laser);

          else if (tower.Name == BurnTower.TowerInfo.Name)
            _levelProperties.AvailableTowerNames.Add(TowerType.Burn);

          else if (tower.Name == TeleportTower.TowerInfo.Name)
            _levelProperties.AvailableTowerNames.Add(TowerType.Teleport);

          else if (tower.Name == BoostTower.TowerInfo.Name)
            _levelProperties.AvailableTowerNames.Add(TowerType.Boost);

          else
            throw new Exception("Unhandled Tower Type");
        }
      }
    }

    public CreepSpawn CreepSpawn
    {
      get { return _creepSpawn; }
      set { _creepSpawn = value; }
    }

    public CoinSpawn CoinSpawn
    {
      get { return _coinSpawn; }
      set { _coinSpawn = value; }
    }

    public TowerCollection TowerCollection
    {
      get { return _towerCollection; }
    }

    public GameCursor Cursor
    {
      get { return _cursor; }
    }

    /// <summary>
    /// Cache behind AvailableTowers; Dispose sets it to null.
    /// </summary>
    private List<TowerInfo> _availTowers = new List<TowerInfo>(7);

    public static int GetStartingHealth(int levelNumber)
    {
      return 10;
    }

    /// <summary>
    /// Base cash is (77 + n) * n * 0.75, truncated, then raised to the next multiple of 10, with
    /// floors for the first three levels. For n = 4: 81 * 4 * 0.75 = 243, and (10 - 3) % 10 = 7
    /// makes it 250. For n = 1: 58 rounds to 60, then the floor lifts it to 125. For n = 3: exactly
    /// 180, which the outer % 10 leaves unchanged, then the floor lifts it to 200.
    /// </summary>
    public static int GetStartingCash(int levelNumber, int playerCash)
    {
      double mod = 0.75;
      int cash = (int)((77 + levelNumber) * (levelNumber) * mod); 
      cash += ((10 - (cash % 10)) % 10);
      if (levelNumber == 1 && cash < 125)
        return 125;
      if (levelNumber == 2 && cash < 175)
        return 175;
      if (levelNumber == 3 && cash < 200)
        return 200;
      return cash;
    }

    /// <summary>
    /// Same quadratic as the starting cash but with factor 1.25 and no rounding. For n = 4: 81 * 4
    /// * 1.25 = 405. For n = 1: 97.5, truncated to 97.
    /// </summary>
    public static int GetCreepPayout(int levelNumber, int playerCash)
    {
      double mod = 1.25;
      return (int)((77 + levelNumber) * (levelNumber) * mod);
    }

    /// <summary>
    /// Scales an existing payout by 1.25 and truncates, e.g. 405 becomes 506.
    /// </summary>
    public static int AdjustCreepPayout(int levelNumber, int playerCash, int creepPayout)
    {
      double mod = 1.25;
      return (int)(creepPayout * mod);
    }

    /// <summary>
    /// The shared camera is reset before any child is attached to it. Cropping happens only with a
    /// player, and always before Initialize reads the grid.
    /// </summary>
    public Level(LevelProperties levelProperties, Player player)
      : base(TDGame.Instance.Camera)
    {
      _tdGame = TDGame.Instance;
      _tdGame.ResetCamera();
      _levelProperties = levelProperties;
      _player = player;

      #region Crop Level
      if (_player != null)
      {
        // Bounding box of all tiles that are not missing; the box is then copied so that its
        // top-left corner lands at row 0, column 0 of a new grid.
        int minRow = int.MaxValue;
        int minCol = int.MaxValue;
        int maxRow = int.MinValue;
        int maxCol = int.MinValue;

        for (int r = 0; r < _levelProperties.Grid.Height; r++)
          for (int c = 0; c < _levelProperties.Grid.Width; c++)
            if (_levelProperties.Grid[r, c].IsMissing == false)
            {
              minRow = Math.Min(minRow, r);
              minCol = Math.Min(minCol, c);
              maxRow = Math.Max(maxRow, r);
              maxCol = Math.Max(maxCol, c);
            }

        // want to keep even rows
        if (minRow % 2 == 1)
          --minRow;

        // Stepping minRow back to an even index shifts every row by an even count, so each copied
        // row keeps its parity. The box may gain one extra row at the top: if rows 3–9 are
        // occupied, rows 2–9 are copied, a height of 8.
        Grid newGrid = new Grid(maxCol - minCol + 1, maxRow - minRow + 1);

        for (int r = 0; r < newGrid.Height; r++)
        {
          for (int c = 0; c < newGrid.Width; c++)
          {

            // The new grid's own world position for this cell is read before the slot is replaced.
            // The clone is then placed at its new location rather than keeping the source tile's
            // position, and its row and column are reset to the new indices.
            Vector3 newWorldPos = newGrid[r, c]._worldPosition;
            newGrid[r, c] = (GridTile)_levelProperties.Grid[r + minRow, c + minCol].Clone();
            newGrid[r, c].Row = r;
            newGrid[r, c].Column = c;
            newGrid[r, c].SetWorldPosition(ref newWorldPos);
          }
        }

        // fix that stupid cache problem for teleport tiles
        foreach (ExitTile et in newGrid.ExitTiles)
        {
          // For each cloned entrance, every exit listed on its source-grid counterpart is mapped
          // to the cell shifted by the crop offset. That new-grid tile is added only if it is a
          // TeleportExitTile.
          if (et is TeleportEntranceTile)
          {
            if (_levelProperties.Grid.GetGridTile(et.Row + minRow, et.Column + minCol) is TeleportEntranceTile)
            {
              TeleportEntranceTile tele = _levelProperties.Grid.GetGridTile(et.Row + minRow, et.Column + minCol) as TeleportEntranceTile;
              foreach (TeleportExitTile oldExitTile in tele.ValidTeleportExits)
              {
                TeleportExitTile newExitTile = newGrid[oldExitTile.Row - minRow, oldExitTile.Column - minCol] as TeleportExitTile;
                if (newExitTile != null)
                  (et as TeleportEntranceTile).ValidTeleportExits.Add(newExitTile);
              }
            }
          }
        }

        // The path finder is sized to the cropped dimensions before the cropped grid replaces the
        // original in the properties.
        PathFinder.Initialize(newGrid.Width, newGrid.Height);

        _levelProperties.Grid = newGrid;

      }
      #endregion

      Initialize(player);
    }

    public override void Render()
    {
      base.Render();
    }

    /// <summary>
    /// Fills unset level properties, but only when a player is attached. It then builds the
    /// children in a fixed order: backdrop, grid, cursor, creep spawner, coin spawner and towers.
    /// </summary>
    private void Initialize(Player player)
    {
      // Passed unchanged to CreepSpawn.
      double creepAdjust = 0.2;

      if (player != null)
      {
        int intLevelNumber = _levelProperties.LevelNumber;
        // A CreepMultiplier of 1 counts as unset and is replaced by the level number; any other
        // value becomes the effective level for every lookup below. Level 7 with multiplier 1 sets
        // the multiplier to 7, while level 7 with multiplier 10 uses level 10's data and defaults.
        if (_levelProperties.CreepMultiplier == 1)
          _levelProperties.CreepMultiplier = intLevelNumber; 
        else
          intLevelNumber = _levelProperties.CreepMultiplier;
        LevelInfo levelInfo;
        // Level info is looked up by zero-based index, hence the - 1.
        Levels.GetLevelInfo(_levelProperties.GameType, intLevelNumber - 1, out levelInfo);

        // Zero means unset for payout, cash and health. Cash and health are always overwritten
        // from levelInfo first, so the formulas apply only when levelInfo holds zero.
        if (_levelProperties.TotalCreepPayout == 0)
          _levelProperties.TotalCreepPayout = GetCreepPayout(intLevelNumber, player.Cash);

        _levelProperties.StartingCash = levelInfo.StartingCash;
        if (_levelProperties.StartingCash == 0)
          _levelProperties.StartingCash = GetStartingCash(intLevelNumber, player.Cash);

        _levelProperties.StartingHealth = levelInfo.StartingHealth;
        if (_levelProperties.StartingHealth == 0)
          _levelProperties.StartingHealth = GetStartingHealth(intLevelNumber);

        // Default towers unlock every four levels from level 4. Level 12 gets Wall, Gun, Freeze,
        // Laser and Boost; Burn follows at 16 and Teleport at 20.
        if (_levelProperties.AvailableTowerNames.Count == 0)
        {
          _levelProperties.AvailableTowerNames.Add(TowerType.Wall);
          _levelProperties.AvailableTowerNames.Add(TowerType.Gun);
          if (intLevelNumber >= 4)
            _levelProperties.AvailableTowerNames.Add(TowerType.Freeze);
          if (intLevelNumber >= 8)
            _levelProperties.AvailableTowerNames.Add(TowerType.Laser);
          if (intLevelNumber >= 12)
            _levelProperties.AvailableTowerNames.Add(TowerType.Boost);
          if (intLevelNumber >= 16)
            _levelProperties.AvailableTowerNames.Add(TowerType.Burn);
          if (intLevelNumber >= 20)
            _levelProperties.AvailableTowerNames.Add(TowerType.Teleport);
        }

        // The default wave gap is 45 s minus one second per four levels, never below 15 s. Level
        // 10 gives 43 s, and the floor is reached at level 120.
        if (_levelProperties.TimeBetweenWaves == TimeSpan.Zero)
          _levelProperties.TimeBetweenWaves = new TimeSpan(0, 0, Math.Max(15, 45 - (intLevelNumber / 4)));

        if (string.IsNullOrEmpty(_levelProperties.Backdrop))
        {
          int backdropIndex = (intLevelNumber / 4) % _backdrops.Count;
          _levelProperties.Backdrop = _backdrops[backdropIndex];
          if (_levelProperties.Backdrop == "shift")
          {
            _levelProperties.BackdropType = BackdropType.Scrolling;
            _levelProperties.BackdropSpeed = 32;
          }
        }
      }

      // A shifting backdrop is wrapped in a scene item centred on its own middle and scaled to 736
      // by 414. A scrolling backdrop is itself the scene item and is added directly. Any other
      // BackdropType adds no backdrop.
      if (_levelProperties.BackdropType == BackdropType.Shifting)
      {
        _backdropSceneItem = new HierarchicalSceneItem(_tdGame.Camera, new ShiftingBackdrop(_levelProperties.Backdrop));
        _backdropSceneItem.Center.X = 0.5f;
        _backdropSceneItem.Center.Y = 0.5f;
        _backdropSceneItem.Center.Z = 0.0f;
        _backdropSceneItem.Scale.X = 736f;
        _backdropSceneItem.Scale.Y = 414f;
        _backdropSceneItem.Scale.Z = 1f;
        _backdropSceneItem.Position.X = -0.5f;
        _backdropSceneItem.Position.Y = -0.5f;
        _backdropSceneItem.Position.Z = 0.0f;
        base.Add(_backdropSceneItem);
      }
      else if (_levelProperties.BackdropType == BackdropType.Scrolling)
      {
        _backdropSceneItem = new ScrollingBackdrop(_levelProperties.Backdrop, _levelProperties.BackdropSpeed);
        base.Add(_backdropSceneItem);
      }

      // The grid and the cursor share this level's camera, and the cursor is built on the same
      // grid.
      _gridSceneItem = new HierarchicalSceneItem(_camera, _levelProperties.Grid);
      base.Add(_gridSceneItem);

      _cursor = new GameCursor(_levelProperties.Grid, _tdGame, _camera);
      _cursorSceneItem = new HierarchicalSceneItem(_camera, _cursor);
      base.Add(_cursorSceneItem);

      // The last argument tells the spawner whether a player is attached. Presizing _deletedCreeps
      // to the total creep count means the per-frame list never needs to grow.
      _creepSpawn = new CreepSpawn(_levelProperties.CreepWaves, _levelProperties.CreepMultiplier, _levelProperties.TotalCreepPayout, creepAdjust, _levelProperties.Grid, player != null);
      base.Add(_creepSpawn);
      _deletedCreeps = new List<Creep>(_creepSpawn.TotalCreepCount);

      // The replication pool is set up only for a played level, not for one loaded from a file.
      if(player != null)
        CreepReplicationPool.Initialize(_creepSpawn, _levelProperties.Grid);

      // The coin cap grows with the multiplier: 5 gives 5 / 2 + 1 = 3, and 1 gives 1. The spawner
      // also receives a 10-second TimeSpan.
      int coinMax = _levelProperties.CreepMultiplier / 2 + 1;
      _coinSpawn = new CoinSpawn(coinMax, new TimeSpan(0, 0, 10), _levelProperties.Grid);
      base.Add(_coinSpawn);

      _towerCollection = new TowerCollection();
      base.Add(_towerCollection);
    }

    /// <summary>
    /// Waves are renumbered 1..n in list order before writing, so stored numbers match their
    /// positions. FileMode.Create overwrites any existing file.
    /// </summary>
    internal static void Save(Level level, string fileName)
    {
      for(int i = 0; i < level.CreepSpawn.Waves.Count; ++i)
      {
        level.CreepSpawn.Waves[i].WaveNumber = i + 1;
      }

      FileStream fs = new FileStream(fileName, FileMode.Create, FileAccess.ReadWrite);
      BinaryWriter binaryWriter = new BinaryWriter(fs);
      LevelProperties.Serialize(level.LevelProperties, binaryWriter);
      binaryWriter.Close();
    }

    static void SaveScreenshot(Level level, string fileName)
    {
    }

    /// <summary>
    /// Reads the properties only; the finally block closes the reader and its stream even if
    /// deserialization throws. The level is built without a player, so it gets no cropping, no
    /// default filling and no game-state updates.
    /// </summary>
    internal static Level Load(string fileName)
    {
      FileStream fs = new FileStream(fileName, FileMode.Open);
      BinaryReader binaryReader = new BinaryReader(fs);
      LevelProperties levelProperties;
      try
      {
        levelProperties = LevelProperties.Deserialize(binaryReader);
      }
      finally
      {
        binaryReader.Close();
      }

      return new Level(levelProperties, null);
    }

    /// <summary>
    /// Children update first. Creep settlement runs only while Active, but the state machine runs
    /// on every frame that has a player, so the end-of-level countdowns can finish.
    /// </summary>
    public override void Update(ref TimeSpan time, ref TimeSpan elapsedTime)
    {
      base.Update(ref time, ref elapsedTime);

      if (_player != null)
      {
        if (_state == LevelState.Active)
          UpdateCreeps(ref time, ref elapsedTime);
        UpdateState(ref time, ref elapsedTime);
      }
    }

    #region Update Helper
    /// <summary>
    /// Destroyed creeps add their Payout to both cash and score. Escaped creeps cost one health,
    /// and the decrement is skipped when health is already zero. Creeps already flagged Delete
    /// elsewhere are removed too. Removal waits for a second loop so SpawnedCreeps is not changed
    /// while it is being enumerated, and each creep is disposed before it is removed.
    /// </summary>
    private void UpdateCreeps(ref TimeSpan time, ref TimeSpan elapsedTime)
    {
      _deletedCreeps.Clear();
      foreach (Creep creep in _creepSpawn.SpawnedCreeps)
      {
        if (creep.State == CreepState.Destroyed)
        {
          _player.Cash += creep.Payout;
          _player.Score += creep.Payout;
          creep.Delete = true;
        }
        else if (creep.State == CreepState.Escaped)
        {
          if (_player.Health != 0)
            --_player.Health;
          creep.Delete = true;
        }

        if (creep.Delete == true)
        {
          _deletedCreeps.Add(creep);
        }
      }

      foreach (Creep creep in _deletedCreeps)
      {
        creep.Dispose();
        _creepSpawn.SpawnedCreeps.Remove(creep);
      }
    }

    /// <summary>
    /// Active moves to Failing when health reaches zero, with a 1 s countdown and all sound faded.
    /// It moves to Completing when spawning has finished and no spawned creeps remain, with a 2 s
    /// countdown and only the music faded. Health is checked first, so a frame where both hold
    /// counts as a failure.
    /// </summary>
    private void UpdateState(ref TimeSpan time, ref TimeSpan elapsedTime)
    {
      // The countdown can drop below zero by up to one frame's elapsed time; the transitions below
      // clamp it back to zero.
      if (_endLevelBuffer > TimeSpan.Zero)
        _endLevelBuffer -= elapsedTime;

      if (_state == LevelState.Active)
      {
        if (_player.Health <= 0)
        {
          _state = LevelState.Failing;
          _endLevelBuffer = new TimeSpan(0, 0, 1);
          Sound.Fade(FadeDirection.Out, new TimeSpan(0, 0, 1));
          XInputHelper.ActiveGamePad.Mute();
        }
        else if (_creepSpawn.SpawnedCreeps.Count == 0 && _creepSpawn.FinishedSpawning)
        {
          _state = LevelState.Completing;
          _endLevelBuffer = new TimeSpan(0, 0, 2);
          Sound.FadeMusic(FadeDirection.Out, new TimeSpan(0, 0, 2));
          XInputHelper.ActiveGamePad.Mute();
        }
      } // EO LevelState.Active
      else if (_state == LevelState.Failing)
      {
        if (_endLevelBuffer <= TimeSpan.Zero)
        {
          _endLevelBuffer = TimeSpan.Zero;
          // Detaching the spawners and tower collection from the children takes them out of the
          // scene, but the fields still hold them so Dispose can release them.
          _state = LevelState.Failed;

          _children.Remove(_creepSpawn);
          _children.Remove(_coinSpawn);
          _children.Remove(_towerCollection);
        }
      } // EO LevelState.Failing
      else if (_state == LevelState.Completing)
      {
        if (_endLevelBuffer <= TimeSpan.Zero)
        {
          _endLevelBuffer = TimeSpan.Zero;
          _state = LevelState.Complete;
          _children.Remove(_creepSpawn);
          _children.Remove(_coinSpawn);
          _children.Remove(_towerCollection);
        }
      } // EO LevelState.Completing
    }
    #endregion

    #region IDisposable Implementation
    /// <summary>
    /// The owned-object cleanup runs once, guarded by _isDisposed, and the base is always called
    /// afterwards. Available towers are disposed only when they are Tower instances, and the cursor
    /// reference is only cleared.
    /// </summary>
    protected override void Dispose(bool all)
    {
      if (!_isDisposed)
      {
        if (_levelProperties != null)
        {
          _levelProperties.Dispose();
          _levelProperties = null;
        }
        if (_cursor != null)
        {
          _cursor = null;
        }

        if (_backdropSceneItem != null)
        {
          _backdropSceneItem.Dispose();
          _backdropSceneItem = null;
        }
        if (_cursorSceneItem != null)
        {
          _cursorSceneItem.Dispose();
          _cursorSceneItem = null;
        }
        if (_gridSceneItem != null)
        {
          _gridSceneItem.Dispose();
          _gridSceneItem = null;
        }

        if (_creepSpawn != null)
        {
          _creepSpawn.Dispose();
          _creepSpawn = null;
        }
        if (_coinSpawn != null)
        {
          _coinSpawn.Dispose();
          _coinSpawn = null;
        }
        if (_availTowers != null)
        {
          foreach (IUpgrade tower in _availTowers)
          {
            if (tower is Tower)
              (tower as Tower).Dispose();
          }
          _availTowers = null;
        }

        if (_towerCollection != null)
        {
          _towerCollection.Dispose();
          _towerCollection = null;
        }
      }

      base.Dispose(all);
      _isDisposed = true;
    }
    #endregion
  }
}
