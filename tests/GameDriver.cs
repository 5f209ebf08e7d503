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

// Drives the booted game as its run loop does: real frames (Frame, RunUntil) for what runs on the clock and other
// threads (the level loader), or frames with the game's time stepped (Step, Press) through TDGame's own Update and
// Draw, with keys held in the list SDL key events fill (XInputHelper reads them under settings.xml's key map).
static class GameDriver
{
    // Sets a state in its update on itself and on the screen under it, as the pause, game-over and summary screens do.
    class StateSetter : GameScreen
    {
        GameState _state;

        public StateSetter(GameScreen parent, GameState state) : base(null)
        {
            // _parent is what makes the state reach the screen under it.
            _parent = parent;
            _state = state;
            // As a popup it leaves the screen under it uncovered.
            IsPopup = true;
        }

        public override void Update(GameTime gameTime, bool otherScreenHasFocus, bool coveredByOtherScreen)
        {
            // Set before base.Update, so the base update already sees the state.
            GameState = _state;
            base.Update(gameTime, otherScreenHasFocus, coveredByOtherScreen);
        }
    }

    public static TDGame Game => TDGame.Instance;
    public static ScreenManager Manager => Game.Components.OfType<ScreenManager>().Single();

    /// <summary>
    /// MonoGame's private key list, reached by name. Keys written here are read as if SDL events
    /// had filled it.
    /// </summary>
    static readonly List<Keys> HeldKeys = (List<Keys>)typeof(Keyboard).GetField("_keys", BindingFlags.NonPublic | BindingFlags.Static).GetValue(null);

    // One pass of MonoGame's run loop less the SDL events: RunOneFrame leaves out the work other threads queue for
    // the main thread (the level loader's GPU resources).
    static readonly MethodInfo RunQueued = typeof(Microsoft.Xna.Framework.Game).Assembly.GetType("Microsoft.Xna.Framework.Threading")
        .GetMethod("Run", BindingFlags.NonPublic | BindingFlags.Static);
    /// <summary>
    /// Update and Draw are protected, so they are called through reflection with the driver's own
    /// GameTime.
    /// </summary>
    static readonly MethodInfo UpdateGame = typeof(Microsoft.Xna.Framework.Game).GetMethod("Update", BindingFlags.NonPublic | BindingFlags.Instance);
    static readonly MethodInfo DrawGame = typeof(Microsoft.Xna.Framework.Game).GetMethod("Draw", BindingFlags.NonPublic | BindingFlags.Instance);
    /// <summary>
    /// Static and never reset, so game time keeps rising across tests.
    /// </summary>
    static TimeSpan _totalTime;

    /// <summary>
    /// One 60 Hz frame, about 16.67 ms.
    /// </summary>
    public static readonly TimeSpan FrameTime = TimeSpan.FromMilliseconds(1000.0 / 60.0);

    // A clean screen list, and player one claimed as Press Start does, with the profile in a temporary folder.
    public static void Reset()
    {
        RemoveScreens();
        HeldKeys.Clear();
        Game.Paused = false;
        // Only the first Reset in the process claims a player; later ones keep that profile.
        if (!Game.ActivePlayer.HasValue)
        {
            // Set before the player is claimed, so the profile is made in a fresh folder that no
            // other run shares.
            Environment.SetEnvironmentVariable("XDG_DATA_HOME", Path.Combine(Path.GetTempPath(), "ed-tests-" + Guid.NewGuid()));
            Game.ActivePlayer = PlayerIndex.One;
            // The profile loads on real frames, not stepped ones.
            RunUntil(() => !Game.PlayerWrapper.IsLoading);
        }
        // A level's tips hold back all other in-game input until dismissed; a test of them turns them on.
        Game.Player.ShowTips = false;
    }

    // Content unloaded, as the level loader leaves it: a closed game disposes its level's LevelProperties, which the
    // content cache still hands out until the next unload.
    public static void Close()
    {
        RemoveScreens();
        HeldKeys.Clear();
        Game.Paused = false;
        GraphicsManager.Instance.Content.Unload();
    }

    public static void RemoveScreens()
    {
        // Copied first, since RemoveScreen changes the list being walked.
        foreach (GameScreen screen in Manager.Screens.ToArray())
        {
            Manager.RemoveScreen(screen);
        }
    }

    public static void Frame()
    {
        Game.RunOneFrame();
        // Runs the work queued for the main thread, which RunOneFrame leaves undone.
        RunQueued.Invoke(null, null);
    }

    public static void RunUntil(Func<bool> done)
    {
        // ScreenManager skips its update while the game is inactive; RunOneFrame pumps no SDL focus events, so the game
        // stays as active as MonoGame starts it.
        Assert.True(Game.IsActive);
        // 30 s of real time. The failure message lists each screen and its state.
        DateTime end = DateTime.Now.AddSeconds(30);
        while (!done())
        {
            Assert.True(DateTime.Now < end, "timed out on " + string.Join(", ", Manager.Screens.Select(s => s.GetType().Name + " " + s.ScreenState)));
            Frame();
        }
    }

