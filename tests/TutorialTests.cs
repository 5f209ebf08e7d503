using System;
using System.Linq;
using Microsoft.Xna.Framework.Input;
using NortaZo.Graphics;
using TD;
using static GameDriver;
using Xunit;

// The tutorial level played through TutorialScreen's own input: keys held through XInputHelper under settings.xml's
// map (Enter = A, Escape = B, U = X, Y = Y, W/A/S/D = left stick, Space = left stick click, R = right trigger, E = right
// shoulder, Left Ctrl = Start), with the game's time stepped.
[Collection("Game")]
public class TutorialTests : IDisposable
{
    static Settings Map => GameDriver.Game.Settings;

    public TutorialTests()
    {
        GameDriver.Reset();
    }

    public void Dispose()
    {
        GameDriver.Close();
    }

    // Until the current step waits for its action (its tip's delay and the last tip's fade run out).
    static TutorialAction NextAction(TutorialScreen tutorial)
    {
        // The loop stops after 3000 frames, so a step that never asks for an action returns None
        // instead of hanging.
        for (int i = 0; i < 3000 && tutorial.CurrentAction == TutorialAction.None; i++)
        {
            Step();
        }
        return tutorial.CurrentAction;
    }

    // Held right trigger opens the radial menu on the tower last picked; up takes the gun, down the tower base.
    static void PickWithRadialMenu(TowerType towerType)
    {
        // The first frame holds the trigger alone, and the stick direction joins it only in the
        // next frame.
        Step(Map.Player1RightTrigger);
        Step(Map.Player1RightTrigger, towerType == TowerType.Gun ? Map.Player1ThumbstickLeftYmax : Map.Player1ThumbstickLeftYmin);
        Step(Map.Player1RightTrigger);
        // This empty frame lets go of all keys; the check after PickWithRadialMenu confirms the
        // tower that was picked.
        Step();
    }

    // The keys the step's tips name for its action.
    static void Do(TutorialScreen tutorial)
    {
        TutorialStep step = tutorial.CurrentStep;
        switch (tutorial.CurrentAction)
        {
            case TutorialAction.Continue:
                Press(Map.Player1A);
                break;
            case TutorialAction.MoveCursor:
                // A cursor step highlights one tile, and Single fails if it has more or fewer.
                MoveTo(tutorial, step.Tiles.Single());
                break;
            case TutorialAction.BuildMode:
                PickWithRadialMenu(step.TowerType);
                Assert.Equal(step.TowerType, tutorial.BuildTower.TowerType);
                break;
            case TutorialAction.BuildTower:
                // Building may begin with another tower chosen; one press of the right shoulder is
                // expected to switch to the step's tower.
                if (tutorial.BuildTower.TowerType != step.TowerType)
                    Press(Map.Player1RightShoulder);
                // Cash is read before building so the cost can be seen once every tile is built.
                int spent = tutorial.Player.Cash;
                foreach (GridTile tile in step.Tiles)
                {
                    MoveTo(tutorial, tile);
                    Press(Map.Player1A);
                    Assert.Equal(step.TowerType, tile.Tower.TowerType);
                }
                Assert.True(tutorial.Player.Cash < spent);
                break;
            case TutorialAction.Cancel:
                Press(Map.Player1B);
                Assert.NotEqual(InputMode.Build, tutorial.InputMode);
                break;
            case TutorialAction.SendWave:
                int wave = tutorial.CreepSpawn.CurrentWave;
                Press(Map.Player1ThumbstickLeft);
                Assert.Equal(wave + 1, tutorial.CreepSpawn.CurrentWave);
                // The tutorial's waves come only when a step sends them: no countdown to the next (its tips speak of
                // the clock 'WAITING').
                Assert.True(tutorial.CreepSpawn.WaitingToSpawn || tutorial.CreepSpawn.NextWave == 0);
                break;
            case TutorialAction.SelectTower:
                MoveTo(tutorial, tutorial.Level.TowerCollection.Children.OfType<Tower>().First(tower => tower.TowerType == step.TowerType).GridTile);
                Press(Map.Player1A);
                break;
            case TutorialAction.UpgradeTower:
                MoveTo(tutorial, step.Tiles[0]);
                Press(Map.Player1X);
                // One press of X takes the selected tower from level 1 to level 2.
                Assert.Equal(2, tutorial.SelectedTower.GetCurrentUpgrade().UpgradeLevel);
                break;
            case TutorialAction.SellTower:
                int before = tutorial.Player.Cash;
                Press(Map.Player1Y);
                Assert.True(tutorial.Player.Cash > before);
                break;
        }
    }

