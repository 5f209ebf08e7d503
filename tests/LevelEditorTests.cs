/*
 * Drives the level editor on the booted game to check tile drawing, teleport linking, saving,
 * loading, pausing and leaving. SetMouse replaces SDL's global-state delegate with a compiled
 * lambda that reports a fixed position and button mask. Click then holds and releases over a tile
 * for two frames. Board turns a grid into row-major strings, so that the edited level, the
 * reloaded level and the level loaded through the content pipeline compare equal. Each test works
 * on its own temporary file, and Dispose puts the real mouse delegate back.
 */
using System;
using System.IO;
using System.Linq;
using System.Linq.Expressions;
using System.Reflection;
using PlayerIndex = Microsoft.Xna.Framework.PlayerIndex;
using Rectangle = Microsoft.Xna.Framework.Rectangle;
using Vector2 = Microsoft.Xna.Framework.Vector2;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Input;
using NortaZo.Graphics;
using TD;
using Xunit;
using static GameDriver;

// The level editor as "edit FILE" starts it, driven through its own keys and mouse. MonoGame's Mouse.GetState reads
// SDL's global mouse state through a delegate field; the tests put their mouse there.
[Collection("Game")]
public class LevelEditorTests : IDisposable
{
    /// <summary>
    /// Each value is passed as the whole mask, so a click holds one button at a time and 0 releases
    /// all buttons.
    /// </summary>
    const int Left = 1, Right = 4; // SDL's button masks

    static readonly FieldInfo GlobalMouseState = typeof(Mouse).Assembly.GetType("Sdl+Mouse").GetField("GetGlobalState");
    /// <summary>
    /// The delegate in place when the test starts is kept, so Dispose can restore it after SetMouse
    /// has swapped it out.
    /// </summary>
    readonly object _sdlMouse = GlobalMouseState.GetValue(null);
    readonly string _file = Path.Combine(Path.GetTempPath(), "ed-editor-" + Guid.NewGuid(), "board.lvl");

    public LevelEditorTests()
    {
        GameDriver.Reset();
        Directory.CreateDirectory(Path.GetDirectoryName(_file));
        Game.LevelEditFile = _file;
    }

    public void Dispose()
    {
        GlobalMouseState.SetValue(null, _sdlMouse);
        Game.LevelEditFile = null;
        GameDriver.Close();
    }

    static void SetMouse(Vector2 position, int buttons)
    {
        Type type = GlobalMouseState.FieldType;
        Rectangle window = Game.Window.ClientBounds;
        ParameterExpression x = Expression.Parameter(typeof(int).MakeByRefType());
        ParameterExpression y = Expression.Parameter(typeof(int).MakeByRefType());
        // The lambda writes the by-reference x and y as the window's screen origin plus the
        // window-relative position, since SDL's global state is in desktop coordinates. It returns
        // the mask converted to the delegate's enum return type.
        GlobalMouseState.SetValue(null, Expression.Lambda(type, Expression.Block(
            Expression.Assign(x, Expression.Constant(window.X + (int)position.X)),
            Expression.Assign(y, Expression.Constant(window.Y + (int)position.Y)),
            Expression.Constant(Enum.ToObject(type.GetMethod("Invoke").ReturnType, buttons))), x, y).Compile());
    }

