using System;
using System.Collections.Generic;
using System.Linq;

using Microsoft.Xna.Framework;
using NortaZo.Core;
using NortaZo.HexGrid;

namespace TD
{
    public class GridGenerator
    {
        static Random _random = new Random(0);
        static List<double> _seeds = new List<double>();
        static Random _gridRandom;
        public static Random GridRandom { get { return _gridRandom; } }
        static PathFinder _pathFinder;

        /// <summary>
        /// Builds the hex grid for one wave. The grid is two tiles wider and taller than requested,
        /// giving an outer ring that GetValidLocation never picks. Every random choice comes from
        /// _gridRandom, which is reseeded with index, so the same index replays the same sequence
        /// of choices.
        /// </summary>
        public static Grid GenerateGrid(int width, int height, int index)
        {
            while (_seeds.Count <= index)
                _seeds.Add(_random.NextDouble());

            // Load random number generator seed.
            double seed = _seeds[index];

            // Create a new grid at the requested width and height
            Grid grid = new Grid(width + 2, height + 2, true);

            // Get a random number generator for this grid.
            _gridRandom = new Random(index);

            // Initialize the grid pathfinder;
            PathFinder.Initialize(width + 2, height + 2);
            _pathFinder = new PathFinder(grid);

            // Calculate the starting location of the core grid to fit bounds.
            int startRow = (grid.Height - height) / 2;
            int startCol = (grid.Width - width) / 2;
            int endRow = (grid.Height + height) / 2;
            int endCol = (grid.Width + width) / 2;
            
            // Example: index 0–4 gives 2, 5–9 gives 3, 10–14 gives 0, 15–19 gives 1, and the cycle
            // repeats every 20. InsertSpawn still places at least one spawn when this is 0.
            int maxSpawns = (2 + index / 5) % 4;   // changes every fifth wave
            // Example: index 0–9 gives 2, 10–19 gives 3, 20–29 gives 4, 30–39 gives 0, 40–49 gives
            // 1, and the cycle repeats every 50.
            int maxExits = (2 + index / 10) % 5;   // changes every tenth wave

            // Add a spawn location and exit location
            InsertSpawn(grid, maxSpawns, 11, 16);
            // Spawns go in first because each exit must be at least 4 rows or 5 columns from every
            // spawn (distances above 3 and 4). Thresholds 7 and 11 give a fill walk of 7 to 10
            // steps.
            InsertExit(grid, maxExits, 7, 11, 3, 4);

            // Lower threshold for map coverage: ensures grid isn't too sparse
            float coverageLowThreshold = 47;
            // Higher threshold for map coverage: ensures grid isn't too crowded
            float coverageHighThreshold = 67;
            // Stores current map coverage, used to generate enough content  
            float currentCoverage = CalculateCoverage(grid);

            // Coverage must end between 47 and 67 percent. Each inner loop can overshoot the other
            // bound. The closing corrosion uses threshold 3, so a tile goes with 4 missing
            // neighbours instead of 5. That can drop coverage below 47 again, so the outer loop
            // repeats until one pass ends in range.
            while (currentCoverage < coverageLowThreshold || currentCoverage > coverageHighThreshold)
            {
                // FillGrid with threshold 3 restores a gap that has at least 4 of its 6 neighbours
                // present. CorrodeGrid with threshold 4 repeats until a pass removes nothing, each
                // pass dropping tiles with 5 or 6 missing neighbours.
                while (currentCoverage < coverageLowThreshold) // Ensure the grid is covered to at least the low threshold
                {
                    // Randomly insert missing tiles according to random chance
                    foreach (NortaZo.HexGrid.GridTile tile in grid._layout)
                    {
                        // Next(11) * 10 yields 0, 10, ... 100 with equal chance, so "> 75" passes
                        // only 80, 90 or 100. That is a 3-in-11 chance per missing tile.
                        int diceRoll = _gridRandom.Next(11) * 10;
                        if (diceRoll > 75 && tile.IsMissing)
                            tile.IsMissing = false;
                    }

                    // Fill in gaps that are mostly surrounded by tiles
                    FillGrid(grid, 3);
                    // Ensure map is not too empty
                    while (CorrodeGrid(grid, 4)) ;

                    // Re-calculate map coverage
                    currentCoverage = CalculateCoverage(grid);
                }
                while (currentCoverage > coverageHighThreshold) // Ensure the grid is not crowded
                {
                    // Randomly erode the grid according to random chance
                    foreach (NortaZo.HexGrid.GridTile tile in grid._layout)
                    {
                        // "> 70" passes the same three values as the fill roll, so each eligible
                        // tile is removed with a 3-in-11 chance. Spawn and exit tiles are never
                        // removed here.
                        int diceRoll = _gridRandom.Next(11) * 10;
                        if (diceRoll > 70 && !tile.IsMissing && !(tile is SpawnTile) && !(tile is ExitTile))
                            tile.IsMissing = true;
                    }

                    // Ensure grid is not left too sparse (isolated clumps e.g.)
                    while (CorrodeGrid(grid, 4)) ;

                    // Re-calculate map coverage
                    currentCoverage = CalculateCoverage(grid);
                }

                // Make sure grid not too empty--could be too sparse at this point if we just prune'd too much
                while (CorrodeGrid(grid, 3)) ;

                // One more coverage recalculations
                currentCoverage = CalculateCoverage(grid);
            }


            // Prepare terra firma
            foreach (SpawnTile spawn in grid.SpawnTiles)
                FillAdjacentTiles(grid, spawn.Row, spawn.Column);
            // Corrosion never removes spawns or exits but can strip their neighbours. Both rings
            // are restored here, before InsertTeleports runs its path checks.
            foreach (ExitTile exit in grid.ExitTiles)
                FillAdjacentTiles(grid, exit.Row, exit.Column);


            // Check for and repair dead-end subterranean passages
            InsertTeleports(grid);


            // Finally, fill in any missing locations
            foreach (NortaZo.HexGrid.GridTile tile in grid._layout)
            {
                // Anything still failing IsValid becomes an EmptyTile, keeping the old tile's
                // world position.
                if (!tile.IsValid)
                    InsertTileOfTypeAtLocation(grid, typeof(EmptyTile), tile.Row, tile.Column);
            }

            return grid;
        }

