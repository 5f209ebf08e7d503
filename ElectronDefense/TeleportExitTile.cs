/*
 * A spawn tile for teleports that keeps a list of entrance cells and, once resolved against a
 * grid, the TeleportEntranceTile objects at those cells. Binary serialization is versioned: a
 * leading int selects the reader or writer from a table, and version 1 writes the SpawnTile data
 * followed by the row and column of each resolved entrance. Reading restores only the cells, so
 * SetupTeleportEntrances must run against the finished grid before ValidTeleportEntrances holds
 * anything. All exit tiles share one lazily created effect and one particle system, and each tile
 * drives its own disc emitter on every Update.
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
  public class TeleportExitTile : SpawnTile
  {
    #region Serialization Methods
    /// <summary>
    /// Versions are stored as ints; a new version needs an enum member plus an entry in both tables
    /// below.
    /// </summary>
    public enum Version { v1 };
    static private Version _currentVersion = Version.v1;
    delegate void DeserializeDelegate(TeleportExitTile tile, BinaryReader reader);
    delegate void SerializeDelegate(TeleportExitTile tile, BinaryWriter writer);
    static Dictionary<Version, DeserializeDelegate> _deserializationMethods = new Dictionary<Version, DeserializeDelegate>()
    {
      {Version.v1, DeserializeV1}
    };
    static Dictionary<Version, SerializeDelegate> _serializationMethods = new Dictionary<Version, SerializeDelegate>()
    {
      {Version.v1, SerializeV1}
    };

    public static TeleportExitTile Deserialize(BinaryReader reader)
    {
      TeleportExitTile tile = new TeleportExitTile();
      Deserialize(tile, reader);
      return tile;
    }

    /// <summary>
    /// Reads the version int first and dispatches on it. An unknown value throws
    /// IndexOutOfRangeException before any tile data is read.
    /// </summary>
    public static void Deserialize(TeleportExitTile tile, BinaryReader reader)
    {
      Version version = (Version)reader.ReadInt32();
      DeserializeDelegate method = null;
      if (_deserializationMethods.TryGetValue(version, out method) == false)
        throw new IndexOutOfRangeException("Unrecognized TeleportExitTile version");
      method(tile, reader);
    }

    public static void Serialize(TeleportExitTile tile, BinaryWriter writer)
    {
      Serialize(tile, writer, _currentVersion);
    }

    /// <summary>
    /// The version int is written before the lookup, so an unknown version throws after it has
    /// already reached the stream.
    /// </summary>
    public static void Serialize(TeleportExitTile tile, BinaryWriter writer, Version version)
    {
      writer.Write((int)version);
      SerializeDelegate method = null;
      if (_serializationMethods.TryGetValue(version, out method) == false)
        throw new IndexOutOfRangeException("Unrecognized TeleportExitTile version");
      method(tile, writer);
    }

    /// <summary>
    /// The count comes from the resolved entrance tiles, not from ValidTeleportEntranceLocations,
    /// so a tile whose entrances were never set up writes zero pairs. Each pair is row then column,
    /// the order DeserializeV1 reads.
    /// </summary>
    private static void SerializeV1(TeleportExitTile tile, BinaryWriter writer)
    {
      SpawnTile.Serialize(tile, writer);
      writer.Write(tile.ValidTeleportEntrances.Count);
      for (int i = 0; i < tile._validTeleportEntrances.Count; ++i)
      {
        writer.Write(tile._validTeleportEntrances[i].Row);
        writer.Write(tile._validTeleportEntrances[i].Column);
      }
    }

    /// <summary>
    /// Fills only the cell list, since the tiles at those cells may not have been read yet while
    /// the grid is still loading.
    /// </summary>
    private static void DeserializeV1(TeleportExitTile tile, BinaryReader reader)
    {
      SpawnTile.Deserialize(tile, reader);
      int countTeleports = reader.ReadInt32();
      for (int i = 0; i < countTeleports; ++i)
      {
        int row = reader.ReadInt32();
        int col = reader.ReadInt32();
        tile.ValidTeleportEntranceLocations.Add(new Cell(row, col));
      }
    }
    #endregion


    /// <summary>
    /// Reuses the base class's texture path.
    /// </summary>
    static string CONTENT_TEXTURE_TELE_OUT_PATH = CONTENT_TEXTURE_PATH;

    static string CONTENT_TEXTURE_PARTICLE = @"Textures/Particles/creep_particle_sparks";

    /// <summary>
    /// Created on first use and shared by every exit tile.
    /// </summary>
    static IEffectWrapper _teleportExitTileEffect;
    static private IEffectWrapper TeleportExitTileEffect
    {
      get
      {
        if (_teleportExitTileEffect == null)
        {
          _teleportExitTileEffect = EffectFactory.Create(NortaZo.Graphics.EffectType.Diffuse);
          GridTileEffectWrapper gridEffect = _teleportExitTileEffect as GridTileEffectWrapper;
          gridEffect.TexturePath = CONTENT_TEXTURE_TELE_OUT_PATH;
        }
        return _teleportExitTileEffect;
      }
    }

    
    static ParticleSettings _teleportExitParticleSettings = null;
    /// <summary>
    /// Shared settings: particles live 0.4 s with no duration randomness, gravity or rotation. They
    /// grow from 0.35–0.45 to 0.55–0.65 in size, take colours between two blues, and blend
    /// SourceAlpha onto One. MaxParticles is 4000.
    /// </summary>
    static public ParticleSettings TeleportExitParticleSettings
    {
      get
      {
        if (_teleportExitParticleSettings == null)
        {
          _teleportExitParticleSettings = new ParticleSettings();
          _teleportExitParticleSettings.TextureName = CONTENT_TEXTURE_PARTICLE;
          _teleportExitParticleSettings.MaxParticles = 4000;

          _teleportExitParticleSettings.Duration = TimeSpan.FromSeconds(0.4f);
          _teleportExitParticleSettings.DurationRandomness = 0.0f;

          _teleportExitParticleSettings.EmitterVelocitySensitivity = 0f;

          _teleportExitParticleSettings.Gravity = new Vector3(0.0f, 0.0f, 0.0f);

          _teleportExitParticleSettings.MinColor = Color.DarkBlue;
          _teleportExitParticleSettings.MaxColor = Color.SlateBlue;

          _teleportExitParticleSettings.MinRotateSpeed = 0;
          _teleportExitParticleSettings.MaxRotateSpeed = 0;

          _teleportExitParticleSettings.MinStartSize = 0.35f;
          _teleportExitParticleSettings.MaxStartSize = 0.45f;

          _teleportExitParticleSettings.MinEndSize = 0.55f;
          _teleportExitParticleSettings.MaxEndSize = 0.65f;

          _teleportExitParticleSettings.SourceBlend = Blend.SourceAlpha;
          _teleportExitParticleSettings.DestinationBlend = Blend.One;
        }
        return _teleportExitParticleSettings;
      }
    }

    static private ParticleSystem _teleportExitParticleSystem = null;
    /// <summary>
    /// A single particle system for all exit tiles, created on first access from the game
    /// instance's camera and content.
    /// </summary>
    static public ParticleSystem TeleportExitParticleSystem
    {
      get
      {
        if (_teleportExitParticleSystem == null)
        {
          _teleportExitParticleSystem = new ParticleSystem(TDGame.Instance, TDGame.Instance.Camera, TDGame.Instance.GraphicsManager.Content, TeleportExitParticleSettings);
        }
        return _teleportExitParticleSystem;
      }
    }

    /// <summary>
    /// Cells read from the stream and the tiles resolved from them. Both lists are created on first
    /// access through their properties, which is why SerializeV1 can read the count through the
    /// property.
    /// </summary>
    private List<Cell> _validTeleportEntranceLocations = null;
    private List<TeleportEntranceTile> _validTeleportEntrances = null;
    public List<Cell> ValidTeleportEntranceLocations
    {
      get
      {
        if (_validTeleportEntranceLocations == null)
          _validTeleportEntranceLocations = new List<Cell>();
        return _validTeleportEntranceLocations;
      }
    }

    public List<TeleportEntranceTile> ValidTeleportEntrances
    {
      get
      {
        if (_validTeleportEntrances == null)
          _validTeleportEntrances = new List<TeleportEntranceTile>();
        return _validTeleportEntrances;
      }
    }

    protected DiscParticleEmitter _particleEmitter;

    public TeleportExitTile()
      : base()
    {
    }

    public TeleportExitTile(Cell cell)
      : base(cell.Row, cell.Col)
    {
    }

    public TeleportExitTile(int row, int column)
      : base(row, column)
    {
    }

    /// <summary>
    /// The emitter starts at the tile's world position as of this call, draws from the shared
    /// system and emits 200 particles per second.
    /// </summary>
    protected override void Initialize()
    {
      _camera = TDGame.Instance.Camera;
      _effect = TeleportExitTileEffect;
      _particleEmitter = new DiscParticleEmitter(TeleportExitParticleSystem);
      _particleEmitter.Position = _worldPosition;
      _particleEmitter.ParticlesPerSecond = 200;
    }

    /// <summary>
    /// Resolves each stored cell against the grid and appends the tile found there; a cell holding
    /// anything other than a TeleportEntranceTile throws. A second call appends the same entrances
    /// again.
    /// </summary>
    public void SetupTeleportEntrances(Grid grid)
    {
      foreach (Cell cell in ValidTeleportEntranceLocations)
      {
        GridTile tile = (GridTile)grid.GetGridTile(cell.Row, cell.Col);
        if (tile is TeleportEntranceTile == false)
          throw new Exception("Bad TeleportEntranceTile Location");
        ValidTeleportEntrances.Add(tile as TeleportEntranceTile);
      }
    }

    public override void Update(ref TimeSpan time, ref TimeSpan elapsedTime)
    {
      base.Update(ref time, ref elapsedTime);

      // Each frame the emitter follows the current world position, using a disc radius of 82.5% of
      // the tile radius.
      _particleEmitter.Update(ref elapsedTime, ref _worldPosition, Grid.TileRadius * 0.825f);
    }

    public override string ToString()
    {
      return String.Format("(r:{0}, c:{1}) - TeleportExitTile", Row, Column);
    }

    #region IDisposable Implementation
    /// <summary>
    /// Only drops the reference to the entrance list; the entrance tiles themselves are not
    /// disposed here.
    /// </summary>
    protected override void Dispose(bool all)
    {
      if (!_isDisposed)
      {
        if (_validTeleportEntrances != null)
        {
          _validTeleportEntrances = null;
        }
      }

      base.Dispose(all);
      _isDisposed = true;
    }

    public override void Dispose()
    {
      Dispose(true);
      GC.SuppressFinalize(this);
    }
    #endregion
  }
}
