using System.Linq;
using TD;
using Xunit;

// The generated level files (content/LevelWriter) as the game loads and plays them: through Levels and
// LevelPropertiesReader, then cropped by Level for a player.
[Collection("Game")]
public class LevelTests
{
    [Theory]
    [InlineData(GameType.Tutorial)]
    [InlineData(GameType.Trial)]
    [InlineData(GameType.CampaignNormal)]
    public void EveryLevelLoadsAndEachSpawnReachesAnExit(GameType gameType)
    {
        // A level count of zero would let the loop below pass without checking anything.
        Assert.True(Levels.LevelCount(gameType) > 0);
        for (int i = 0; i < Levels.LevelCount(gameType); i++)
        {
            Level level = new Level(Levels.GetLevel(gameType, i), new Player());

            Assert.NotEmpty(level.LevelProperties.CreepWaves);
            Assert.NotEmpty(level.Grid.ActualSpawnTiles);
            Assert.NotEmpty(level.Grid.ActualExitTiles);
            // SpawnTiles is checked rather than ActualSpawnTiles, so every spawn the grid lists
            // must reach an exit.
            Assert.All(level.Grid.SpawnTiles, spawn => Assert.True(level.Grid.HasValidExitTile(spawn)));
        }
    }

    [Fact]
    public void TutorialBoardHasWhatTheTutorialStepsThrough()
    {
        Level level = new Level(Levels.GetLevel(GameType.Tutorial, 0), new Player());
        Grid grid = level.Grid;

        Assert.Contains(TowerType.Wall, level.LevelProperties.AvailableTowerNames);
        Assert.Contains(TowerType.Gun, level.LevelProperties.AvailableTowerNames);
        Assert.True(level.LevelProperties.CreepWaves.Count >= 3);

        // TutorialScreen: a gun tower on [3,2], then tower bases on [0..4,1] and [2..6,3], which must not block the way.
        var walls = Enumerable.Range(0, 5).Select(row => grid[row, 1]).Concat(Enumerable.Range(2, 5).Select(row => grid[row, 3])).ToList();
        // Each spot must be a plain, present GridTile so a tower can stand there; a spawn, exit or
        // missing tile would fail here.
        foreach (var tile in walls.Append(grid[3, 2]))
        {
            Assert.IsType<GridTile>(tile);
            Assert.False(tile.IsMissing);
        }
        // The walls are marked not clear before the route checks, so the tutorial's own layout
        // must still leave a way from each spawn to an exit and back.
        walls.ForEach(tile => tile.IsClear = false);
        Assert.All(grid.SpawnTiles, spawn => Assert.True(grid.HasValidExitTile(spawn)));
        Assert.All(grid.ExitTiles, exit => Assert.True(grid.HasValidSpawnTile(exit)));
    }

    // A tile put in place of another through the grid's indexer, as the level editor puts them: the spawn and exit lists
    // and the routes between them follow.
    [Fact]
    public void TilesPutInPlaceOfOthersUpdateTheSpawnsExitsAndRoutes()
    {
        Grid grid = new Level(Levels.GetLevel(GameType.Trial, 0), new Player()).Grid;
        SpawnTile spawn = grid.ActualSpawnTiles[0];
        ExitTile exit = grid.ActualExitTiles[0];
        Assert.NotEmpty(grid.GetValidExitTiles(spawn));

        // A new exit must join the routes from an existing spawn at once, with no rebuild called.
        ExitTile newExit = Put(grid, new ExitTile(2, 8));
        Assert.Contains(newExit, grid.GetValidExitTiles(spawn));

        // Plain tiles over the old spawn and exit must drop both from the grid's lists.
        Put(grid, new GridTile(spawn.Row, spawn.Column));
        Put(grid, new GridTile(exit.Row, exit.Column));
        Assert.DoesNotContain(spawn, grid.SpawnTiles);
        Assert.DoesNotContain(exit, grid.ExitTiles);
    }

    static T Put<T>(Grid grid, T tile) where T : GridTile
    {
        // The old tile's world position is read before the assignment below replaces that tile, so
        // the new tile takes its place on screen.
        tile.SetWorldPosition(ref grid[tile.Row, tile.Column]._worldPosition);
        grid[tile.Row, tile.Column] = tile;
        return tile;
    }

    // The health of a wave's creeps grows with the level (the multiplier) and the wave number, less the wave rush's
    // share as the level nears 50: (10 - 10/15) * 10 + (1 - 10/91) * 10 * 10.
    [Fact]
    public void CreepHealthTakesTheWaveRushAsAFraction()
    {
        CreepWave wave = new CreepWave { WaveNumber = 10 };
        wave.Multiplier = 10;

        // (10 - 0.667) * 10 = 93.3 and (1 - 0.110) * 100 = 89.0; their sum of 182.3 comes out as
        // 182.
        Assert.Equal(182, wave.CreepHealth);
    }
}
