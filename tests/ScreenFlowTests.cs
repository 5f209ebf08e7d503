using System;
using NortaZo.Graphics;
using TD;
using static GameDriver;
using Xunit;

// Screen routing through TDGame: a screen's GameState changes in a frame, ScreenManager reports it, TDGame closes all
// screens and Screen_Closed adds the next. Frames run in real time (RunOneFrame), so each transition takes its seconds.
[Collection("Game")]
public class ScreenFlowTests : IDisposable
{
    public ScreenFlowTests()
    {
        GameDriver.Reset();
    }

    public void Dispose()
    {
        GameDriver.Close();
    }

    [Fact]
    public void SplashIntroEndsOnTheTitle()
    {
        Assert.IsType<TitleScreen>(Next(Open(new SplashScreen())));
    }

    [Fact]
    public void ChosenLevelAsksForTheSafeAreaUntilItIsAcceptedThenLoads()
    {
        // Cleared so that choosing a level from the title goes to the safe area screen first.
        Game.Player.SafeAreaDefined = false;
        GameScreen safeArea = TitleLoading(GameType.CampaignNormal, 0);
        Assert.IsType<SafeAreaScreen>(safeArea);

        // The accepting key is pressed only once the screen's transition has finished and it is
        // active.
        RunUntil(() => safeArea.ScreenState == ScreenState.Active);
        Step(Game.Settings.Player1A);
        Assert.IsType<LevelLoadScreen>(Next(safeArea));
        Assert.True(Game.Player.SafeAreaDefined);

        // The first screen is removed before the title is opened again.
        Manager.RemoveScreen(Manager.Screens[0]);
        // Once accepted, the safe area is skipped and the level loads straight away.
        Assert.IsType<LevelLoadScreen>(TitleLoading(GameType.CampaignNormal, 0));
    }

    [Fact]
    public void CreditsFromTheTitlePlayTheCampaignEndThenReturnToTheTitle()
    {
        // The credits screen is left with Exiting, and that leads back to the title.
        Game.GameType = GameType.CampaignNormal;
        Game.GameLevel = 30;
        GameScreen credits = Leave(Open(new TitleScreen()), GameState.Credits);
        Assert.IsType<CreditsScreen>(credits);
        Assert.IsType<TitleScreen>(Leave(credits, GameState.Exiting));
    }

    // The level load opens its game screen once loaded; that screen's state (set by the summary, game over, pause or the
    // tutorial's end) leads on. Level -1 is the last campaign level; step is how far the state moves GameLevel.
    [Theory]
    [InlineData(GameType.CampaignNormal, 0, GameState.Confirmed, typeof(LevelLoadScreen), 1)]
    [InlineData(GameType.CampaignNormal, -1, GameState.Confirmed, typeof(CreditsScreen), 1)]
    [InlineData(GameType.CampaignNormal, 0, GameState.RestartLevel, typeof(LevelLoadScreen), 0)]
    [InlineData(GameType.CampaignNormal, 0, GameState.MainMenu, typeof(TitleScreen), 0)]
    [InlineData(GameType.CampaignNormal, 0, GameState.Back, typeof(TitleScreen), 0)]
    [InlineData(GameType.CampaignNormal, 0, GameState.Reset, typeof(LevelLoadScreen), 0)]
    [InlineData(GameType.Tutorial, 0, GameState.Menu, typeof(TitleScreen), 0)]
    public void LoadedLevelOpensItsGameWhoseStateLeadsOn(GameType gameType, int gameLevel, GameState state, Type expected, int step)
    {
        // A negative level counts back from the end: with 30 levels, -1 becomes 29.
        if (gameLevel < 0)
        {
            gameLevel += Levels.LevelCount(gameType);
        }
        GameScreen game = LoadLevel(gameType, gameLevel);
        Assert.IsType(gameType == GameType.Tutorial ? typeof(TutorialScreen) : typeof(InGameScreen), game);

        Assert.IsType(expected, Leave(game, state));
        // Only Confirmed moves GameLevel, and only by one; the other states leave it unchanged.
        Assert.Equal(gameLevel + step, Game.GameLevel);
    }
}