        /// <summary>
        /// Percentage of present tiles over the whole padded grid, border ring included. Example: a
        /// 12 x 12 grid (10 x 10 requested) with 72 present tiles gives 50.
        /// </summary>
        private static float CalculateCoverage(Grid grid)
        {
            float maxTiles = grid.Width * grid.Height;
            float tileCount = 0;
            foreach (NortaZo.HexGrid.GridTile tile in grid._layout)
                if (!tile.IsMissing)
                    tileCount++;
            float coveragePercent = (tileCount / maxTiles) * 100;

            return coveragePercent;
        }

        /// <summary>
        /// One row-major pass that marks a tile missing when more than threshold of its neighbours
        /// are missing. Neighbours GetGridTile cannot return count as missing, which makes edge
        /// tiles easier to remove. Removals apply at once and affect later tiles in the same pass.
        /// Returns true if anything was removed, so callers loop until it is stable.
        /// </summary>
        private static bool CorrodeGrid(Grid grid, int threshold)
        {
            bool result = false;
            for (int row = 0; row < grid.Height; row++)
            {
                for (int col = 0; col < grid.Width; col++)
                {
                    NortaZo.HexGrid.GridTile at = null;
                    if (grid.GetGridTile(row, col, out at) &&
                        !grid[row,col].IsMissing && !(at is SpawnTile) && !(at is ExitTile))
                    {
                        int missingAdjacent = CountAdjacentMissingTiles(grid, row, col);
                        if (missingAdjacent > threshold)
                        {
                            grid[row,col].IsMissing = true;
                            result = true;
                        }
                    }
                }
            }

            return result;
        }

