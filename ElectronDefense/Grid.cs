/*
 * Holds the hexagonal tile layout of a game board. It builds the layout centred on a 1280 by 720
 * screen area, reads and writes it in a versioned binary format, and works out which spawn and
 * exit tiles are joined by a path. Tile-kind lists and spawn-to-exit reachability maps are cached
 * lazily, and the indexer setter resets them whenever a tile is replaced. Serialize and
 * Deserialize pick a per-version handler from static dictionaries, keyed by the version number
 * written first in the stream. Each frame, Update advances every tile and passes game time to the
 * effect wrappers, and Render draws the tiles into separate triangle batches by kind.
 */
#region Using Directives

using System;
using System.Collections.Generic;
using System.IO;
using Microsoft.Xna.Framework;
using NortaZo.Core;
using NortaZo.Graphics;
using NortaZo.HexGrid;

#endregion

namespace TD
{
    /// <summary>
    /// Represents a grid of tiles on which the game is played.
    /// </summary>
    public class Grid : NortaZo.HexGrid.Grid
    {
        #region Public Static Methods
        #region Serialization/Deserialization Methods
        /// <summary>
        /// Creates a grid through the protected constructor, then fills every field of it from the
        /// stream.
        /// </summary>
        public static Grid Deserialize(BinaryReader reader)
        {
            Grid grid = new Grid();
            Deserialize(grid, reader);
            return grid;
        }

        public static void Deserialize(Grid grid, BinaryReader reader)
        {
            // The first four bytes name the format; an unknown value raises
            // IndexOutOfRangeException before any other field is read.
            Version version = (Version)reader.ReadInt32();
            DeserializeDelegate method = null;
            if (!_deserializationMethods.TryGetValue(version, out method))
                throw new IndexOutOfRangeException("Unrecognized Grid version");
            method(grid, reader);
        }

        public static void Serialize(Grid grid, BinaryWriter writer)
        {
            // Writes in the format named by _currentVersion, which is v1.
            Serialize(grid, writer, _currentVersion);
        }

        public static void Serialize(Grid grid, BinaryWriter writer, Version version)
        {
            // The version number is written before the handler lookup, so an unknown version
            // leaves those four bytes in the stream when the exception is thrown.
            writer.Write((int)version);
            SerializeDelegate method = null;
            if (!_serializationMethods.TryGetValue(version, out method))
                throw new IndexOutOfRangeException("Unrecognized Grid version");
            method(grid, writer);
        }

        /// <summary>
        /// The v1 layout is origin X, Y and Z and world tile size X, Y and Z as floats, then tile
        /// size, width and height as ints. Each tile then follows row by row, as its short runtime
        /// type name and then that type's own payload. DeserializeV1 reads the fields in exactly
        /// this order, so the two methods must change together.
        /// </summary>
        private static void SerializeV1(Grid grid, BinaryWriter writer)
        {
            writer.Write(grid._origin.X);
            writer.Write(grid._origin.Y);
            writer.Write(grid._origin.Z);
            writer.Write(grid._worldGridTileSize.X);
            writer.Write(grid._worldGridTileSize.Y);
            writer.Write(grid._worldGridTileSize.Z);
            writer.Write(grid._gridTileSize);
            writer.Write(grid._width);
            writer.Write(grid._height);
            for (int row = 0; row < grid._height; row++)
            {
                for (int col = 0; col < grid._width; col++)
                {
                    // GetType().Name gives the exact runtime class, so a subclass not listed below
                    // writes its name but no payload.
                    string typename = grid._layout[row, col].GetType().Name;
                    writer.Write(typename);
                    switch (typename)
                    {
                        case "GridTile":
                            GridTile.Serialize(grid._layout[row, col] as GridTile, writer);
                            break;
                        case "NoBuildTile":
                            NoBuildTile.Serialize(grid._layout[row, col] as NoBuildTile, writer);
                            break;
                        case "ExitTile":
                            ExitTile.Serialize(grid._layout[row, col] as ExitTile, writer);
                            break;
                        case "SpawnTile":
                            SpawnTile.Serialize(grid._layout[row, col] as SpawnTile, writer);
                            break;
                        case "EmptyTile":
                            EmptyTile.Serialize(grid._layout[row, col] as EmptyTile, writer);
                            break;
                        case "TeleportEntranceTile":
                            TeleportEntranceTile.Serialize(grid._layout[row, col] as TeleportEntranceTile, writer);
                            break;
                        case "TeleportExitTile":
                            TeleportExitTile.Serialize(grid._layout[row, col] as TeleportExitTile, writer);
                            break;
                    }
                }
            }
        }

