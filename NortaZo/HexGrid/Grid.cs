/*
 * Lays out a rectangular map of hex tiles on the world plane Z = 0 and converts between screen
 * points, world points and row/column cells. Tile positions are found by casting camera cursor
 * rays from a fixed 1280x720 screen layout onto that plane, so the camera must be set up before a
 * sized Grid is built. Screen-to-grid lookups reverse this by measuring from a stored origin in
 * row-height and column-spacing steps, and world-to-grid goes through a screen projection first.
 * Path queries hand the tiles to a PathFinder built over the finished grid and return only the
 * next waypoint. Disposal releases every tile and drops the layout.
 */
#region Using Statements

using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using NortaZo.Core;
using NortaZo.Graphics;

#endregion

namespace NortaZo.HexGrid
{
    /// <summary>
    /// A plain row/column pair with no bounds check, so it can hold negative or off-map indices.
    /// </summary>
    [Serializable]
    public struct Cell
    {
        public int Row;
        public int Col;

        public Cell(int row, int col)
        {
            this.Row = row;
            this.Col = col;
        }
    }

    public class Grid : Shape, IDisposable, IMap
    {
        public static int DefaultGridHeight = 40;
        public static int DefaultGridWidth = 40;
        public static int DefaultGridTileSize = 40;
        /// <summary>
        /// The plane through the world origin with normal +Z; every ray-to-grid conversion
        /// intersects this plane.
        /// </summary>
        public static Plane ZPlane = new Plane(0.0f, 0.0f, 1.0f, 0.0f);
        /// <summary>
        /// Static, so it is shared by all grids and overwritten by each sized construction.
        /// </summary>
        protected static float _tileRadius;
        protected Vector3 _origin;
        /// <summary>
        /// X is the world spacing between columns, Y the spacing between rows (1.5 tile radii), and
        /// Z stays 0.
        /// </summary>
        protected Vector3 _worldGridTileSize;
        public static float TileRadius => _tileRadius;
        public Vector3 WorldGridTileSize => _worldGridTileSize;
        /// <summary>
        /// Tile size in screen pixels, used only to place the grid on screen before projecting to
        /// world.
        /// </summary>
        protected int _gridTileSize = DefaultGridTileSize;
        protected int _width;
        protected int _height;
        /// <summary>
        /// Indexed [row, column], so its dimensions are [height, width].
        /// </summary>
        public GridTile[,] _layout;
        protected PathFinder _pathFinder;

        public int Width => _width;

        public int Height => _height;

        /// <summary>
        /// Reading outside the grid returns a new tile that is not stored; writing skips only -1
        /// indices, and any other out-of-range write throws from the array.
        /// </summary>
        public virtual GridTile this[int row, int col]
        {
            get
            {
                if (row < 0 || row >= this._height || col < 0 || col >= this._width)
                {
                    return new GridTile(row, col);
                }
                return this._layout[row, col];
            }
            set
            {
                if (row == -1 || col == -1)
                {
                    return;
                }
                this._layout[row, col] = value;
            }
        }
        public Grid() { }

        protected Grid(Game game, Camera camera) : base(game, camera) { }

        public Grid(Game game, Camera camera, int width, int height) : this(game, camera, width, height, false) { }