    // One update of the game, the time stepped by elapsed, with these keys held.
    public static void Step(TimeSpan elapsed, params Keys[] keys)
    {
        // Cleared first, so keys from an earlier step are not carried over.
        HeldKeys.Clear();
        HeldKeys.AddRange(keys);
        _totalTime += elapsed;
        UpdateGame.Invoke(Game, new object[] { new GameTime(_totalTime, elapsed) });
        // Cleared again, so a later real Frame sees no keys held.
        HeldKeys.Clear();
    }

    // One draw of every screen, as the frame after the last step.
    public static void Draw()
    {
        DrawGame.Invoke(Game, new object[] { new GameTime(_totalTime, FrameTime) });
    }

    public static void Step(params Keys[] keys)
    {
        Step(FrameTime, keys);
    }

    // Frames with the time stepped until the span has passed.
    public static void Wait(TimeSpan span)
    {
        // Steps in whole frames, so at least the given span of game time passes.
        for (TimeSpan t = TimeSpan.Zero; t < span; t += FrameTime)
        {
            Step();
        }
    }

    // A key pressed for one frame and released the next.
    public static void Press(params Keys[] keys)
    {
        // The empty step releases the keys, so pressing the same key again gives a new rising
        // edge.
        Step(keys);
        Step();
    }

    public static GameScreen Open(GameScreen screen)
    {
        // Events are hooked before the screen is added, so TDGame routes its state changes.
        Game.AddScreenEvents(screen);
        Manager.AddScreen(screen);
        return screen;
    }

    // The screen TDGame puts in place of this one once it has closed: the first that is not closing itself (a popup that
    // closes with it, as game over or the level summary, is removed a frame or more after it).
    public static GameScreen Next(GameScreen screen)
    {
        // The old screen must be gone and a screen that is not exiting must be present; either one
        // alone may belong to a mid-transition frame.
        RunUntil(() => !Manager.Screens.Contains(screen) && Manager.Screens.Any(s => !s.IsExiting));
        return Manager.Screens.First(s => !s.IsExiting);
    }

    public static GameScreen Leave(GameScreen screen, GameState state)
    {
        Manager.AddScreen(new StateSetter(screen, state));
        return Next(screen);
    }

    public static GameScreen TitleLoading(GameType gameType, int gameLevel)
    {
        // Set before the title leaves with Loading, since that is when the level is chosen.
        Game.GameType = gameType;
        Game.GameLevel = gameLevel;
        return Leave(Open(new TitleScreen()), GameState.Loading);
    }

    // Calibrated to the title-safe area (the in-game camera backs off until the grid fits inside it), so that a chosen
    // level loads without the calibration screen.
    public static void Calibrate()
    {
        Game.Player.SafeAreaDefined = true;
        Game.Player.SafeAreaLeft = Game.SafeArea.Left;
        Game.Player.SafeAreaRight = Game.SafeArea.Right;
        Game.Player.SafeAreaTop = Game.SafeArea.Top;
        Game.Player.SafeAreaBottom = Game.SafeArea.Bottom;
    }

    // A level chosen at the title (GameState.Loading), loaded by the level loader.
    public static InGameScreen LoadLevel(GameType gameType, int gameLevel)
    {
        Calibrate();
        TitleLoading(gameType, gameLevel);
        return Loaded();
    }

    // The InGameScreen (or TutorialScreen) that TDGame opens once the level loader is done, when it takes input.
    public static InGameScreen Loaded()
    {
        RunUntil(() => Manager.Screens.OfType<InGameScreen>().Any());
        InGameScreen game = Manager.Screens.OfType<InGameScreen>().Single();
        // Steps until the screen has finished coming in and takes input.
        while (game.ScreenState != ScreenState.Active)
        {
            Step(TimeSpan.FromMilliseconds(100));
        }
        return game;
    }

    // The cursor steered to a tile with the move keys (settings.xml's left stick), as GridCursor reads them: across
    // columns, then across rows.
    public static GridTile MoveTo(InGameScreen game, int row, int column)
    {
        // Capped at 300 steps, so a cursor that never arrives fails the assert below instead of
        // looping forever.
        for (int i = 0; i < 300; i++)
        {
            NortaZo.HexGrid.GridTile at = game.Cursor.GridPosition;
            if (at.Column != column)
                Step(at.Column < column ? Game.Settings.Player1ThumbstickLeftXmax : Game.Settings.Player1ThumbstickLeftXmin);
            else if (at.Row != row)
                Step(at.Row < row ? Game.Settings.Player1ThumbstickLeftYmin : Game.Settings.Player1ThumbstickLeftYmax);
            else
                break;
        }
        // An empty step releases the last move key.
        Step();
        // Compared as Point(X = column, Y = row).
        Assert.Equal(new Point(column, row), new Point(game.Cursor.GridPosition.Column, game.Cursor.GridPosition.Row));
        return (GridTile)game.Cursor.GridPosition;
    }

    // A private field of the object's own class.
    public static T Field<T>(object owner, string name)
    {
        // GetField on the runtime type finds no private field declared in a base class. A wrong
        // name gives a NullReferenceException.
        return (T)owner.GetType().GetField(name, BindingFlags.NonPublic | BindingFlags.Instance).GetValue(owner);
    }

    public static GridTile MoveTo(InGameScreen game, NortaZo.HexGrid.GridTile tile)
    {
        return MoveTo(game, tile.Row, tile.Column);
    }
}