        /// <summary>
        /// Reads the fields in the order SerializeV1 writes them and sizes _layout from the stored
        /// height and width.
        /// </summary>
        private static void DeserializeV1(Grid grid, BinaryReader reader)
        {
            float xOrigin = reader.ReadSingle();
            float yOrigin = reader.ReadSingle();
            float zOrigin = reader.ReadSingle();
            grid._origin = new Vector3(xOrigin, yOrigin, zOrigin);
            float xWorldGridTileSize = reader.ReadSingle();
            float yWorldGridTileSize = reader.ReadSingle();
            float zWorldGridTileSize = reader.ReadSingle();
            grid._worldGridTileSize = new Vector3(xWorldGridTileSize, yWorldGridTileSize, zWorldGridTileSize);
            grid._gridTileSize = reader.ReadInt32();
            grid._width = reader.ReadInt32();
            grid._height = reader.ReadInt32();
            // The array is indexed [row, col], so height comes first.
            grid._layout = new GridTile[grid._height, grid._width];
            for (int row = 0; row < grid._height; row++)
            {
                for (int col = 0; col < grid._width; col++)
                {
                    GridTile deserializedTile = null;
                    string typeName = reader.ReadString();
                    // A type name not matched here leaves that cell null.
                    switch (typeName)
                    {
                        case "GridTile":
                            deserializedTile = GridTile.Deserialize(reader);
                            break;
                        case "NoBuildTile":
                            deserializedTile = NoBuildTile.Deserialize(reader);
                            break;
                        case "ExitTile":
                            deserializedTile = ExitTile.Deserialize(reader);
                            break;
                        case "SpawnTile":
                            deserializedTile = SpawnTile.Deserialize(reader);
                            break;
                        case "EmptyTile":
                            deserializedTile = EmptyTile.Deserialize(reader);
                            break;
                        case "TeleportEntranceTile":
                            deserializedTile = TeleportEntranceTile.Deserialize(reader);
                            break;
                        case "TeleportExitTile":
                            deserializedTile = TeleportExitTile.Deserialize(reader);
                            break;
                    }
                    grid._layout[row, col] = deserializedTile;
                }
            }
            // Teleport links are set up in a second pass because an entrance or exit can only find
            // its partners once every cell of the layout has been loaded.
            for (int row = 0; row < grid._height; row++)
            {
                for (int col = 0; col < grid._width; col++)
                {
                    if (grid._layout[row, col] is TeleportEntranceTile)
                        (grid._layout[row, col] as TeleportEntranceTile).SetupTeleportExits(grid);
                    if (grid._layout[row, col] is TeleportExitTile)
                        (grid._layout[row, col] as TeleportExitTile).SetupTeleportEntrances(grid);
                }
            }
        }
        #endregion
        #endregion

        #region Private Static Variables
        /// <summary>
        /// Used by the two-argument Serialize. A new format needs a new Version member and an entry
        /// in both dictionaries below.
        /// </summary>
        private static Version _currentVersion = Version.v1;
        private static Dictionary<Version, DeserializeDelegate> _deserializationMethods = new Dictionary<Version, DeserializeDelegate> { { Version.v1, DeserializeV1 } };
        private static Dictionary<Version, SerializeDelegate> _serializationMethods = new Dictionary<Version, SerializeDelegate> { { Version.v1, SerializeV1 } };
        #endregion

