/*
 * Holds a level's settings (grid, creep waves, available towers, HUD popups, backdrop and payout
 * values) and reads and writes them in a versioned binary format. Each record starts with an Int32
 * version, and two static dictionaries map that version to its reader and writer methods. Adding a
 * format therefore means adding an enum value, both methods, and both dictionary entries.
 * Serialize writes the current version, v2, unless another is given; Deserialize accepts v1 or v2.
 * The v2 layout leaves out the level name, starting cash, starting health and a discarded integer
 * that v1 stores, so after a v2 load those properties keep their defaults and a v2 save does not
 * keep them.
 */
using System.Collections.Generic;
using NortaZo.HexGrid;
using System.IO;
using Microsoft.Xna.Framework;
using System;
using System.Diagnostics.CodeAnalysis;
using System.Diagnostics;
using NortaZo.Core;

namespace TD
{
  public class LevelProperties: IDisposable
  {
    /// <summary>
    /// These integer values are what appears at the start of a stored record, so existing values
    /// must not be renumbered.
    /// </summary>
    public enum Version: int { v1 = 0, v2 = 1 }
    
    private delegate void DeserializeDelegate(LevelProperties properties, BinaryReader reader);
    private delegate void SerializeDelegate(LevelProperties levelProperties, BinaryWriter writer);
    

    /// <summary>
    /// The instance is built with the protected constructor, so its grid is null until the reader
    /// fills it in.
    /// </summary>
    public static LevelProperties Deserialize(BinaryReader reader)
    {
      LevelProperties properties = new LevelProperties();
      
      Deserialize(properties, reader);
      
      return properties;
    }
    
    public static void Deserialize(LevelProperties properties, BinaryReader reader)
    {
      // Casting to the enum does not check the value, so the dictionary lookup is what rejects an
      // unknown version, with IndexOutOfRangeException.
      Version version = (Version)reader.ReadInt32();
      DeserializeDelegate deserializationDelegate = null;
      if (!_deserializationMethods.TryGetValue(version, out deserializationDelegate))
      {
        throw new IndexOutOfRangeException("Unrecognized LevelProperties version");
      }
      
      deserializationDelegate(properties, reader);
    }
    
    public static void Serialize(LevelProperties levelProperties, BinaryWriter writer)
    {
      // New data is always written in _currentVersion unless the three-argument overload chooses
      // otherwise.
      Serialize(levelProperties, writer, _currentVersion);
    }

    public static void Serialize(LevelProperties levelProperties, BinaryWriter writer, Version version)
    {
      writer.Write((int)version);
      SerializeDelegate serializationDelegate = null;
      if (!_serializationMethods.TryGetValue(version, out serializationDelegate))
      {
        throw new IndexOutOfRangeException("Unrecognized LevelProperties version");
      }
      
      serializationDelegate(levelProperties, writer);
    }
    
    /// <summary>
    /// Fields must be read in exactly the order SerializeV2 writes them. The lists are appended to
    /// rather than replaced, so this should run on a fresh instance.
    /// </summary>
    private static void DeserializeV2(LevelProperties levelProperties, BinaryReader reader)
    {
      levelProperties._gameType = (GameType)reader.ReadInt32();
      levelProperties._levelNumber = reader.ReadInt32();
      levelProperties._creepMultiplier = reader.ReadInt32();
      levelProperties._totalCreepPayout = reader.ReadInt32();
      levelProperties._backdrop = reader.ReadString();
      levelProperties._backdropType = (BackdropType)reader.ReadInt32();
      levelProperties._backdropSpeed = reader.ReadInt32();
      levelProperties._previewImage = reader.ReadString();
      // The wave interval is stored as an Int64 tick count and rebuilt with the TimeSpan(long)
      // constructor.
      levelProperties._timeBetweenWaves = new TimeSpan(reader.ReadInt64());
      // The grid reads its own section from the stream; the three counted lists follow it.
      levelProperties._grid = Grid.Deserialize(reader);
      
      // Each list is stored as an Int32 count followed by that many items, so a count of zero adds
      // nothing.
      int count = reader.ReadInt32();
      for (int i = 0; i < count; ++i)
      {
        CreepWave wave = CreepWave.Deserialize(reader);
        levelProperties._waves.Add(wave);
      }
      
      count = reader.ReadInt32();
      for (int i = 0; i < count; ++i)
      {
        levelProperties._availTowerNames.Add((TowerType)reader.ReadInt32());
      }

      count = reader.ReadInt32();
      for (int i = 0; i < count; ++i)
      {
        HUDPopupInfo popup = HUDPopupInfo.Deserialize(reader);
        levelProperties._popUps.Add(popup);
      }
    }