        public Grid(Game game, Camera camera, int width, int height, bool blankTiles)
            : base(game, camera)
        {
            this._width = width;
            this._height = height;

            // Centres the grid on a 1280x720 screen using integer arithmetic, e.g. width 20 at 40
            // pixels gives (1280 - 800) / 2 = 240; a grid wider than the screen gives a negative
            // offset.
            float xOffset = (1280 - this._width * this._gridTileSize) / 2;
            float yOffset = (720 - this._height * this._gridTileSize) / 2;

            this._layout = new GridTile[this._height, this._width];
            Vector2 rmPoint = new Vector2(0, 0);
            Vector2 lmPoint = new Vector2(this._gridTileSize, 0);
            Vector3 pos1, pos2;
            this.ScreenToWorld(ref rmPoint, out pos1);
            // Projecting two points one tile apart on screen gives the world distance between
            // column centres.
            this.ScreenToWorld(ref lmPoint, out pos2);

            float xDistance;
            Vector3.Distance(ref pos1, ref pos2, out xDistance);

            // A hex's width across flats is radius times the square root of 3, so a column spacing
            // of 1.732 gives a radius of 1.
            _tileRadius = (float)(xDistance / System.Math.Sqrt(3.0));
            Vector2 scPoint = new Vector2(xOffset, yOffset);
            Vector3 wPoint;
            this.ScreenToWorld(ref scPoint, out wPoint);
            for (int i = 0; i < this._height; ++i)
            {
                for (int j = 0; j < this._width; ++j)
                {
                    this._layout[i, j] = new GridTile(i, j);
                    this._layout[i, j].IsMissing = blankTiles;
                    // Columns run toward negative X and odd rows shift by half a spacing, e.g. j =
                    // 2, i = 1, spacing 2 gives wPoint.X - 5.
                    float x = wPoint.X - ((j * xDistance) + (i % 2 == 0 ? 0 : xDistance / 2.0f));
                    // Rows are 1.5 radii apart because pointy hexes interlock vertically.
                    float y = wPoint.Y - (i * (_tileRadius + _tileRadius / 2.0f));
                    this._layout[i, j].SetWorldPosition(x, y, 0.0f);
                }
            }
            _worldGridTileSize.X = xDistance;
            _worldGridTileSize.Y = _tileRadius + (_tileRadius / 2.0f);
            // The origin sits half a tile past tile (0,0); ScreenToGrid subtracts hit points from
            // it and floor-divides to get indices.
            _origin = this.GetGridTile(0, 0)._worldPosition + _worldGridTileSize / 2.0f;
            // Created last, so the PathFinder receives a grid whose tiles all exist.
            _pathFinder = new PathFinder(this);
        }

        public GridTile GetGridTile(ref Cell gridLocation)
        {
            return GetGridTile(gridLocation.Row, gridLocation.Col);
        }

        /// <summary>
        /// Clamps instead of failing, e.g. (-3, 50) on a 40x40 grid returns tile (0, 39); needs a
        /// non-empty layout.
        /// </summary>
        public GridTile GetGridTile(int row, int col)
        {
            row = MathHelper.Clamp(row, 0, _height - 1);
            col = MathHelper.Clamp(col, 0, _width - 1);
            return _layout[row, col];
        }

        /// <summary>
        /// Unlike the clamping overload, an out-of-range request yields null and false; in range
        /// the clamp changes nothing.
        /// </summary>
        public bool GetGridTile(int row, int column, out GridTile tile)
        {
            if (row < 0 || row > this._height - 1 || column < 0 || column > this._width - 1)
            {
                tile = null;
            }
            else
            {
                tile = GetGridTile(row, column);
            }
            return tile != null;
        }