        #region Protected Default Constructor
        /// <summary>
        /// Used by Deserialize, which then sets the origin, sizes and layout itself from the
        /// stream.
        /// </summary>
        protected Grid()
            : base(TDGame.Instance, TDGame.Instance.Camera)
        {
        }
        #endregion

        #region Public Constructors
        public Grid(int width, int height)
            : this(width, height, false)
        {
        }

        /// <summary>
        /// Lays out width by height tiles, all marked missing when blankTiles is true, and derives
        /// the tile size in world units by projecting screen points.
        /// </summary>
        public Grid(int width, int height, bool blankTiles)
            : base(TDGame.Instance, TDGame.Instance.Camera)
        {
            // Assign width/height to the grid.
            _width = width;
            _height = height;

            // Assign the origin.  The goal is to have the actual drawn grid be centered on the screen.
            float startX = (1280 - (_width * _gridTileSize)) / 2;
            // Both offsets use integer arithmetic before the float conversion, so an odd leftover
            // truncates: with a width of 11 and a tile size of 65, (1280 - 715) / 2 gives 282.
            float startY = (720 - (_height * _gridTileSize)) / 2;

            // Initialize our 2d multidimensional array of GridTiles
            _layout = new GridTile[_height, _width];

            // We would like to determine how many world units wide a GridTile is.
            Vector2 firstScreenCoord = new Vector2(0, 0);
            // Two screen points one tile size apart are projected into world space; their distance
            // is the world spacing between neighbouring tile centres in a row.
            Vector2 secndScreenCoord = new Vector2(_gridTileSize, 0);
            Vector3 firstWorldCoord = default(Vector3);
            ScreenToWorld(ref firstScreenCoord, out firstWorldCoord);
            Vector3 secndWorldCoord = default(Vector3);
            ScreenToWorld(ref secndScreenCoord, out secndWorldCoord);
            float distanceToTileCenter;
            Vector3.Distance(ref firstWorldCoord, ref secndWorldCoord, out distanceToTileCenter);

            // In a regular hexagon, adjacent centres lie sqrt(3) times the vertex radius apart, so
            // a centre spacing of 1.732 gives a radius of 1.
            float distanceToTileVertex = (float)(distanceToTileCenter / Math.Sqrt(3));
            // _tileRadius is read below through the base type name, so it is static and shared by
            // every grid.
            _tileRadius = distanceToTileVertex;

            Vector2 startingScreenPosition = new Vector2(startX, startY);
            Vector3 startingWorldPosition = default(Vector3);
            ScreenToWorld(ref startingScreenPosition, out startingWorldPosition);

            for (int row = 0; row < _height; row++)
            {
                for (int col = 0; col < _width; col++)
                {
                    // Generate new GridTiles.
                    _layout[row, col] = new GridTile(row, col);
                    _layout[row, col].IsMissing = blankTiles;
                    // Columns step by the centre spacing and odd rows shift by half of it, which
                    // gives the staggered hex layout. Both terms are subtracted, so tiles move
                    // towards negative X as col grows.
                    float offsetX = startingWorldPosition.X - ((float)col * distanceToTileCenter) - (row % 2 == 0 ? 0 : distanceToTileCenter / 2f);
                    // Rows are 1.5 tile radii apart, the vertical spacing of interlocking hex
                    // rows; with a radius of 1, row 3 sits 4.5 world units below the start
                    // position.
                    float offsetY = startingWorldPosition.Y - ((float)row * (NortaZo.HexGrid.Grid._tileRadius + NortaZo.HexGrid.Grid._tileRadius / 2f));
                    _layout[row, col].SetWorldPosition(offsetX, offsetY, 0);
                }
            }

            _worldGridTileSize.X = distanceToTileCenter;
            _worldGridTileSize.Y = NortaZo.HexGrid.Grid._tileRadius + NortaZo.HexGrid.Grid._tileRadius / 2f;
            // _origin is tile (0, 0)'s world position moved on by half of the world tile size.
            _origin = GetGridTile(0, 0)._worldPosition + _worldGridTileSize / 2;

            // Created last, because it is handed the finished grid.
            _pathFinder = new PathFinder(this);
        }
        #endregion

