/*
 * Checks the hex grid's path finding and tile lookup on small in-memory grids, with no graphics.
 * TestGrid fills the layout with BareTiles, gives each a world position, sizes the static
 * PathFinder and builds one for itself. Route joins TryFindPath's first waypoint and the path the
 * PathFinder stores into one tile list. Adjacent takes its neighbour offsets from
 * PathFinder.AdjacentNodes for the first tile's row.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework;
using NortaZo.HexGrid;
using Xunit;

namespace Tests
{
    public class HexGridTests
    {
        // A tile without the default grid-tile effect (that needs the graphics device and content).
        class BareTile : GridTile
        {
            public BareTile(int row, int column) : base(row, column) { }
            protected override void Initialize() { }
        }

        // The hex grid's own layout (odd rows shifted half a tile), without a camera to derive it from.
        class TestGrid : Grid
        {
            public TestGrid(int width, int height)
            {
                _width = width;
                _height = height;
                _layout = new GridTile[height, width];
                for (int row = 0; row < height; row++)
                {
                    for (int col = 0; col < width; col++)
                    {
                        _layout[row, col] = new BareTile(row, col);
                        // Odd rows shift half a unit right, and rows step 0.866 up, so
                        // neighbouring centres are one unit apart. For example, row 1, column 0
                        // sits at (0.5, 0.866), at a distance of sqrt(0.25 + 0.75) = 1 from (0,
                        // 0).
                        _layout[row, col]._worldPosition = new Vector3(col + (row % 2) * 0.5f, row * 0.866f, 0);
                    }
                }
                // The static PathFinder is sized for this grid before its instance is created, so
                // each new TestGrid resizes it for the tests after it.
                PathFinder.Initialize(width, height);
                _pathFinder = new PathFinder(this);
            }

            public List<GridTile> Route(GridTile start, GridTile exit)
            {
                var route = new List<GridTile>();
                Vector3 wayPoint;
                if (!TryFindPath(start, exit, out wayPoint))
                {
                    return null;
                }
                // The waypoint is matched back to a tile by exact world position; Single throws if
                // it lands on no tile centre.
                route.Add(_layout.Cast<GridTile>().Single(t => t._worldPosition == wayPoint));
                // Path nodes hold the column in X and the row in Y, hence the swap into this[row,
                // column].
                route.AddRange(_pathFinder._path.Select(n => this[n.Y, n.X]));
                return route;
            }
        }

        static bool Adjacent(GridTile a, GridTile b)
        {
            // The offsets are taken for a's row because odd and even rows have different diagonal
            // neighbours.
            return PathFinder.AdjacentNodes(a.Row).Any(n => a.Column + n.X == b.Column && a.Row + n.Y == b.Row);
        }

        [Fact]
        public void PathGoesAroundBlockedTiles()
        {
            var grid = new TestGrid(5, 5);
            for (int row = 0; row < 4; row++)
            {
                grid[row, 2].IsClear = false; // a wall with one gap, at row 4
            }

            List<GridTile> route = grid.Route(grid[2, 0], grid[2, 4]);

            Assert.NotNull(route);
            // The route leaves out the start tile: its first entry is a neighbour of the start,
            // and its last entry is the exit.
            Assert.True(Adjacent(grid[2, 0], route[0]));
            for (int i = 1; i < route.Count; i++)
            {
                Assert.True(Adjacent(route[i - 1], route[i]), $"{route[i - 1]} -> {route[i]}");
            }
            Assert.All(route, t => Assert.True(t.IsClear));
            Assert.Contains(grid[4, 2], route);
            Assert.Equal(grid[2, 4], route[route.Count - 1]);
        }

        [Fact]
        public void PathIsTheShortestAroundAWall()
        {
            var grid = new TestGrid(5, 5);
            for (int row = 1; row < 4; row++)
            {
                grid[row, 2].IsClear = false;
            }

            // over the top of the wall in five steps; heading straight for the exit went round the bottom in seven
            Assert.Equal(5, grid.Route(grid[0, 4], grid[3, 0]).Count);
        }

        [Fact]
        public void TileLookupKeepsRowAndColumnOnTheGrid()
        {
            var grid = new TestGrid(5, 5);

            // Out-of-range indices are clamped to the grid: row -1 becomes 0, and (7, -3) becomes
            // (4, 0) on this 5 x 5 grid.
            Assert.Same(grid[0, 2], grid.GetGridTile(-1, 2));
            Assert.Same(grid[4, 0], grid.GetGridTile(7, -3));
        }

        [Fact]
        public void NoPathWhenTheExitIsWalledOff()
        {
            var grid = new TestGrid(5, 5);
            for (int row = 0; row < 5; row++)
            {
                grid[row, 3].IsClear = false;
            }

            // A wall down every row of column 3 leaves no crossing, so TryFindPath fails and Route
            // returns null.
            Assert.Null(grid.Route(grid[2, 0], grid[2, 4]));
        }
    }
}