        /// <summary>
        /// Counterpart of CorrodeGrid: restores a missing tile when more than threshold of its six
        /// neighbours are present. With threshold 3 a gap needs 4. Changes apply during the pass.
        /// </summary>
        private static bool FillGrid(Grid grid, int threshold)
        {
            bool result = false;
            for (int row = 0; row < grid.Height; row++)
            {
                for(int col = 0; col < grid.Width; col++)
                {
                    NortaZo.HexGrid.GridTile at = null;
                    if (grid.GetGridTile(row, col, out at) && grid[row, col].IsMissing)
                    {
                        int notMissingAdjacent = 6 - CountAdjacentMissingTiles(grid, row, col);
                        if (notMissingAdjacent > threshold)
                        {
                            grid[row, col].IsMissing = false;
                            result = true;
                        }
                    }
                }
            }

            return result;
        }

        /// <summary>
        /// Inserts a random number of spawn locations (at most maxSpawns) in random patches of the grid
        /// </summary>
        /// <param name="grid">The grid being generated</param>
        private static void InsertSpawn(Grid grid, int maxSpawns, 
            int fillThresholdLow, int fillThresholdHigh)
        {
            // How many spawn locations to generate
            int spawnCount = _gridRandom.Next(maxSpawns) + 1;
            // Next(maxSpawns) + 1 gives 1 to maxSpawns. Random.Next(0) returns 0, so a maxSpawns
            // of 0 still yields one spawn.
            for(int i = 0; i < spawnCount; i++)
            {
                int row = 0;
                int col = 0;

                GetValidLocation(grid, out row, out col);

                // Neighbours are filled before the spawn replaces the centre tile, so the spawn
                // starts with a full ring around it.
                FillAdjacentTiles(grid, row, col);

                // Insert spawn and fill out several tiles beyond it
                InsertTileOfTypeAtLocation(grid, typeof(SpawnTile), row, col);

                // Fill tiles along a randomly walked path from the spawn
                FillRandomlyAtLocation(grid, row, col, fillThresholdLow, fillThresholdHigh);
            }
        }

        /// <summary>
        /// Exit count is Next(max(maxExits - spawns, 1)) + 1, always at least one. Example:
        /// maxExits 4 with 1 spawn gives 1 to 3 exits; maxExits 2 with 2 spawns gives exactly 1.
        /// </summary>
        private static void InsertExit(Grid grid, int maxExits,
            int fillThresholdLow, int fillThresholdHigh,
            int minRowDistance, int minColDistance)
        {
            // How many exit locations to generate
            // Make sure to have enough spawn and exit for 1 per end (at least)
            int exitCount = _gridRandom.Next(Math.Max(maxExits - grid.SpawnTiles.Count, 1)) + 1;
            for (int i = 0; i < exitCount; i++)
            {
                int row = 0;
                int col = 0;
                bool validLoc = false;

                while (!validLoc)
                {
                    GetValidLocation(grid, out row, out col);

                    bool loc_isValid = true;
                    foreach (SpawnTile spawn in grid.SpawnTiles)
                    {
                        int spawnRow = spawn.Row;
                        int spawnCol = spawn.Column;

                        // A candidate is rejected only when it is within 3 rows and also within 4
                        // columns of some spawn. Being far enough on either axis is enough.
                        if (Math.Abs(spawnRow - row) <= minRowDistance &&
                            Math.Abs(spawnCol - col) <= minColDistance)
                        {
                            loc_isValid = false;
                            break;
                        }
                    }

                    if (loc_isValid)
                    {
                        FillAdjacentTiles(grid, row, col);

                        // Insert exit and fill out several tiles beyond it
                        InsertTileOfTypeAtLocation(grid, typeof(ExitTile), row, col);

                        // Fill tiles along a randomly walked path from the exit
                        FillRandomlyAtLocation(grid, row, col, fillThresholdLow, fillThresholdHigh);

                        validLoc = true;
                    }
                }
            }
        }