    static Level EditedLevel(LevelEditScreen editor)
    {
        return (Level)typeof(LevelEditScreen).GetField("_level", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(editor);
    }

    // A click on the tile's centre where the editor's camera shows it.
    static void Click(LevelEditScreen editor, int row, int col, int button = Left)
    {
        Grid grid = EditedLevel(editor).Grid;
        Vector2 position;
        // GridToScreen maps through the editor's camera, which is why OpenEditor resets the camera
        // before any click.
        grid.GridToScreen(grid[row, col], out position);
        SetMouse(position, button);
        // The button is down for one frame and up for the next, so the editor sees the press and
        // the release on separate updates.
        Step();
        SetMouse(position, 0);
        Step();
    }

    // Opened under the camera that the game starts with, as after the splash.
    static LevelEditScreen OpenEditor()
    {
        Game.ResetCamera();
        LevelEditScreen editor = (LevelEditScreen)Open(new LevelEditScreen());
        Step();
        return editor;
    }

    // Every tile that is not blank, with the teleport exits it links.
    static string[] Board(Grid grid)
    {
        return (from row in Enumerable.Range(0, grid.Height)
                from col in Enumerable.Range(0, grid.Width)
                let tile = grid[row, col]
                where tile.GetType() != typeof(GridTile) || !tile.IsMissing
                let exits = tile is TeleportEntranceTile ? (tile as TeleportEntranceTile).ValidTeleportExits : new TeleportExitTile[0].ToList()
                select $"{row},{col} {tile.GetType().Name}" + string.Concat(exits.Select(exit => $" -> {exit.Row},{exit.Column}"))).ToArray();
    }

    // The saved file in the XNB container of the game's level files (content/LevelWriter), read by the game's content
    // pipeline and LevelPropertiesReader.
    static LevelProperties ReadAsGameLevel(string fileName)
    {
        string folder = Path.GetDirectoryName(fileName);
        using (BinaryWriter writer = new BinaryWriter(File.Create(Path.Combine(folder, "level.xnb"))))
        {
            writer.Write(new[] { (byte)'X', (byte)'N', (byte)'B', (byte)'d', (byte)5, (byte)0 });
            // Written as 0 and overwritten at the end, once the total length is known.
            writer.Write(0);
            // One type reader, named by the next string and followed by its version int.
            writer.Write7BitEncodedInt(1);
            writer.Write("TD.LevelPropertiesReader, " + typeof(LevelProperties).Assembly.GetName().Name);
            writer.Write(0);
            // No shared resources; the 1 after it points the root object at the first, and only,
            // type reader.
            writer.Write7BitEncodedInt(0);
            writer.Write7BitEncodedInt(1);
            writer.Write(0); // LevelPropertiesReader's format version
            writer.Write(File.ReadAllBytes(fileName));
            // Offset 6 comes right after the six header bytes, and the int there becomes the whole
            // file's length.
            writer.Seek(6, SeekOrigin.Begin);
            writer.Write((int)writer.BaseStream.Length);
        }
        // A separate ContentManager rooted at the temporary folder, so "level" resolves to the
        // level.xnb just written.
        return new ContentManager(Game.Services, folder).Load<LevelProperties>("level");
    }

    [Fact]
    public void EditStartOpensTheEditorAfterTheSplashBeforeAnyPlayerIsClaimed()
    {
        // No player is claimed, as at first launch. The finally block claims player one again and
        // waits for its profile, so later tests start as Reset leaves them.
        Game.ActivePlayer = null;
        try
        {
            Assert.IsType<LevelEditScreen>(Next(Open(new SplashScreen())));
            Assert.True(Game.IsMouseVisible);
        }
        finally
        {
            Game.ActivePlayer = PlayerIndex.One;
            RunUntil(() => !Game.PlayerWrapper.IsLoading);
        }
    }

    [Fact]
    public void DrawnBoardSavesAsAGameLevelAndLoadsAgain()
    {
        LevelEditScreen editor = OpenEditor();
        // Keys 1-5 draw the tiles the board list shows: plain, spawn, exit, no-build, then with 5
        // a teleport entrance, whose linked exit comes from the next click.
        Press(Keys.D1);
        Click(editor, 18, 16);
        Press(Keys.D2);
        Click(editor, 18, 17);
        Press(Keys.D3);
        Click(editor, 18, 20);
        Press(Keys.D4);
        Click(editor, 19, 18);
        Press(Keys.D5);
        Click(editor, 17, 18);
        Click(editor, 20, 19);
        Press(Keys.S);

        string[] board = { "17,18 TeleportEntranceTile -> 20,19", "18,16 GridTile", "18,17 SpawnTile", "18,20 ExitTile",
            "19,18 NoBuildTile", "20,19 TeleportExitTile" };
        Assert.Equal(board, Board(EditedLevel(editor).Grid));
        // The same six lines from the editor's grid, from Level.Load and from the game's content
        // reader show that the file keeps every tile and link.
        Assert.Equal(board, Board(Level.Load(_file).Grid));
        Assert.Equal(board, Board(ReadAsGameLevel(_file).Grid));

        // N clears the board, and L loads the saved file back into it.
        Press(Keys.N);
        Assert.Empty(Board(EditedLevel(editor).Grid));
        Press(Keys.L);
        Assert.Equal(board, Board(EditedLevel(editor).Grid));
    }

    [Fact]
    public void RightButtonCancelsTheTeleportBeingLinkedElseErasesTheTile()
    {
        LevelEditScreen editor = OpenEditor();
        Press(Keys.D5);
        Click(editor, 18, 16);
        Click(editor, 18, 18);
        Click(editor, 18, 16);
        // Clicking the existing entrance starts a new link, which the right click cancels. So
        // 18,16 keeps its one exit, and the click on 18,20 makes a new, unlinked entrance.
        Click(editor, 18, 18, Right);
        Click(editor, 18, 20);
        Assert.Equal(new[] { "18,16 TeleportEntranceTile -> 18,18", "18,18 TeleportExitTile", "18,20 TeleportEntranceTile" },
            Board(EditedLevel(editor).Grid));

        Press(Keys.D1);
        // With no link pending, the right click erases: the entrance becomes an EmptyTile and its
        // exit stays.
        Click(editor, 18, 16, Right);
        Assert.Equal(new[] { "18,16 EmptyTile", "18,18 TeleportExitTile", "18,20 TeleportEntranceTile" }, Board(EditedLevel(editor).Grid));
    }

    // L before any save leaves the board; teleport tiles without links save: an exit whose entrance was erased, loaded
    // again, and an entrance not yet linked while the link lines are hidden (T).
    [Fact]
    public void UnlinkedTeleportTilesSaveAndLoadWaitsForASavedFile()
    {
        LevelEditScreen editor = OpenEditor();
        // L before any save leaves the empty board unchanged.
        Press(Keys.L);
        Press(Keys.D5);
        Click(editor, 18, 16);
        Click(editor, 18, 18);
        Click(editor, 18, 16, Right);
        Press(Keys.S);
        Press(Keys.L);
        Press(Keys.T);
        Click(editor, 18, 20);
        Press(Keys.S);

        Assert.Equal(new[] { "18,16 EmptyTile", "18,18 TeleportExitTile", "18,20 TeleportEntranceTile" }, Board(Level.Load(_file).Grid));
    }

    [Fact]
    public void SimpleCursorFollowsTheMouse()
    {
        // SetMouse adds the window origin, and reading the mouse takes it off again, so the cursor
        // sees the same (200, 120).
        SetMouse(new Vector2(200, 120), 0);
        SimpleCursor cursor = new SimpleCursor();
        TimeSpan time = TimeSpan.Zero;

        cursor.Update(ref time, ref time);
        Assert.Equal(new Vector2(200, 120), cursor.MousePosition);
    }

    [Fact]
    public void PropertiesPauseTheEditorUntilEscapeThenEscapeLeavesForTheTitle()
    {
        LevelEditScreen editor = OpenEditor();
        Press(Keys.P);
        Assert.True(Game.Paused);
        // The click while paused draws nothing, as the empty board after Escape shows.
        Click(editor, 18, 16);
        Press(Keys.Escape);
        Assert.False(Game.Paused);
        Assert.Empty(Board(EditedLevel(editor).Grid));

        // Unpaused, a second Escape leaves the editor, and the title screen takes its place.
        Press(Keys.Escape);
        Assert.IsType<TitleScreen>(Next(editor));
    }
}