        /// <summary>
        /// Chooses the neighbour in the direction of an angle in degrees. Negative angles are
        /// wrapped once into 0..360 and written back through ref. Each 60-degree sector is centred
        /// on a multiple of 60, e.g. 100 gives baseOffset (130 / 60) = 2 and adjOffset (6 - 2) % 6
        /// = 4; 340 gives baseOffset 6, which wraps to adjOffset 0.
        /// </summary>
        public GridTile GetGridTile(GridTile origin, ref float angle)
        {
            angle = angle >= 0 ? angle : 360 + angle;
            int baseOffset = (int)((angle + 30.0f) / 60.0f);
            int adjOffset = (6 - baseOffset) % 6;
            var adjNodes = PathFinder.AdjacentNodes(origin.Row);
            int x = adjNodes[adjOffset].X;
            int y = adjNodes[adjOffset].Y;
            GridTile adjTile = GridTile.Empty;
            if (GetGridTile(origin.Row + y, origin.Column + x, out adjTile) && adjTile.IsValid)
            {
                return adjTile;
            }
            // If the nearest neighbour is off-map or invalid, try the sector the angle leans
            // toward: for 100, 100 - 120 < 0 gives dir -1, adjIndex 1, adjOffset 5.
            int dir = angle - (60 * baseOffset) > 0 ? 1 : -1;
            int adjIndex = (6 + (baseOffset + dir)) % 6;
            adjOffset = (6 - adjIndex) % 6;
            x = adjNodes[adjOffset].X;
            y = adjNodes[adjOffset].Y;
            adjTile = GridTile.Empty;
            if (GetGridTile(origin.Row + y, origin.Column + x, out adjTile) && adjTile.IsValid)
            {
                return adjTile;
            }
            // Then try the sector on the other side, which is adjIndex 3 and adjOffset 3 for 100
            // degrees.
            dir = -dir;
            adjIndex = (6 + (baseOffset + dir)) % 6;
            adjOffset = (6 - adjIndex) % 6;
            x = adjNodes[adjOffset].X;
            y = adjNodes[adjOffset].Y;
            adjTile = GridTile.Empty;
            if (GetGridTile(origin.Row + y, origin.Column + x, out adjTile) && adjTile.IsValid)
            {
                return adjTile;
            }
            // Reached only when all three candidates are off-map or invalid.
            return GridTile.Empty;
        }

        /// <summary>
        /// Off-map cells count as not clear.
        /// </summary>
        public bool IsTileClear(int row, int col)
        {
            if (col < 0 || col >= this._width || row < 0 || row >= this._height)
            {
                return false;
            }
            return this._layout[row, col].IsClear;
        }

        public bool TryFindPath(GridTile startTile, GridTile endTile, out Vector3 wayPoint)
        {
            return TryFindPath(this._pathFinder, startTile, endTile, out wayPoint);
        }

        // This finds two gridtile values and calls TryFindPath with the GridTiles
        public bool TryFindPath(PathFinder pathFinder,
                                ref Vector3 start, ref Vector3 end,
                                out Vector3 wayPoint)
        {
            // Both points are mapped through the camera's view, so a point whose ray misses the
            // plane becomes GridTile.Empty.
            GridTile gtStart = WorldToGrid(ref start);
            GridTile gtEnd = WorldToGrid(ref end);
            return TryFindPath(pathFinder, gtStart, gtEnd, out wayPoint);
        }

        /// <summary>
        /// Either tile with a -1 row or column gives false. The same tile gives its own position
        /// with no search. Otherwise only the first step of the found path is returned, so moving
        /// further needs another call.
        /// </summary>
        public bool TryFindPath(PathFinder pathFinder,
                                GridTile startTile, GridTile endTile,
                                out Vector3 wayPoint)
        {
            wayPoint = Vector3.Zero;
            if (startTile.Row == -1 || startTile.Column == -1 ||
                endTile.Row == -1 || endTile.Column == -1)
            {
                return false;
            }

            // if tiles are the same, we're there
            if (startTile.Equals(endTile))
            {
                wayPoint = endTile._worldPosition;
                return true;
            }

            // find a path between the tiles
            if (!pathFinder.FindPath(startTile, endTile))
            {
                return false;
            }

            // is there a current waypoint to get to?
            int x, y;
            // The waypoint comes back as x = column and y = row, hence the swapped arguments
            // below.
            pathFinder.GetNextWaypoint(out x, out y);

            endTile = this.GetGridTile(y, x);
            wayPoint = endTile._worldPosition;
            return true;
        }

        /// <summary>
        /// An off-map cell yields the zero vector, which cannot be told apart from a tile placed at
        /// the world origin.
        /// </summary>
        public void GetTilePosition(int row, int col, out Vector3 position)
        {
            if (col < 0 || col >= this._width || row < 0 || row >= this._height)
            {
                position = new Vector3();
                return;
            }
            position = this._layout[row, col]._worldPosition;
        }