    /// <summary>
    /// This writes the same field order DeserializeV2 reads: scalars, grid, then waves, towers and
    /// popups, each prefixed by its count.
    /// </summary>
    private static void SerializeV2(LevelProperties levelProperties, BinaryWriter writer)
    {
      writer.Write((int)levelProperties._gameType);
      writer.Write(levelProperties._levelNumber);
      writer.Write(levelProperties._creepMultiplier);
      writer.Write(levelProperties._totalCreepPayout);
      // BinaryWriter.Write(string) throws on null, so a null backdrop or preview image is stored
      // as an empty string and reads back as one.
      writer.Write(levelProperties._backdrop != null ? levelProperties._backdrop : string.Empty);
      writer.Write((int)levelProperties._backdropType);
      writer.Write(levelProperties._backdropSpeed);
      writer.Write(levelProperties._previewImage != null ? levelProperties._previewImage : string.Empty);
      writer.Write(levelProperties._timeBetweenWaves.Ticks);
      Grid.Serialize(levelProperties._grid, writer);
      
      writer.Write(levelProperties._waves.Count);
      for (int i = 0; i < levelProperties._waves.Count; ++i)
      {
        CreepWave.Serialize(levelProperties._waves[i], writer);
      }
      
      writer.Write(levelProperties._availTowerNames.Count);
      for (int i = 0; i < levelProperties._availTowerNames.Count; ++i)
      {
        writer.Write((Int32)levelProperties._availTowerNames[i]);
      }

      writer.Write(levelProperties._popUps.Count);
      for (int i = 0; i < levelProperties._popUps.Count; ++i)
      {
        HUDPopupInfo.Serialize(levelProperties._popUps[i], writer);
      }
    }
    /// <summary>
    /// This matches the v2 order except for four extra values between the wave interval and the
    /// grid.
    /// </summary>
    private static void DeserializeV1(LevelProperties levelProperties, BinaryReader reader)
    {
      levelProperties._gameType = (GameType)reader.ReadInt32();
      levelProperties._levelNumber = reader.ReadInt32();
      levelProperties._creepMultiplier = reader.ReadInt32();
      levelProperties._totalCreepPayout = reader.ReadInt32();
      levelProperties._backdrop = reader.ReadString();
      levelProperties._backdropType = (BackdropType)reader.ReadInt32();
      levelProperties._backdropSpeed = reader.ReadInt32();
      levelProperties._previewImage = reader.ReadString();
      levelProperties._timeBetweenWaves = new TimeSpan(reader.ReadInt64());
      reader.ReadInt32(); //We throw this away now, since it's no longer used
      // Level name, starting cash and starting health are read only in the v1 layout.
      levelProperties._levelName = reader.ReadString();
      levelProperties._startingCash = reader.ReadInt32();
      levelProperties._startingHealth = reader.ReadInt32();
      levelProperties._grid = Grid.Deserialize(reader);
      
      int count = reader.ReadInt32();
      for (int i = 0; i < count; ++i)
      {
        CreepWave wave = CreepWave.Deserialize(reader);
        levelProperties._waves.Add(wave);
      }
      
      count = reader.ReadInt32();
      for (int i = 0; i < count; ++i)
      {
        levelProperties._availTowerNames.Add((TowerType)reader.ReadInt32());
      }

      count = reader.ReadInt32();
      for (int i = 0; i < count; ++i)
      {
        HUDPopupInfo popup = HUDPopupInfo.Deserialize(reader);
        levelProperties._popUps.Add(popup);
      }
    }

