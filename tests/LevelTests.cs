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
        Assert.True(Levels.LevelCount(gameType) > 0);
        for (int i = 0; i < Levels.LevelCount(gameType); i++)
        {
            Level level = new Level(Levels.GetLevel(gameType, i), new Player());

            Assert.NotEmpty(level.LevelProperties.CreepWaves);
            Assert.NotEmpty(level.Grid.ActualSpawnTiles);
            Assert.NotEmpty(level.Grid.ActualExitTiles);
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
        foreach (var tile in walls.Append(grid[3, 2]))
        {
            Assert.IsType<GridTile>(tile);
            Assert.False(tile.IsMissing);
        }
        walls.ForEach(tile => tile.IsClear = false);
        Assert.All(grid.SpawnTiles, spawn => Assert.True(grid.HasValidExitTile(spawn)));
        Assert.All(grid.ExitTiles, exit => Assert.True(grid.HasValidSpawnTile(exit)));
    }
}