        #region Private Variables
        /// <summary>
        /// Cached tile-kind lists. An empty list means it has not been built yet, and the indexer
        /// setter clears a list when a change could affect it.
        /// </summary>
        private List<SpawnTile> _spawnTiles = new List<SpawnTile>(40);
        /// <summary>
        /// Reused result buffers: the Actual getters clear and refill them on every call, so
        /// callers always receive the same list instance.
        /// </summary>
        private List<SpawnTile> _actualSpawnTiles = new List<SpawnTile>(40);
        private List<ExitTile> _exitTiles = new List<ExitTile>(40);
        private List<ExitTile> _actualExitTiles = new List<ExitTile>(40);
        private List<TeleportExitTile> _teleportExitTiles = new List<TeleportExitTile>(40);
        private List<TeleportEntranceTile> _teleportEntranceTiles = new List<TeleportEntranceTile>(40);

        /// <summary>
        /// Reachability maps from each spawn to the exits it has a path to, and the reverse. Null
        /// means stale, and the indexer setter nulls both on every tile change.
        /// </summary>
        private Dictionary<SpawnTile, List<ExitTile>> _validExitTiles;
        private Dictionary<ExitTile, List<SpawnTile>> _validSpawnTiles;
        /// <summary>
        /// Buffers returned by GetValidExitTiles and GetValidSpawnTiles; each call overwrites the
        /// previous result.
        /// </summary>
        private List<ExitTile> _returnValidExitTiles = new List<ExitTile>(40);
        private List<SpawnTile> _returnValidSpawnTiles = new List<SpawnTile>(40);
        /// <summary>
        /// Built on first read and kept until the indexer setter nulls it.
        /// </summary>
        private List<GridTile> _validCoinSpawnTiles;
        #endregion

        #region Public Properties
        public override NortaZo.HexGrid.GridTile this[int row, int col]
        {
            get
            {
                // Out-of-range reads return a new base tile carrying the requested coordinates
                // instead of throwing, so a lookup past an edge gets a placeholder that is not
                // part of the layout.
                if (row < 0 || row >= _height || col < 0 || col >= _width)
                    return new NortaZo.HexGrid.GridTile(row, col);
                return _layout[row, col];
            }
            set
            {
                // A row or column of -1 turns the assignment into a no-op.
                if (row == -1 || col == -1)
                    return;
                // The replaced tile's teleport links are removed from its partners before it
                // leaves the layout, so no partner keeps a reference to it.
                NortaZo.HexGrid.GridTile originalTile = _layout[row, col];
                
                if (originalTile is TeleportEntranceTile)
                {
                    TeleportEntranceTile te = originalTile as TeleportEntranceTile;
                    foreach (TeleportExitTile tx in te.ValidTeleportExits)
                        tx.ValidTeleportEntrances.Remove(te);
                    // Teleport tiles are counted among the spawn and exit tiles, so both caches
                    // are cleared and rebuilt on their next read.
                    if (_spawnTiles != null)
                        _spawnTiles.Clear();
                    if (_exitTiles != null)
                        _exitTiles.Clear();
                }
                if (originalTile is TeleportExitTile)
                {
                    TeleportExitTile tx = originalTile as TeleportExitTile;
                    foreach (TeleportEntranceTile te in tx.ValidTeleportEntrances)
                        te.ValidTeleportExits.Remove(tx);
                    if (_spawnTiles != null)
                        _spawnTiles.Clear();
                    if (_exitTiles != null)
                        _exitTiles.Clear();
                }

                // Each kind cache is cleared only when the old or the new tile is of that kind; an
                // empty list is rebuilt from _layout on its next read.
                if ((value is SpawnTile || originalTile is SpawnTile) && _spawnTiles != null)
                    _spawnTiles.Clear();
                if ((value is ExitTile || originalTile is ExitTile) && _exitTiles != null)
                    _exitTiles.Clear();

                if ((value is TeleportExitTile || originalTile is TeleportExitTile) && _teleportExitTiles != null)
                    _teleportExitTiles.Clear();
                if (value is TeleportEntranceTile && _teleportEntranceTiles != null)
                    _teleportEntranceTiles.Clear();

                // The reachability and coin-tile caches depend on the whole layout, so they are
                // dropped on every assignment.
                _validExitTiles = null;
                _validSpawnTiles = null;
                _validCoinSpawnTiles = null;

                // The store comes last so that the checks above still see the old tile.
                _layout[row, col] = value;
            }
        }

