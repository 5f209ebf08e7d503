using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;
using NortaZo.Graphics;
using TD;
using Xunit;

// Screen routing through TDGame: a screen's GameState changes in a frame, ScreenManager reports it, TDGame closes all
// screens and Screen_Closed adds the next. Frames run in real time (RunOneFrame), so each transition takes its seconds.
[Collection("Game")]
public class ScreenFlowTests : IDisposable
{
    // Sets a state in its update on itself and on the screen under it, as the pause, game-over and summary screens do.
    class StateSetter : GameScreen
    {
        GameState _state;

        public StateSetter(GameScreen parent, GameState state) : base(null)
        {
            _parent = parent;
            _state = state;
            IsPopup = true;
        }

        public override void Update(GameTime gameTime, bool otherScreenHasFocus, bool coveredByOtherScreen)
        {
            GameState = _state;
            base.Update(gameTime, otherScreenHasFocus, coveredByOtherScreen);
        }
    }

    static TDGame Game => TDGame.Instance;
    static ScreenManager Manager => Game.Components.OfType<ScreenManager>().Single();

    static void RemoveScreens()
    {
        foreach (GameScreen screen in Manager.Screens.ToArray())
        {
            Manager.RemoveScreen(screen);
        }
    }

    // A clean screen list, and player one claimed as Press Start does, with the profile in a temporary folder.
    public ScreenFlowTests()
    {
        RemoveScreens();
        if (!Game.ActivePlayer.HasValue)
        {
            Environment.SetEnvironmentVariable("XDG_DATA_HOME", Path.Combine(Path.GetTempPath(), "ed-tests-" + Guid.NewGuid()));
            Game.ActivePlayer = PlayerIndex.One;
            RunUntil(() => !Game.PlayerWrapper.IsLoading);
        }
    }

    // Content unloaded, as the level loader leaves it: a closed game disposes its level's LevelProperties, which the
    // content cache still hands out until the next unload.
    public void Dispose()
    {
        RemoveScreens();
        GraphicsManager.Instance.Content.Unload();
    }

    // One pass of MonoGame's run loop less the SDL events: RunOneFrame leaves out the work other threads queue for
    // the main thread (the level loader's GPU resources).
    static readonly MethodInfo RunQueued = typeof(Game).Assembly.GetType("Microsoft.Xna.Framework.Threading")
        .GetMethod("Run", BindingFlags.NonPublic | BindingFlags.Static);

    static void Frame()
    {
        Game.RunOneFrame();
        RunQueued.Invoke(null, null);
    }

    static void RunUntil(Func<bool> done)
    {
        // ScreenManager skips its update while the game is inactive; RunOneFrame pumps no SDL focus events, so the game
        // stays as active as MonoGame starts it.
        Assert.True(Game.IsActive);
        DateTime end = DateTime.Now.AddSeconds(30);
        while (!done())
        {
            Assert.True(DateTime.Now < end, "timed out on " + string.Join(", ", Manager.Screens.Select(s => s.GetType().Name + " " + s.ScreenState)));
            Frame();
        }
    }

    static GameScreen Open(GameScreen screen)
    {
        Game.AddScreenEvents(screen);
        Manager.AddScreen(screen);
        return screen;
    }

    // The screen TDGame puts in place of this one once it has closed.
    static GameScreen Next(GameScreen screen)
    {
        RunUntil(() => !Manager.Screens.Contains(screen) && Manager.Screens.Count > 0);
        return Manager.Screens[0];
    }

    static GameScreen Leave(GameScreen screen, GameState state)
    {
        Manager.AddScreen(new StateSetter(screen, state));
        return Next(screen);
    }

    static GameScreen TitleLoading(GameType gameType, int gameLevel)
    {
        Game.GameType = gameType;
        Game.GameLevel = gameLevel;
        return Leave(Open(new TitleScreen()), GameState.Loading);
    }

    [Fact]
    public void SplashIntroEndsOnTheTitle()
    {
        Assert.IsType<TitleScreen>(Next(Open(new SplashScreen())));
    }

    [Fact]
    public void ChosenLevelAsksForTheSafeAreaUntilItIsAcceptedThenLoads()
    {
        Game.Player.SafeAreaDefined = false;
        GameScreen safeArea = TitleLoading(GameType.CampaignNormal, 0);
        Assert.IsType<SafeAreaScreen>(safeArea);

        // A, held for one frame in the list SDL key events fill (RunOneFrame pumps no SDL events).
        RunUntil(() => safeArea.ScreenState == ScreenState.Active);
        var keys = (List<Keys>)typeof(Keyboard).GetField("_keys", BindingFlags.NonPublic | BindingFlags.Static).GetValue(null);
        keys.Add(Game.Settings.Player1A);
        Frame();
        keys.Remove(Game.Settings.Player1A);
        Assert.IsType<LevelLoadScreen>(Next(safeArea));
        Assert.True(Game.Player.SafeAreaDefined);

        Manager.RemoveScreen(Manager.Screens[0]);
        Assert.IsType<LevelLoadScreen>(TitleLoading(GameType.CampaignNormal, 0));
    }

    [Fact]
    public void CreditsFromTheTitlePlayTheCampaignEndThenReturnToTheTitle()
    {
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
        // Calibrated to the title-safe area (the in-game camera backs off until the grid fits inside it).
        Game.Player.SafeAreaDefined = true;
        Game.Player.SafeAreaLeft = Game.SafeArea.Left;
        Game.Player.SafeAreaRight = Game.SafeArea.Right;
        Game.Player.SafeAreaTop = Game.SafeArea.Top;
        Game.Player.SafeAreaBottom = Game.SafeArea.Bottom;
        if (gameLevel < 0)
        {
            gameLevel += Levels.LevelCount(gameType);
        }
        GameScreen game = Next(TitleLoading(gameType, gameLevel));
        Assert.IsType(gameType == GameType.Tutorial ? typeof(TutorialScreen) : typeof(InGameScreen), game);

        Assert.IsType(expected, Leave(game, state));
        Assert.Equal(gameLevel + step, Game.GameLevel);
    }
}