    [Fact]
    public void EveryStepIsDoneWithTheButtonsItNamesAndTheLastReturnsToTheTitle()
    {
        TutorialScreen tutorial = Assert.IsType<TutorialScreen>(LoadLevel(GameType.Tutorial, 0));

        // FinishTutorial ends the loop because it is answered by the A press after the loop rather
        // than by Do.
        for (TutorialAction action = NextAction(tutorial); action != TutorialAction.FinishTutorial; action = NextAction(tutorial))
        {
            TutorialStep step = tutorial.CurrentStep;
            Do(tutorial);
            // The step was read before Do, which may move CurrentStep on to the next step.
            Assert.True(step.ActionCompleted, action + " was not done");
        }

        Press(Map.Player1A);
        Assert.Equal(GameState.Menu, tutorial.GameState);
        Assert.IsType<TitleScreen>(Next(tutorial));
    }

    // Start pauses the tutorial where it stands (its tip hidden, its delay held) and Start again resumes it.
    [Fact]
    public void StartPausesTheTutorialAndResumesIt()
    {
        TutorialScreen tutorial = Assert.IsType<TutorialScreen>(LoadLevel(GameType.Tutorial, 0));

        Press(Map.Player1Start);
        Assert.True(GameDriver.Game.Paused);
        Assert.Contains(Manager.Screens, screen => screen is PauseScreen);
        Wait(TimeSpan.FromSeconds(3));
        // Three paused seconds must not run down the tip's delay.
        Assert.Equal(TutorialAction.None, tutorial.CurrentAction);
        Assert.False(tutorial.CurrentStep.Popup.IsVisible);

        Press(Map.Player1Start);
        Assert.False(GameDriver.Game.Paused);
        Assert.Equal(TutorialAction.Continue, NextAction(tutorial));
        Assert.True(tutorial.CurrentStep.Popup.IsVisible);
    }

    // A step takes only the input it waits for: a tip's left stick click sends no wave, the build-mode step wants the
    // tower it names, and the build step builds on its highlighted tile only.
    [Fact]
    public void AStepRefusesInputItDoesNotWaitFor()
    {
        TutorialScreen tutorial = Assert.IsType<TutorialScreen>(LoadLevel(GameType.Tutorial, 0));

        NextAction(tutorial);
        // The first step waits for Continue, so this click must send no wave.
        Press(Map.Player1ThumbstickLeft);
        Assert.Equal(0, tutorial.CreepSpawn.CurrentWave);
        Assert.False(tutorial.CurrentStep.ActionCompleted);

        while (NextAction(tutorial) != TutorialAction.BuildMode)
            Do(tutorial);
        TutorialStep buildMode = tutorial.CurrentStep;
        // D1 picks the Wall, which is not the tower this step names, so the step stays undone.
        Press(Keys.D1);
        Assert.Equal(TowerType.Wall, tutorial.BuildTower.TowerType);
        Assert.False(buildMode.ActionCompleted);
        Press(Keys.D2);
        Assert.True(buildMode.ActionCompleted);

        while (NextAction(tutorial) != TutorialAction.BuildTower)
            Do(tutorial);
        GridTile highlighted = tutorial.CurrentStep.Tiles.Single();
        // The tile to the right of the highlighted one, which must lie inside the grid.
        GridTile beside = (GridTile)tutorial.Grid[highlighted.Row, highlighted.Column + 1];
        int cash = tutorial.Player.Cash;
        MoveTo(tutorial, beside);
        Press(Map.Player1A);
        Assert.Null(beside.Tower);
        // Unchanged cash shows that nothing was built or charged.
        Assert.Equal(cash, tutorial.Player.Cash);
        Assert.False(tutorial.CurrentStep.ActionCompleted);
    }
}