        public List<SpawnTile> SpawnTiles
        {
            get 
            {
                // NOTE: Teleport Exits are spawn tiles, so don't forget about them!
                if (_spawnTiles.Count == 0)
                {
                    // The list is rebuilt only when it is empty, so a layout with no spawn tiles
                    // is rescanned on every read.
                    foreach (NortaZo.HexGrid.GridTile tile in _layout)
                    {
                        if (tile is SpawnTile)
                            _spawnTiles.Add(tile as SpawnTile);
                    }
                }
                return _spawnTiles;
            }
        }

        public List<SpawnTile> ActualSpawnTiles
        {
            get
            {
                // NOTE: Teleport Exits are spawn tiles, so don't forget about them!
                _actualSpawnTiles.Clear();
                // Filters SpawnTiles to leave out teleport exits, which also count as spawn tiles.
                foreach (SpawnTile tile in SpawnTiles)
                {
                    if (!(tile is TeleportExitTile))
                        _actualSpawnTiles.Add(tile);
                }
                return _actualSpawnTiles;
            }
        }

        public List<ExitTile> ExitTiles
        {
            get
            {
                // Same lazy rule as SpawnTiles: a layout with no exit tiles is rescanned on every
                // read.
                if (_exitTiles.Count == 0)
                {
                    foreach (NortaZo.HexGrid.GridTile tile in _layout)
                    {
                        if (tile is ExitTile)
                            _exitTiles.Add(tile as ExitTile);
                    }
                }
                return _exitTiles;
            }
        }

        public List<ExitTile> ActualExitTiles
        {
            get
            {
                _actualExitTiles.Clear();
                foreach (ExitTile tile in ExitTiles)
                {
                    // Leaves out teleport entrances, which are held among the exit tiles.
                    if (!(tile is TeleportEntranceTile))
                        _actualExitTiles.Add(tile);
                }
                return _actualExitTiles;
            }
        }

        public List<TeleportExitTile> TeleportExitTiles
        {
            get
            {
                // Cached like the other kind lists, and rebuilt only while it is empty.
                if (_teleportExitTiles.Count == 0)
                {
                    foreach (NortaZo.HexGrid.GridTile tile in _layout)
                    {
                        if (tile is TeleportExitTile)
                            _teleportExitTiles.Add(tile as TeleportExitTile);
                    }
                }
                return _teleportExitTiles;
            }
        }

        public List<TeleportEntranceTile> TeleportEntranceTiles
        {
            get
            {
                // Unlike the other kind lists, this one is rebuilt from ExitTiles on every read.
                _teleportEntranceTiles.Clear();
                foreach (ExitTile tile in ExitTiles)
                {
                    if (tile is TeleportEntranceTile)
                        _teleportEntranceTiles.Add(tile as TeleportEntranceTile);
                }
                return _teleportEntranceTiles;
            }
        }

        public Dictionary<SpawnTile, List<ExitTile>> ValidExitTiles
        {
            get
            {
                Vector3 distance = default(Vector3);
                // Built once per layout change by testing every spawn against every exit with
                // TryFindPath, discarding the distance. A spawn with no reachable exit gets no key
                // at all, and 3 spawns with 4 exits means 12 path searches.
                if (_validExitTiles == null)
                {
                    _validExitTiles = new Dictionary<SpawnTile, List<ExitTile>>();
                    foreach (SpawnTile spawn in SpawnTiles)
                    {
                        foreach (ExitTile exit in ExitTiles)
                        {
                            if (TryFindPath(_pathFinder, spawn, exit, out distance))
                            {
                                if (!_validExitTiles.ContainsKey(spawn))
                                    _validExitTiles.Add(spawn, new List<ExitTile>());
                                _validExitTiles[spawn].Add(exit);
                            }
                        }
                    }
                }
                return _validExitTiles;
            }
        }