        public void GridToScreen(GridTile gridCoordinate, out Vector2 screenCoordinate)
        {
            Viewport viewport = GraphicsManager.Instance.GraphicsDevice.Viewport;
            screenCoordinate = Vector2.Zero;
            this._camera.WorldToScreen(ref gridCoordinate._worldPosition, ref viewport, ref screenCoordinate);
        }

        /// <summary>
        /// The result depends on the current camera and viewport: the point is projected to screen
        /// and a ray is cast back onto Z = 0, so a point off that plane maps to the tile seen
        /// beneath it.
        /// </summary>
        public GridTile WorldToGrid(ref Vector3 worldCoordinate)
        {
            Viewport viewport = GraphicsManager.Instance.GraphicsDevice.Viewport;
            Vector2 screenPoint = Vector2.Zero;
            this._camera.WorldToScreen(ref worldCoordinate, ref viewport, ref screenPoint);
            return this.ScreenToGrid(ref screenPoint);
        }

        // Uses a cursor ray to find a world coordinate where the ray colides with the grid
        public void ScreenToWorld(ref Vector2 screenCoordinate, out Vector3 worldCoordinate)
        {
            Viewport viewport = GraphicsManager.Instance.GraphicsDevice.Viewport;
            Ray ray;

            _camera.CalculateCursorRay(ref screenCoordinate, ref viewport, out ray);

            float? distToWorld;
            ray.Intersects(ref ZPlane, out distToWorld);

            if (distToWorld == null)
            {
                worldCoordinate = Vector3.Zero;
                return;
            }

            worldCoordinate = new Vector3();
            worldCoordinate.X = ray.Direction.X * (float)distToWorld + ray.Position.X;
            worldCoordinate.Y = ray.Direction.Y * (float)distToWorld + ray.Position.Y;
            worldCoordinate.Z = ray.Direction.Z * (float)distToWorld + ray.Position.Z;
            return;
        }

        // Version with distance to world out parameter.
        // Uses a cursor ray to find a world coordinate where the ray colides with the grid
        public void ScreenToWorld(ref Vector2 screenCoordinate, out Vector3 worldCoordinate, out float distance)
        {
            worldCoordinate = Vector3.Zero;
            Viewport viewport = GraphicsManager.Instance.GraphicsDevice.Viewport;
            Ray ray;

            _camera.CalculateCursorRay(ref screenCoordinate, ref viewport, out ray);

            float? distToWorld;
            ray.Intersects(ref ZPlane, out distToWorld);

            // A miss reports distance 0 and leaves worldCoordinate at zero.
            distance = distToWorld ?? 0.0f;

            if (distToWorld != null)
            {
                worldCoordinate = new Vector3();
                worldCoordinate.X = ray.Position.X + ray.Direction.X * (float)distToWorld;
                worldCoordinate.Y = ray.Position.Y + ray.Direction.Y * (float)distToWorld;
                worldCoordinate.Z = ray.Position.Z + ray.Direction.Z * (float)distToWorld;
            }
        }

