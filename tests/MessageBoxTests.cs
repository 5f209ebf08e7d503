using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Input;
using NortaZo.Graphics;
using TD;
using static GameDriver;
using Xunit;

// A message box or sub-screen takes the key press that closes it alone: the screen under it stays open, where it was,
// and takes the next press. Keys through the screens' own input (Enter = A, Escape = B, Left Ctrl = Start, U = X).
[Collection("Game")]
public class MessageBoxTests : IDisposable
{
    public MessageBoxTests()
    {
        GameDriver.Reset();
    }

    public void Dispose()
    {
        GameDriver.Close();
    }

    static T Top<T>() where T : GameScreen
    {
        GameScreen top = Manager.Screens.Last();
        Assert.IsAssignableFrom<T>(top);
        return (T)top;
    }

    // The screen on top once every transition has ended.
    static T Settled<T>() where T : GameScreen
    {
        // After 1.2 seconds the top screen must be Active, so a transition still running fails
        // rather than passing for settled.
        Wait(TimeSpan.FromSeconds(1.2));
        Assert.Equal(ScreenState.Active, Top<T>().ScreenState);
        return Top<T>();
    }

    static void PressAll(params Keys[] keys)
    {
        foreach (Keys key in keys)
        {
            Press(key);
        }
    }

    [Theory]
    [InlineData(Keys.Enter, 0)]
    [InlineData(Keys.Escape, 3)]
    public void ResetPlayerDataBoxClosesAloneAndOptionsGoesOn(Keys key, int lastPlayedLevel)
    {
        // A non-zero level shows whether the box's choice reset the player data.
        Game.Player.LastPlayedCampaignLevel = 3;
        OptionsScreen options = (OptionsScreen)Open(new OptionsScreen(false, false));
        Settled<OptionsScreen>();
        PressAll(Keys.W, Keys.Enter);
        Settled<MessageBoxScreen>();

        // Options stays where it was under the box, and the box's press closes the box alone.
        PressAll(Keys.S, key);
        Assert.Same(options, Settled<OptionsScreen>());
        // Only Options remains once the box is gone.
        Assert.Single(Manager.Screens);
        Assert.Equal(lastPlayedLevel, Game.Player.LastPlayedCampaignLevel);

        // The box opens again with its Yes and No buttons.
        Press(Keys.Enter);
        MessageBoxScreen box = Settled<MessageBoxScreen>();
        // A second opening must fade the box's own menu fully in.
        Assert.Equal(1f, ((Menu)typeof(MessageBoxScreen).GetField("_standardMenu", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(box)).AlphaColor.W);
        Press(Keys.Escape);
        Settled<OptionsScreen>();
        Press(Keys.Escape);
        // Escape on Options closes it, leaving no screens.
        Wait(TimeSpan.FromSeconds(0.5));
        Assert.Empty(Manager.Screens);
    }

    [Theory]
    [InlineData(Keys.Enter)]
    [InlineData(Keys.Escape)]
    public void CalibrateDisplayReturnsToOptions(Keys key)
    {
        OptionsScreen options = (OptionsScreen)Open(new OptionsScreen(false, false));
        Settled<OptionsScreen>();
        PressAll(Keys.W, Keys.W, Keys.Enter);
        Settled<SafeAreaScreen>();
        // Enter or Escape both close the calibration screen, and Options keeps its cursor there,
        // so Enter opens it again.
        Press(key);
        Assert.Same(options, Settled<OptionsScreen>());
        Press(Keys.Enter);
        Settled<SafeAreaScreen>();
    }

    // Pause menu: Resume, Restart Level, Controls, Options, Purchase Game (trial), Quit to Main.
    [Theory]
    [InlineData(1, Keys.Escape)]
    [InlineData(2, Keys.Enter)]
    [InlineData(3, Keys.Escape)]
    [InlineData(4, Keys.Enter)]
    [InlineData(5, Keys.Escape)]
    public void PauseSubScreenClosesBackToThePauseMenuThenResumes(int item, Keys key)
    {
        InGameScreen game = LoadLevel(GameType.Trial, 0);
        Press(Keys.LeftControl);
        Settled<PauseScreen>();
        for (int i = 0; i < item; i++)
        {
            Press(Keys.S);
        }
        Press(Keys.Enter);
        // Each chosen item opens a screen over the pause menu.
        Settled<GameScreen>();
        Press(key);

        // The closing key acts on that screen alone: the game stays paused, in trial mode and with
        // no game state set.
        Settled<PauseScreen>();
        Assert.True(Game.Paused);
        Assert.True(Guide.IsTrialMode);
        Assert.Equal(GameState.None, game.GameState);

        // Start again resumes, with the level first and its HUD on top.
        Press(Keys.LeftControl);
        Wait(TimeSpan.FromSeconds(0.5));
        Assert.False(Game.Paused);
        Assert.Same(game, Manager.Screens[0]);
        Assert.IsType<HUDScreen>(Manager.Screens.Last());
    }

    [Fact]
    public void PauseOptionsLockCalibrateAndResetAndCloseToThePauseMenuWhoseResumeGoesOn()
    {
        InGameScreen game = LoadLevel(GameType.Trial, 0);
        Press(Keys.LeftControl);
        Settled<PauseScreen>();
        PressAll(Keys.S, Keys.S, Keys.S, Keys.Enter);
        Settled<OptionsScreen>();

        // Up from the first option goes round to the last one that is not locked.
        PressAll(Keys.W, Keys.Enter, Keys.S, Keys.S, Keys.Enter);
        Settled<OptionsScreen>();
        Press(Keys.Escape);
        Settled<PauseScreen>();

        Press(Keys.Enter);
        Wait(TimeSpan.FromSeconds(0.5));
        Assert.False(Game.Paused);
        Assert.Same(game, Manager.Screens[0]);
        Assert.True(game.HUD.IsVisible);
        Assert.IsType<HUDScreen>(Manager.Screens.Last());
    }

    [Theory]
    [InlineData(Keys.Enter, false)]
    [InlineData(Keys.Escape, true)]
    public void HideTipsQuestionClosesAloneAndTheLevelGoesOn(Keys key, bool showTips)
    {
        Game.Player.ShowTips = true;
        InGameScreen game = LoadLevel(GameType.Trial, 0);
        // The level data holds no tips yet: one is put in as HUDScreen makes one from a level's Popups.
        var popups = (List<HUDPopup>)typeof(HUDScreen).GetField("_popups", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(game.HUD);
        popups.Insert(0, new HUDPopup(new HUDPopupInfo { Speed = -1, Text = "tip" }, Microsoft.Xna.Framework.Vector2.Zero, PopupDirection.None));
        // Three seconds for the tip to come on screen.
        Wait(TimeSpan.FromSeconds(3));
        Assert.True(game.HUD.TipIsShowing && game.HUD.CurrentPopup.IsOnScreen);

        Press(Keys.U);
        Settled<MessageBoxScreen>();
        // Enter hides the tips from now on; Escape keeps them on.
        Press(key);
        Wait(TimeSpan.FromSeconds(0.5));
        Assert.IsType<HUDScreen>(Manager.Screens.Last());
        Assert.False(Game.Paused);
        // The HUD must take input again once the question is gone.
        Assert.False(game.HUD.IgnoreInput);
        Assert.Equal(showTips, Game.Player.ShowTips);
        Assert.Equal(showTips, game.HUD.TipIsShowing);
    }

    [Fact]
    public void QuitGameNoReturnsToTheMainMenu()
    {
        TitleScreen title = (TitleScreen)Open(new TitleScreen());
        Wait(TimeSpan.FromSeconds(1.5));
        // W from the first title item wraps to the last one, which asks about quitting.
        PressAll(Keys.W, Keys.Enter);
        Settled<MessageBoxScreen>();
        Press(Keys.Escape);

        // The title's Escape quits the game (Game.Exit sets _shouldExit) when it sees the box's press too.
        Assert.Same(title, Settled<TitleScreen>());
        Assert.False((bool)typeof(Microsoft.Xna.Framework.Game).GetField("_shouldExit", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(Game));
        // Enter must reopen the box, so the title's cursor did not move either.
        Press(Keys.Enter);
        Settled<MessageBoxScreen>();
    }
}