        public Dictionary<ExitTile, List<SpawnTile>> ValidSpawnTiles
        {
            get
            {
                Vector3 distance = default(Vector3);
                // Tests the same spawn and exit pairs as ValidExitTiles, keyed by exit instead, so
                // an exit with no reachable spawn has no key.
                if (_validSpawnTiles == null)
                {
                    _validSpawnTiles = new Dictionary<ExitTile, List<SpawnTile>>();
                    foreach (ExitTile exit in ExitTiles)
                    {
                        foreach (SpawnTile spawn in SpawnTiles)
                        {
                            if (TryFindPath(_pathFinder, spawn, exit, out distance))
                            {
                                if (!_validSpawnTiles.ContainsKey(exit))
                                    _validSpawnTiles.Add(exit, new List<SpawnTile>());
                                _validSpawnTiles[exit].Add(spawn);
                            }
                        }
                    }
                }
                return _validSpawnTiles;
            }
        }

        public List<GridTile> ValidCoinSpawnTiles
        {
            get
            {
                if (_validCoinSpawnTiles == null)
                {
                    _validCoinSpawnTiles = new List<GridTile>();
                    foreach (NortaZo.HexGrid.GridTile tile in _layout)
                    {
                        // A tile qualifies only if it is present, not missing, and not a spawn,
                        // exit or teleport tile.
                        if (tile != null && !tile.IsMissing && !(tile is SpawnTile) && !(tile is ExitTile) && !(tile is TeleportEntranceTile) && !(tile is TeleportExitTile))
                            _validCoinSpawnTiles.Add(tile as GridTile);
                    }
                }
                return _validCoinSpawnTiles;
            }
        }
        #endregion

        #region Public Methods
        /// <summary>
        /// Takes the cached candidate exits and keeps those for which _pathFinder.FindPath succeeds
        /// now. A pair missing from the cache is not retried until the layout changes, while a
        /// cached pair can still drop out. The returned list is the shared buffer.
        /// </summary>
        public List<ExitTile> GetValidExitTiles(SpawnTile spawnTile)
        {
            _returnValidExitTiles.Clear();
            List<ExitTile> exitTiles;
            if (ValidExitTiles.TryGetValue(spawnTile, out exitTiles))
            {
                foreach (ExitTile exitTile in exitTiles)
                {
                    if (_pathFinder.FindPath(spawnTile, exitTile))
                        _returnValidExitTiles.Add(exitTile);
                }
            }
            return _returnValidExitTiles;
        }

        /// <summary>
        /// Same check as GetValidExitTiles, but stops at the first exit that passes and builds no
        /// list.
        /// </summary>
        public bool HasValidExitTile(SpawnTile spawnTile)
        {
            bool foundAValidExitTile = false;
            List<ExitTile> exitTiles;
            if (ValidExitTiles.TryGetValue(spawnTile, out exitTiles))
            {
                foreach (ExitTile exitTile in exitTiles)
                {
                    if (_pathFinder.FindPath(spawnTile, exitTile))
                    {
                        foundAValidExitTile = true;
                        break;
                    }
                }
            }
            return foundAValidExitTile;
        }

        /// <summary>
        /// The reverse of GetValidExitTiles: the cached spawns for the exit are rechecked with
        /// FindPath, and the shared buffer is returned.
        /// </summary>
        public List<SpawnTile> GetValidSpawnTiles(ExitTile exitTile)
        {
            _returnValidSpawnTiles.Clear();
            List<SpawnTile> spawnTiles;
            if (ValidSpawnTiles.TryGetValue(exitTile, out spawnTiles))
            {
                foreach (SpawnTile spawnTile in spawnTiles)
                {
                    if (_pathFinder.FindPath(spawnTile, exitTile))
                        _returnValidSpawnTiles.Add(spawnTile);
                }
            }
            return _returnValidSpawnTiles;
        }