    private static void SerializeV1(LevelProperties levelProperties, BinaryWriter writer)
    {
      writer.Write((int)levelProperties._gameType);
      writer.Write(levelProperties._levelNumber);
      writer.Write(levelProperties._creepMultiplier);
      writer.Write(levelProperties._totalCreepPayout);
      writer.Write(levelProperties._backdrop != null ? levelProperties._backdrop : string.Empty);
      writer.Write((int)levelProperties._backdropType);
      writer.Write(levelProperties._backdropSpeed);
      writer.Write(levelProperties._previewImage != null ? levelProperties._previewImage : string.Empty);
      writer.Write(levelProperties._timeBetweenWaves.Ticks);
      // Keeping this placeholder integer preserves the v1 layout that DeserializeV1 expects.
      writer.Write(0); //We don't do anything with credits, so this is just serializing 0
      writer.Write(levelProperties._levelName);
      writer.Write(levelProperties._startingCash);
      writer.Write(levelProperties._startingHealth);
      Grid.Serialize(levelProperties._grid, writer);
      
      writer.Write(levelProperties._waves.Count);
      for (int i = 0; i < levelProperties._waves.Count; ++i)
      {
        CreepWave.Serialize(levelProperties._waves[i], writer);
      }
      
      writer.Write(levelProperties._availTowerNames.Count);
      for (int i = 0; i < levelProperties._availTowerNames.Count; ++i)
      {
        writer.Write((Int32)levelProperties._availTowerNames[i]);
      }

      writer.Write(levelProperties._popUps.Count);
      for (int i = 0; i < levelProperties._popUps.Count; ++i)
      {
        HUDPopupInfo.Serialize(levelProperties._popUps[i], writer);
      }
    }
    
    /// <summary>
    /// This is the version the two-argument Serialize writes.
    /// </summary>
    private static Version _currentVersion = Version.v2;
    /// <summary>
    /// Each Version value needs an entry in both dictionaries, otherwise reading or writing that
    /// version throws.
    /// </summary>
    private static Dictionary<Version, DeserializeDelegate> _deserializationMethods = new Dictionary<Version, DeserializeDelegate>() { { Version.v1, DeserializeV1 }, { Version.v2, DeserializeV2 } };
    private static Dictionary<Version, SerializeDelegate> _serializationMethods = new Dictionary<Version, SerializeDelegate>() { { Version.v1, SerializeV1 }, { Version.v2, SerializeV2 } };
    /// <summary>
    /// This static counter is shared by all instances and increases on each
    /// CreateRandomForLevelEdit call, so successive calls pass 0, 1, 2, … to
    /// GridGenerator.GenerateGrid.
    /// </summary>
    private static int _nextGridIndex = 0;

    
    public static LevelProperties CreateRandomForLevelEdit(int width, int height)
    {
      // The post-increment passes the current counter value and then advances it.
      Grid grid = GridGenerator.GenerateGrid(width, height, _nextGridIndex++);
      return new LevelProperties(grid);
    }
    
    public String LevelName
    {
      [DebuggerStepThrough]
      get { return _levelName; }
      [DebuggerStepThrough]
      set { _levelName = value; }
    }
    
    
    public int StartingCash
    {
      [DebuggerStepThrough]
      get { return _startingCash; }
      [DebuggerStepThrough]
      set { _startingCash = value; }
    }
    
    public int StartingHealth
    {
      [DebuggerStepThrough]
      get { return _startingHealth; }
      [DebuggerStepThrough]
      set { _startingHealth = value; }
    }
    
    public int LevelNumber
    {
      [DebuggerStepThrough]
      get { return _levelNumber; }
      [DebuggerStepThrough]
      set { _levelNumber = value; }
    }
      
    public int CreepMultiplier
    {
      [DebuggerStepThrough]
      get { return _creepMultiplier; }
      set 
      {
        // Values below 1 are raised to 1, so 0 or -3 become 1. The result is pushed to every wave
        // already in the list; deserialization sets the field directly, so waves read from a file
        // keep their own multiplier.
        _creepMultiplier = Math.Max(1, value);
        foreach (var wave in _waves)
        {
          wave.Multiplier = _creepMultiplier;
        }
      }
    }
    