        /// <summary>
        /// Treats each cell as a rectangle of _worldGridTileSize measured back from _origin.
        /// </summary>
        public GridTile ScreenToGrid(ref Vector2 screenCoordinate)
        {
            Viewport viewport = GraphicsManager.Instance.GraphicsDevice.Viewport;
            Ray ray;

            _camera.CalculateCursorRay(ref screenCoordinate, ref viewport, out ray);

            float? distToGrid;
            ray.Intersects(ref ZPlane, out distToGrid);
            if (distToGrid != null)
            {
                float distance = (float)distToGrid;
                Vector3 localScreen = _origin;
                localScreen.X -= ((ray.Direction.X * distance) + ray.Position.X);
                localScreen.Y -= ((ray.Direction.Y * distance) + ray.Position.Y);
                localScreen.Z -= ((ray.Direction.Z * distance) + ray.Position.Z);
                // With radius 1 the row height is 1.5, so local Y 2.0 gives row 1.
                int row = (int)System.Math.Floor(localScreen.Y / _worldGridTileSize.Y);
                int col = 0;
                if (row % 2 == 0)
                {
                    col = (int)System.Math.Floor(localScreen.X / _worldGridTileSize.X);
                }
                else
                {
                    // Odd rows are shifted by half a column, e.g. local X 2.0 with spacing 1.732
                    // gives (2.0 - 0.866) / 1.732 = 0.65, so column 0. Negative rows take this
                    // branch because -1 % 2 is -1.
                    col = (int)System.Math.Floor((localScreen.X - (_worldGridTileSize.X * 0.5f)) / _worldGridTileSize.X);
                }

                GridTile tile = null;
                if (this.GetGridTile(row, col, out tile))
                {
                    return tile;
                }
            }
            // Returned both for a missed ray and for a cell outside the grid.
            return GridTile.Empty;
        }

        /// <summary>
        /// Same computation as the overload above, but the cell is returned unchecked, so it may
        /// lie outside the grid; it is null only when the ray misses the plane.
        /// </summary>
        public void ScreenToGrid(ref Vector2 screenCoordinate, out Cell? gridCell)
        {
            gridCell = null;
            Viewport viewport = GraphicsManager.Instance.GraphicsDevice.Viewport;
            Ray ray;
            _camera.CalculateCursorRay(ref screenCoordinate, ref viewport, out ray);
            float? distToGrid;
            ray.Intersects(ref ZPlane, out distToGrid);
            if (distToGrid != null)
            {
                float distance = (float)distToGrid;
                Vector3 localScreen = _origin;
                localScreen.X -= ((ray.Direction.X * distance) + ray.Position.X);
                localScreen.Y -= ((ray.Direction.Y * distance) + ray.Position.Y);
                localScreen.Z -= ((ray.Direction.Z * distance) + ray.Position.Z);
                int row = (int)System.Math.Floor(localScreen.Y / _worldGridTileSize.Y);
                int col = 0;
                if (row % 2 == 0)
                {
                    col = (int)System.Math.Floor(localScreen.X / _worldGridTileSize.X);
                }
                else
                {
                    col = (int)System.Math.Floor((localScreen.X - (_worldGridTileSize.X * 0.5f)) / _worldGridTileSize.X);
                }

                gridCell = new Cell(row, col);
            }
       }

        public override void Create()
        {
        }

        /// <summary>
        /// The _isDisposed guard stops tiles from being disposed twice, though base.Dispose still
        /// runs on every call. After disposal _layout is null, so indexing or GetGridTile throws.
        /// </summary>
        protected override void Dispose(bool all)
        {
            if (!this._isDisposed)
            {
                if (this._layout != null)
                {
                    for (int i = 0; i < this._layout.GetLength(0); ++i)
                    {
                        for (int j = 0; j < this._layout.GetLength(1); ++j)
                        {
                            this._layout[i, j].Dispose();
                        }
                    }
                    this._layout = null;
                }
            }
            base.Dispose(all);
            _isDisposed = true;
        }

        public override void Dispose()
        {
            this.Dispose(true);
            // All cleanup has run, so the finalizer is not needed.
            GC.SuppressFinalize(this);
        }
    }
    
    public enum NodeStatus
    {
        Unknown = 0,
        Open,
        Closed
    }

    /// <summary>
    /// Grid implements both methods with bounds checks, returning false or a zero vector for
    /// off-map cells.
    /// </summary>
    public interface IMap
    {
        int Width
        {
            get;
        }
        int Height
        {
            get;
        }
        bool IsTileClear(int row, int col);
        void GetTilePosition(int row, int col, out Vector3 position);
    }

    public interface IMapLocation
    {
        int X
        {
            get;
        }
        int Y
        {
            get;
        }
    }
}