        /// <summary>
        /// Stops at the first spawn whose path check passes; an exit missing from the cache gives
        /// false.
        /// </summary>
        public bool HasValidSpawnTile(ExitTile exitTile)
        {
            bool foundAValidSpawnTile = false;
            List<SpawnTile> spawnTiles;
            if (ValidSpawnTiles.TryGetValue(exitTile, out spawnTiles))
            {
                foreach (SpawnTile spawnTile in spawnTiles)
                {
                    if (_pathFinder.FindPath(spawnTile, exitTile))
                    {
                        foundAValidSpawnTile = true;
                        break;
                    }    
                }
            }
            return foundAValidSpawnTile;
        }

        public bool HasCreeps(GridTile tile, CreepCollection creeps)
        {
            return tile.HasCreeps(creeps);
        }

        public override void Render()
        {
            GraphicsManager graphicsManager = GraphicsManager.Instance;
            CustomEffectTriangleBatch gridTileBatch = graphicsManager.TriangleBatchGridTile;
            // Each batch's effect receives the identity world matrix and the camera when it
            // supports ISupportWorldViewProjection. Every batch is begun before the tile loop
            // draws into it.
            if (GridTile.Effect is ISupportWorldViewProjection)
                (GridTile.Effect as ISupportWorldViewProjection).Update(ref _identity, _camera);
            gridTileBatch.Effect = GridTile.Effect;
            gridTileBatch.Begin();

            CustomEffectTriangleBatch noBuildGridTileBatch = graphicsManager.TriangleBatchNoBuild;
            if (NoBuildTile.NoBuildTileEffect is ISupportWorldViewProjection)
                (NoBuildTile.NoBuildTileEffect as ISupportWorldViewProjection).Update(ref _identity, _camera);
            noBuildGridTileBatch.Effect = NoBuildTile.NoBuildTileEffect;
            noBuildGridTileBatch.Begin();

            CustomEffectTriangleBatch highlightRoundGridTileBatch = graphicsManager.TriangleBatchHighlight;
            if (GridTile.DefaultHighlightEffect is ISupportWorldViewProjection)
                (GridTile.DefaultHighlightEffect as ISupportWorldViewProjection).Update(ref _identity, _camera);
            highlightRoundGridTileBatch.Effect = GridTile.DefaultHighlightEffect;
            highlightRoundGridTileBatch.Begin();

            CustomEffectTriangleBatch spawnTileBatch = graphicsManager.TriangleBatchSpawnTile;
            if (SpawnTile.SpawnTileEffect is ISupportWorldViewProjection)
                (SpawnTile.SpawnTileEffect as ISupportWorldViewProjection).Update(ref _identity, _camera);
            spawnTileBatch.Effect = SpawnTile.SpawnTileEffect;
            spawnTileBatch.Begin();

            CustomEffectTriangleBatch exitTileBatch = graphicsManager.TriangleBatchExitTile;
            if (ExitTile.ExitTileEffect is ISupportWorldViewProjection)
                (ExitTile.ExitTileEffect as ISupportWorldViewProjection).Update(ref _identity, _camera);
            exitTileBatch.Effect = ExitTile.ExitTileEffect;
            exitTileBatch.Begin();

            foreach (GridTile tile in _layout)
            {
                // Missing tiles draw nothing.
                if (!tile.IsMissing)
                {
                    // Ordinary tiles go to the main batch, along with their highlight ring. The
                    // branches below run only for NoBuildTile instances, so spawn, exit and
                    // teleport tiles get their own look only when they are NoBuildTiles.
                    if (!(tile is NoBuildTile))
                    {
                        gridTileBatch.DrawTriangles(tile._wedgeTriangles);
                        if (tile.Highlighted)
                            highlightRoundGridTileBatch.DrawTriangles(tile._roundTriangles);
                    }
                    else if (tile is SpawnTile)
                    {
                        // Teleport exits use the ordinary tile look rather than the spawn look.
                        if (tile is TeleportExitTile)
                            gridTileBatch.DrawTriangles(tile._wedgeTriangles);
                        else
                            spawnTileBatch.DrawTriangles(tile._wedgeTriangles);
                    }
                    else if (tile is ExitTile)
                    {
                        // Teleport entrances use the ordinary tile look rather than the exit look.
                        if (tile is TeleportEntranceTile)
                            gridTileBatch.DrawTriangles(tile._wedgeTriangles);
                        else
                            exitTileBatch.DrawTriangles(tile._wedgeTriangles);
                    }
                    else
                        noBuildGridTileBatch.DrawTriangles(tile._wedgeTriangles);
                }
            }

            gridTileBatch.End();
            noBuildGridTileBatch.End();
            spawnTileBatch.End();
            exitTileBatch.End();

            // The highlight batch stays open after the other four batches end, and it is ended
            // last, once this pass has added the highlight rings.
            foreach (GridTile tile in _layout)
            {
                if (!tile.IsMissing && !(tile is NoBuildTile) && tile.Highlighted)
                    highlightRoundGridTileBatch.DrawTriangles(tile._roundTriangles);
            }

            highlightRoundGridTileBatch.End();
        }