        /// <summary>
        /// The rules are asymmetric. A spawn is a dead end only if it reaches no exit. An exit is a
        /// dead end if any spawn fails to reach it; with no spawns, no exit is flagged. Every
        /// entrance is then linked with every exit, e.g. 2 entrances and 3 exits give each entrance
        /// 3 exits and each exit 2 entrances.
        /// </summary>
        private static void InsertTeleports(Grid grid)
        {
            // The outer loops walk these copies rather than the grid's own collections while tiles
            // are replaced.
            List<SpawnTile> spawnTiles = new List<SpawnTile>(grid.SpawnTiles);
            List<ExitTile> exitTiles = new List<ExitTile>(grid.ExitTiles);

            // Look for dead-end spawns...
            foreach (SpawnTile spawn in spawnTiles)
            {
                bool hasPathToExit = false;
                foreach (ExitTile exit in grid.ExitTiles)
                    hasPathToExit |= _pathFinder.FindPath(spawn, exit);

                if (!hasPathToExit)
                {
                    GridTile teleEntrTile = FindFurthestValidTile(grid, spawn.Row, spawn.Column);
                    InsertTileOfTypeAtLocation(grid, typeof(TeleportEntranceTile), teleEntrTile.Row, teleEntrTile.Column);
                }
            }

            // Look for dead-end exits...
            foreach (ExitTile exit in exitTiles)
            {
                bool hasPathFromSpawn = true;
                foreach (SpawnTile spawn in grid.SpawnTiles)
                    hasPathFromSpawn &= _pathFinder.FindPath(spawn, exit);

                if (!hasPathFromSpawn)
                {
                    GridTile teleExitTile = FindFurthestValidTile(grid, exit.Row, exit.Column);
                    InsertTileOfTypeAtLocation(grid, typeof(TeleportExitTile), teleExitTile.Row, teleExitTile.Column);
                }
            }

            // Link all Entrances and link to all Exits
            foreach (TeleportEntranceTile entrance in grid.TeleportEntranceTiles)
                foreach (TeleportExitTile exit in grid.TeleportExitTiles)
                {
                    // Link Entrance to Exits
                    entrance.ValidTeleportExits.Add(exit);
                    // And Exit to Entrances
                    exit.ValidTeleportEntrances.Add(entrance);
                }
        }
        
        private static NortaZo.HexGrid.GridTile InsertRandomTileOfType(Grid grid, Type type)
        {
            int row = 0;
            int col = 0;
            GetValidLocation(grid, out row, out col);

            // Insert the new tile and return it.
            return InsertTileOfTypeAtLocation(grid, type, row, col);
        }

        /// <summary>
        /// Replaces the tile at (row, col) with a new instance of type, built through its public
        /// (int, int) constructor, and copies the old tile's world position. _args is one static
        /// buffer overwritten on every call, so calls must not overlap across threads.
        /// </summary>
        private static NortaZo.HexGrid.GridTile InsertTileOfTypeAtLocation(Grid grid, Type type, int row, int col)
        {
            NortaZo.HexGrid.GridTile oldTile = grid.GetGridTile(row, col);
            _args[0] = row;
            _args[1] = col;

            // Create a tile of the appropriate type
            NortaZo.HexGrid.GridTile newTile = (NortaZo.HexGrid.GridTile)type.GetConstructor(_constructorParamTypes).Invoke(_args);

            // Ensure that the tiles are in the correct spot.
            newTile.SetWorldPosition(oldTile._worldPosition.X, oldTile._worldPosition.Y, oldTile._worldPosition.Z);

            // Store this tile off in the grid.
            grid[row, col] = newTile;

            return newTile;
        }
        /// <summary>
        /// These two arrays must stay matched: the first selects the constructor, the second
        /// carries the row and column passed to it.
        /// </summary>
        static Type[] _constructorParamTypes = { typeof(int), typeof(int) };
        static object[] _args = { 0, 0 };

