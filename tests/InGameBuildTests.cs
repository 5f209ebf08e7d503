/*
 * Plays the trial level through the booted game's own input, to check tower picking, building,
 * upgrading and selling. Each test starts with GameDriver.Reset, loads level 0 through LoadLevel
 * and ends with Close. Keys are pressed a frame at a time, so InGameScreen reads them as a
 * player's input. The asserts then read the screen's mode, the cursor colour, tower states and the
 * player's cash. Build wraps the usual sequence: the number key for a tower, the cursor steered to
 * a tile, then the A-mapped key.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;
using TD;
using static GameDriver;
using Xunit;

// The trial level (12 x 8 tiles; spawn tiles at column 0 and exit tiles at column 11, rows 4-6; towers Wall, Gun,
// Freeze, Laser) played through InGameScreen's own input: keys held through XInputHelper under settings.xml's map.
[Collection("Game")]
public class InGameBuildTests : IDisposable
{
    /// <summary>
    /// The key map, so tests press whichever keyboard keys are bound to pad buttons and sticks.
    /// </summary>
    static Settings Map => GameDriver.Game.Settings;

    public InGameBuildTests()
    {
        GameDriver.Reset();
    }

    public void Dispose()
    {
        GameDriver.Close();
    }

    static void StepUntilActive(Tower tower)
    {
        // Up to 600 frames, ten seconds at 60 frames per second, for a build or an upgrade to
        // finish. The assert after the loop reports a tower that never got there.
        for (int i = 0; i < 600 && tower.State != TowerState.Active; i++)
        {
            Step();
        }
        Assert.Equal(TowerState.Active, tower.State);
    }

    static GridTile Build(InGameScreen game, Keys towerKey, int row, int column)
    {
        Press(towerKey);
        GridTile tile = MoveTo(game, row, column);
        // The tile comes back whether or not a tower went up, so callers check tile.Tower
        // themselves.
        Press(Map.Player1A);
        return tile;
    }

    [Fact]
    public void BuildModeDrawsTheGhostTowerAndTheHudPanel()
    {
        InGameScreen game = LoadLevel(GameType.Trial, 0);

        Press(Keys.D2);
        Draw();

        Assert.Equal(TowerType.Gun, game.BuildTower.TowerType);
    }

    [Fact]
    public void TowerIsPickedByNumberShouldersAndRadialMenuAndTheCursorShowsWhereItMayBeBuilt()
    {
        InGameScreen game = LoadLevel(GameType.Trial, 0);

        Press(Keys.D2);
        Assert.Equal(InputMode.Build, game.InputMode);
        Assert.Equal(TowerType.Gun, game.BuildTower.TowerType);
        // Red on the spawn tile where the cursor starts, and lime green on an open tile the gun
        // may take.
        Assert.Equal(Color.Red, game.Cursor.CursorColor);
        MoveTo(game, 2, 3);
        Assert.Equal(Color.LimeGreen, game.Cursor.CursorColor);

        Press(Map.Player1RightShoulder);
        Assert.Equal(TowerType.Freeze, game.BuildTower.TowerType);
        Press(Map.Player1LeftShoulder);
        Press(Map.Player1LeftShoulder);
        Assert.Equal(TowerType.Wall, game.BuildTower.TowerType);
        // A third left-shoulder press at Wall, the first tower, keeps Wall rather than wrapping
        // round.
        Press(Map.Player1LeftShoulder);
        Assert.Equal(TowerType.Wall, game.BuildTower.TowerType);

        // Held right trigger: the menu opens on the first unlocked tower (the centre); down-right picks the laser, and
        // the cursor stays put while the menu is up.
        Step(Map.Player1RightTrigger);
        Assert.True(game.RadialMenu.IsShowing);
        Step(Map.Player1RightTrigger, Map.Player1ThumbstickLeftYmin, Map.Player1ThumbstickLeftXmax);
        Step(Map.Player1RightTrigger);
        Assert.Equal(TowerType.Laser, game.RadialMenu.SelectedType);
        Step();
        Assert.False(game.RadialMenu.IsShowing);
        Assert.Equal(InputMode.Build, game.InputMode);
        Assert.Equal(TowerType.Laser, game.BuildTower.TowerType);
        Assert.Equal(new Point(3, 2), new Point(game.Cursor.GridPosition.Column, game.Cursor.GridPosition.Row));
    }

    [Fact]
    public void EnterBuildsOnAnOpenTileForTheTowersCostAndNothingOnASpawnTileOrWithTooLittleCash()
    {
        InGameScreen game = LoadLevel(GameType.Trial, 0);
        int cash = game.Player.Cash;
        // The cursor starts on a spawn tile, so pressing A at once tries to build there.
        GridTile spawn = (GridTile)game.Cursor.GridPosition;
        Assert.IsType<SpawnTile>(spawn);

        Press(Keys.D2);
        Press(Map.Player1A);
        Assert.Null(spawn.Tower);
        Assert.Equal(cash, game.Player.Cash);

        GridTile tile = Build(game, Keys.D2, 2, 3);
        Assert.IsType<GunTower>(tile.Tower);
        Assert.Contains(tile.Tower, game.Level.TowerCollection.Children);
        // The gun's price of 25 comes out of cash, and the 24 set below is one short of it.
        Assert.Equal(cash - 25, game.Player.Cash);

        game.Player.Cash = 24;
        tile = Build(game, Keys.D2, 2, 5);
        Assert.Null(tile.Tower);
        Assert.Equal(24, game.Player.Cash);
    }

    // Walls down column 5 may close every row but the last; a gun built on a wall (a tower base) refunds the base.
    [Fact]
    public void NoTowerMayCutEveryPathAndATowerOnABaseRefundsTheBase()
    {
        InGameScreen game = LoadLevel(GameType.Trial, 0);
        for (int row = 0; row < 7; row++)
        {
            // Each wall in rows 0-6 of column 5 is left to finish building before the next goes
            // up.
            Tower wall = Build(game, Keys.D1, row, 5).Tower;
            Assert.IsType<TowerBase>(wall);
            StepUntilActive(wall);
        }
        int cash = game.Player.Cash;

        // A wall on row 7 would close column 5 completely and cut the spawn tiles at column 0 off
        // from the exits at column 11. The build is refused and no cash is taken.
        GridTile last = MoveTo(game, 7, 5);
        Press(Map.Player1A);
        Assert.Null(last.Tower);
        Assert.Equal(cash, game.Player.Cash);

        GridTile tile = MoveTo(game, 3, 5);
        Tower wallBase = tile.Tower;
        Press(Keys.D2);
        // InGameScreen keeps its check of the tile under a resting cursor for half a second (made for the wall).
        Wait(TimeSpan.FromSeconds(0.5));
        Press(Map.Player1A);
        Assert.IsType<GunTower>(tile.Tower);
        // Trace: the replaced wall is marked Sold, its full TotalCost is credited, and the gun's
        // 25 is taken, giving cash + TotalCost - 25.
        Assert.Equal(TowerState.Sold, wallBase.State);
        Assert.Equal(cash + wallBase.TotalCost - 25, game.Player.Cash);
    }

    [Fact]
    public void SelectedTowerUpgradesWhileCashAllowsToItsLastLevelAndSellsForItsRefund()
    {
        InGameScreen game = LoadLevel(GameType.Trial, 0);
        Tower tower = Build(game, Keys.D2, 2, 3).Tower;

        // Enter on it selects it; Escape cancels; with Autoselect Tower on, hovering selects it.
        game.Player.AutoSelectTower = false;
        // B leaves the mode that Build left behind, and nothing is selected.
        Press(Map.Player1B);
        Assert.Equal(InputMode.Nothing, game.InputMode);
        Assert.Null(game.SelectedTower);
        Press(Map.Player1A);
        Assert.Same(tower, game.SelectedTower);
        Assert.Equal(InputMode.Selected, game.InputMode);
        Press(Map.Player1B);
        Assert.Null(game.SelectedTower);
        game.Player.AutoSelectTower = true;
        // With the cursor still resting on the tower, one frame is enough for hover selection to
        // pick it.
        Step();
        Assert.Same(tower, game.SelectedTower);
        Draw();

        StepUntilActive(tower);
        // One short of the upgrade cost, so X starts nothing and the tower stays Active.
        game.Player.Cash = tower.CostToUpgrade - 1;
        Press(Map.Player1X);
        Assert.Equal(TowerState.Active, tower.State);

        game.Player.Cash = 1000;
        // Each upgrade takes its cost at once and holds the tower in Upgrading until
        // StepUntilActive sees it finish. The loop stops at upgrade level 4, where a further X
        // neither upgrades the tower nor charges.
        while (!tower.IsMaxLevel)
        {
            int cash = game.Player.Cash;
            int cost = tower.CostToUpgrade;
            Press(Map.Player1X);
            Assert.Equal(TowerState.Upgrading, tower.State);
            Assert.Equal(cash - cost, game.Player.Cash);
            StepUntilActive(tower);
        }
        Assert.Equal(4, tower.GetCurrentUpgrade().UpgradeLevel);
        int spent = game.Player.Cash;
        Press(Map.Player1X);
        Assert.Equal(TowerState.Active, tower.State);
        Assert.Equal(spent, game.Player.Cash);
        Draw();

        // The expected refund comes from the tower itself, at the creep spawn's completion before
        // the sale.
        int refund = tower.Refund(game.CreepSpawn.PercentComplete);
        Press(Map.Player1Y);
        Assert.Equal(spent + refund, game.Player.Cash);
        Assert.Equal(TowerState.Selling, tower.State);
        // A second of frames lets the sale finish, after which the tile is empty and nothing is
        // selected.
        Wait(TimeSpan.FromSeconds(1));
        Assert.Null(game.SelectedTower);
        Assert.Null(((GridTile)game.Cursor.GridPosition).Tower);
    }
}