        public override void Update(ref TimeSpan time, ref TimeSpan elapsedTime)
        {
            // Tiles update through the indexer after the base update. The effect wrappers, set
            // through their class names and so shared by all users, then receive the frame's total
            // or elapsed time.
            base.Update(ref time, ref elapsedTime);
            for (int row = 0; row < _height; row++)
            {
                for (int col = 0; col < _width; col++)
                {
                    this[row, col].Update(ref time, ref elapsedTime);
                }
            }
            SpinEffectWrapper.TotalGameTime = time;
            RippleEffectWrapper.TotalGameTime = time;
            NoiseEffectWrapper.ElapsedGameTime = elapsedTime;
            FlickerEffectWrapper.ElapsedGameTime = elapsedTime;
            PulsateEffectWrapper.TotalGameTime = time;
        }

        // For disposal purposes.
        protected override void Dispose(bool all)
        {
            // The flag makes the tile disposal run only once, while base.Dispose is still called
            // on every call.
            if (!_isDisposed)
            {
                if (_layout != null)
                {
                    for (int i = 0; i < _layout.GetLength(0); i++)
                    {
                        for (int j = 0; j < _layout.GetLength(1); j++)
                            _layout[i, j].Dispose();
                    }
                    // Nulling the layout and the lists lets a later call skip each block.
                    _layout = null;
                }

                if (_exitTiles != null)
                {
                    foreach (GridTile exitTile in _exitTiles)
                        exitTile.Dispose();
                    _exitTiles = null;
                }

                if (_spawnTiles != null)
                {
                    foreach (GridTile spawnTile in _spawnTiles)
                        spawnTile.Dispose();
                    _spawnTiles = null;
                }
            }
            base.Dispose(all);
            _isDisposed = true;
        }

        public override void Dispose()
        {
            Dispose(true);
            // After the full cleanup, the finalizer is no longer needed for this object.
            GC.SuppressFinalize(this);
        }
        #endregion

        /// <summary>
        /// Per-version handler signatures for the two dictionaries above.
        /// </summary>
        private delegate void DeserializeDelegate(Grid grid, BinaryReader reader);
        private delegate void SerializeDelegate(Grid grid, BinaryWriter writer);

        /// <summary>
        /// Static so that Render can pass it by ref to the effect updates.
        /// </summary>
        private static Matrix _identity = Matrix.Identity;

        #region Version Number
        /// <summary>
        /// Stored as an int at the start of each serialized grid. Member order fixes the values, so
        /// v1 is 0 and new members must be added after it.
        /// </summary>
        public enum Version
        {
            v1,
        }
        #endregion
    }
}