        /// <summary>
        /// Gets a row and col that is not a spawn or exit tile.
        /// </summary>
        /// <param name="grid">The grid to choose from, cannot be null.</param>
        /// <param name="row">Output the found row.</param>
        /// <param name="col">Output the found column.</param>
        private static void GetValidLocation(Grid grid, out int row, out int col)
        {
            row = -1;
            col = -1;
            bool validLocationFound = false;

            while (!validLocationFound)
            {
                // Rows come from 1 to Height-2 and columns from 1 to Width-2, e.g. a 12-row grid
                // gives rows 1–10. isValid turns true when a spawn or exit is found nearby, so a
                // candidate is accepted only while it stays false.
                row = _gridRandom.Next(grid.Height - 2) + 1;
                col = _gridRandom.Next(grid.Width - 2) + 1;

                // Find a location that is valid - not a special tile and 
                // not adjacent to a special tile.
                NortaZo.HexGrid.GridTile tile;
                grid.GetGridTile(row, col, out tile);
                if (!(tile is SpawnTile) && !(tile is ExitTile))
                {
                    bool isValid = false;
                    isValid |= CheckAdjacentTilesForType(grid, row, col, typeof(SpawnTile));
                    isValid |= CheckAdjacentTilesForType(grid, row, col, typeof(ExitTile));

                    if (!isValid)
                    {
                        // Nothing adjacent this tile, but check out the tiles adjacent to build on.
                        foreach (AdjacentNode node in PathFinder.AdjacentNodes(row))
                        {
                            int row2 = row + node.Y;
                            int col2 = col + node.X;

                            // Check all adjacent tiles to make sure there isn't a spawn or an 
                            // exit tile near them.
                            NortaZo.HexGrid.GridTile adjTile;
                            grid.GetGridTile(row2, col2, out adjTile);
                            // Missing neighbours are not looked through, so the second ring is
                            // checked only across present tiles.
                            if (!adjTile.IsMissing)
                            {
                                isValid |= CheckAdjacentTilesForType(grid, row2, col2, typeof(SpawnTile));
                                isValid |= CheckAdjacentTilesForType(grid, row2, col2, typeof(ExitTile));
                            }
                        }

                        if (!isValid)
                            validLocationFound = true;
                    }
                }
            }
        }

        /// <summary>
        /// Ensures that adjacent tiles are at least empty tiles.  Does not populate
        /// existing tiles.
        /// </summary>
        /// <param name="grid"></param>
        /// <param name="row"></param>
        /// <param name="col"></param>
        private static void FillAdjacentTiles(Grid grid, int row, int col)
        {
            // Only neighbours that GetGridTile returns and that are missing become plain GridTile.
            // The centre tile is left unchanged.
            AdjacentNode[] nodes = PathFinder.AdjacentNodes(row);
            foreach (AdjacentNode node in nodes)
            {
                int row2 = row + node.Y;
                int col2 = col + node.X;
                NortaZo.HexGrid.GridTile tile = null;
                if (grid.GetGridTile(row2, col2, out tile))
                {
                    if (tile.IsMissing)
                        InsertTileOfTypeAtLocation(grid, typeof(GridTile), row2, col2);
                }
            }
        }

        /// <summary>
        /// Given a starting location, pick a random number of tiles within a randomly walked
        /// path.
        /// </summary>
        /// <param name="grid"></param>
        /// <param name="row"></param>
        /// <param name="col"></param>
        private static void FillRandomlyAtLocation(Grid grid, int row, int col, int low, int high)
        {
            // Next(high - low) + low yields low to high-1: 11–15 steps for spawns, 7–10 for exits.
            int count = _gridRandom.Next(high - low) + low;
            List<Cell?> usedTiles = new List<Cell?>();
            for (int i = 0; i < count; i++)
            {
                // Neighbour offsets depend on the row, so they are fetched again after every step.
                // Steps are not clamped to the grid.
                AdjacentNode[] nodes = PathFinder.AdjacentNodes(row);
                AdjacentNode node = nodes[_gridRandom.Next(nodes.GetLength(0))];
                row += node.Y;
                col += node.X;

                // Cell? lets FirstOrDefault return null for a new cell. A revisited cell still
                // uses up a step but is not filled again.
                if (usedTiles.FirstOrDefault(k => k.Value.Row == row && k.Value.Col == col) == null)
                {
                    FillAdjacentTiles(grid, row, col);
                    usedTiles.Add(new Cell(row, col));
                }
            }
        }