    public int TotalCreepPayout
    {
      [DebuggerStepThrough]
      get { return _totalCreepPayout; }
      [DebuggerStepThrough]
      set { _totalCreepPayout = value; }
    }
    
    public string Backdrop
    {
      [DebuggerStepThrough]
      get { return _backdrop; }
      [DebuggerStepThrough]
      set { _backdrop = value; }
    }
    
    public BackdropType BackdropType
    {
      [DebuggerStepThrough]
      get { return _backdropType; }
      [DebuggerStepThrough]
      set { _backdropType = value; }
    }
    
    public int BackdropSpeed
    {
      [DebuggerStepThrough]
      get { return _backdropSpeed; }
      [DebuggerStepThrough]
      set { _backdropSpeed = value; }
    }
    
    public GameType GameType
    {
      [DebuggerStepThrough]
      get { return _gameType; }
      [DebuggerStepThrough]
      set { _gameType = value; }
    }
    
    public TimeSpan TimeBetweenWaves
    {
      [DebuggerStepThrough]
      get { return _timeBetweenWaves; }
      [DebuggerStepThrough]
      set { _timeBetweenWaves = value; }
    }
    
    public List<TowerType> AvailableTowerNames
    {
      [DebuggerStepThrough]
      get { return _availTowerNames; }
      [DebuggerStepThrough]
      set { _availTowerNames = value; }
    }
    
    public List<HUDPopupInfo> Popups
    {
      [DebuggerStepThrough]
      get { return _popUps; }
      [DebuggerStepThrough]
      set { _popUps = value; }
    }
    
    public List<CreepWave> CreepWaves
    {
      [DebuggerStepThrough]
      get { return _waves; }
      [DebuggerStepThrough]
      set { _waves = value; }
    }
    
    public Grid Grid
    {
      [DebuggerStepThrough]
      get { return _grid; }
      [DebuggerStepThrough]
      set { _grid = value; }
    }
    
    public String PreviewImage
    {
      [DebuggerStepThrough]
      get { return _previewImage; }
      [DebuggerStepThrough]
      set { _previewImage = value; }
    }
    
    private String _levelName = string.Empty;
    private Int32 _levelNumber = 1;
    private Int32 _creepMultiplier = 1;
    private Int32 _startingCash;
    private Int32 _startingHealth;
    private GameType _gameType;
    private Grid _grid;
    private Int32 _totalCreepPayout;
    private String _backdrop = string.Empty;
    private String _previewImage = string.Empty;
    private BackdropType _backdropType;
    private Int32 _backdropSpeed;
    private List<Cell> _spawnGridLocations = new List<Cell>();
    private List<Cell> _exitGridLocations = new List<Cell>();
    private List<CreepWave> _waves = new List<CreepWave>();
    private TimeSpan _timeBetweenWaves = TimeSpan.Zero;
    private List<TowerType> _availTowerNames = new List<TowerType>();
    private List<HUDPopupInfo> _popUps = new List<HUDPopupInfo>();

    
    /// <summary>
    /// Used by Deserialize; the grid stays null until the stream is read.
    /// </summary>
    protected LevelProperties()
    {
      
    }
    
    public LevelProperties(Grid grid)
    {
      _grid = grid;
    }
    
    protected Boolean _isDisposed = false;

    /// <summary>
    /// The all flag is not consulted. After the first call the grid and waves are disposed and set
    /// to null, so Grid and CreepWaves return null from then on, and later calls skip the cleanup.
    /// </summary>
    protected void Dispose(bool all)
    {
      if (!_isDisposed)
      {
        if (_grid != null)
        {
          _grid.Dispose();
          _grid = null;
        }
        if (_waves != null)
        {
          foreach (CreepWave wave in _waves)
          {
            wave.Dispose();
          }
          _waves = null;
        }
      }
      _isDisposed = true;
    }

    public void Dispose()
    {
      Dispose(true);
      GC.SuppressFinalize(this);
    }
  }
}