        /// <summary>
        /// Returns the count of all missing tiles around the given row and col.
        /// </summary>
        /// <param name="grid"></param>
        /// <param name="row"></param>
        /// <param name="col"></param>
        /// <returns></returns>
        private static int CountAdjacentMissingTiles(Grid grid, int row, int col)
        {
            int count = 0;
            AdjacentNode[] nodes = PathFinder.AdjacentNodes(row);
            foreach (AdjacentNode node in nodes)
            {
                int row2 = row + node.Y;
                int col2 = col + node.X;
                NortaZo.HexGrid.GridTile tile = null;
                if (!grid.GetGridTile(row2, col2, out tile))
                    count++;
                else if (tile.IsMissing)
                    count++;
            }

            return count;
        }

        /// <summary>
        /// Iterates through tiles adjacent to this tile and returns true
        /// if the tile is of the given type.
        /// 
        /// Assume tile is valid.
        /// </summary>
        /// <param name="grid"></param>
        /// <param name="row"></param>
        /// <param name="col"></param>
        /// <param name="type"></param>
        /// <returns></returns>
        private static bool CheckAdjacentTilesForType(Grid grid, int row, int col, Type type)
        {
            // Matches exact types only (GetType() == type), so subclasses do not count. Neighbours
            // are indexed without a bounds check, so every neighbour of (row, col) must lie inside
            // the grid.
            bool result = false;
            AdjacentNode[] nodes = PathFinder.AdjacentNodes(row);
            foreach (AdjacentNode node in nodes)
            {
                int row2 = row + node.Y;
                int col2 = col + node.X;
                result = result || grid[row2, col2].GetType() == type;
            }

            return result;
        }

        /// <summary>
        /// Returns the island tile furthest from (row, col) by straight-line distance in row/column
        /// units; the first one found wins ties. Returns null when the island is empty or holds
        /// only the start tile, since a distance of 0 never beats 0.
        /// </summary>
        private static GridTile FindFurthestValidTile(Grid grid, int row, int col)
        {
            GridTile tile = null;
            Vector2 startPos = new Vector2() { Y = row, X = col };
            float furtherstDist = 0.0f;

            List<GridTile> islandTiles = new List<GridTile>();
            GetAllTilesOnIslandAtLocation(grid, row, col, islandTiles);

            foreach (GridTile islTile in islandTiles)
            {
                Vector2 endPos = new Vector2() { Y = islTile.Row, X = islTile.Column };
                if (Vector2.Distance(startPos, endPos) > furtherstDist)
                {
                    furtherstDist = Vector2.Distance(startPos, endPos);
                    tile = islTile;
                }
            }

            return tile;
        }

        /// <summary>
        /// Recursive flood fill over present tiles connected to (row, col). Each tile is added
        /// once, compared by reference. Recursion depth grows with the island's size.
        /// </summary>
        private static void GetAllTilesOnIslandAtLocation(Grid grid, int row, int col, List<GridTile> islandTiles)
        {
            NortaZo.HexGrid.GridTile gridTile = null;
            if (grid.GetGridTile(row, col, out gridTile) && !gridTile.IsMissing)
            {
                if (islandTiles.FirstOrDefault(i => i == gridTile) == null)
                {
                    islandTiles.Add(gridTile as GridTile);
                    foreach (AdjacentNode adjNode in PathFinder.AdjacentNodes(row))
                        GetAllTilesOnIslandAtLocation(grid, gridTile.Row + adjNode.Y, gridTile.Column + adjNode.X, islandTiles);
                }
            }
        }
    }
}
