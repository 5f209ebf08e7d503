using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Storage;
using NortaZo.Graphics;
using TD;
using static GameDriver;
using Xunit;
using Vector3 = Microsoft.Xna.Framework.Vector3;

// The trial level played through Level's and InGameScreen's own update and input, the game's time stepped 100 ms a
// frame. Its board: 12 x 8 tiles, spawn tiles at column 0 and exits at column 11 (rows 4-6); waves of 5 and 7 normal
// creeps, then 9 normal bosses, each 40 s after the one before once Space has sent the first.
[Collection("Game")]
public class LevelPlayTests : IDisposable
{
    static readonly TimeSpan Tick = TimeSpan.FromMilliseconds(100);

    public LevelPlayTests()
    {
        GameDriver.Reset();
    }

    public void Dispose()
    {
        GameDriver.Close();
    }

    // Steps the game's time until done, for at most the seconds given; whether it got done.
    static bool Play(double seconds, Func<bool> done)
    {
        // done is checked before each step, so a condition already met costs no time.
        for (TimeSpan t = TimeSpan.Zero; t < TimeSpan.FromSeconds(seconds) && !done(); t += Tick)
        {
            Step(Tick);
        }
        // Checked once more, so the result reflects the last step even when time ran out.
        return done();
    }

    static void Play(double seconds)
    {
        Play(seconds, () => false);
    }

    // Space, the left stick click: the next wave.
    static void Send()
    {
        // Space held for one frame and released on the next, so it registers as a single press.
        Step(Tick, Keys.Space);
        Step(Tick);
    }

    // A tower put on the tile as InGameScreen.InputBuildTower does.
    static Tower Build(InGameScreen game, TowerType type, int row, int column)
    {
        GridTile tile = (GridTile)game.Grid[row, column];
        TimeSpan buildTimeReduction = TimeSpan.Zero;
        tile.Tower = Tower.Create(type, game.CreepSpawn, tile, game.Grid, ref buildTimeReduction);
        // Added to the level's collection so it is updated and its build runs.
        game.Level.TowerCollection.Add(tile.Tower);
        return tile.Tower;
    }

    // Walls down column 5 but on the last row: the only way from the spawns to the exits is through [7,5].
    static List<Tower> BuildWalls(InGameScreen game)
    {
        List<Tower> walls = Enumerable.Range(0, 7).Select(row => Build(game, TowerType.Wall, row, 5)).ToList();
        // One second builds every wall out.
        Play(1);
        Assert.All(walls, wall => Assert.Equal(TowerState.Active, wall.State));
        return walls;
    }

    static GridTile TileOf(InGameScreen game, Creep creep)
    {
        // WorldToGrid maps the creep's world position to the tile beneath it.
        return (GridTile)game.Grid.WorldToGrid(ref creep.Position);
    }

    [Fact]
    public void CreepsWalkAroundTheTowersToAnExitAndEachThatGetsThereCostsALife()
    {
        InGameScreen game = LoadLevel(GameType.Trial, 0);
        List<Tower> walls = BuildWalls(game);
        HashSet<GridTile> visited = new HashSet<GridTile>();

        Send();
        Assert.True(Play(30, () =>
        {
            // Only living creeps' tiles are recorded, so exploding or teleporting positions add
            // none.
            visited.UnionWith(game.CreepSpawn.SpawnedCreeps.Where(c => c.State == CreepState.Alive).Select(c => TileOf(game, c)));
            // Health starts at 10; the first creep through an exit ends the loop.
            return game.Player.Health < 10;
        }));

        // Exactly one life lost, because the loop stopped at the first.
        Assert.Equal(9, game.Player.Health);
        Assert.Contains(game.Grid[7, 5], visited);
        // No creep ever stood on a wall's tile.
        Assert.DoesNotContain(visited, tile => walls.Contains(tile.Tower));
        Assert.Contains(visited, tile => tile is SpawnTile);
        Assert.Contains(visited, tile => tile is ExitTile);
    }

    // Speedy 1.75, tough 0.75 and quantum 1.2 times a normal creep's 5 units a second; a phantom flies over the walls;
    // a teleport entrance sends a creep that reaches it to its exit; the teleport tower splits a creep into one of its kind.
    [Fact]
    public void EachKindOfCreepMovesByTheRuleOfItsClass()
    {
        InGameScreen game = LoadLevel(GameType.Trial, 0);
        BuildWalls(game);
        TeleportEntranceTile entrance = new TeleportEntranceTile(2, 8);
        TeleportExitTile teleportExit = new TeleportExitTile(2, 10);
        foreach (GridTile tile in new GridTile[] { entrance, teleportExit })
        {
            // Each new tile takes the world position of the tile it replaces before going into the
            // grid.
            tile.SetWorldPosition(ref game.Grid[tile.Row, tile.Column]._worldPosition);
            game.Grid[tile.Row, tile.Column] = tile;
        }
        entrance.ValidTeleportExits.Add(teleportExit);

        Creep Add(CreepType type, GridTile tile)
        {
            // Created directly, not through a wave, so each kind walks from the same tile at once.
            Creep creep = Creep.Create(game.CreepSpawn, type, game.Grid, 10, 1, 1);
            creep.SetPosition(ref tile._worldPosition);
            game.CreepSpawn.SpawnedCreeps.Add(creep);
            return creep;
        }
        CreepType[] types = { CreepType.Normal, CreepType.Speedy, CreepType.Tough, CreepType.Quantum };
        Creep[] walkers = types.Select(type => Add(type, (GridTile)game.Grid[5, 0])).ToArray();
        Creep phantom = Add(CreepType.Phantom, (GridTile)game.Grid[5, 0]);
        Creep teleported = Add(CreepType.Normal, entrance);
        // Its target is the entrance itself, so the teleport starts on the first frames.
        teleported.Target = entrance._worldPosition;

        float[] walked = new float[walkers.Length];
        // 90 frames of a sixtieth of a second each: 1.5 s of game time.
        for (int frame = 0; frame < 90; frame++)
        {
            Vector3[] before = walkers.Select(c => c.Position).ToArray();
            Step();
            for (int i = 0; i < walkers.Length; i++)
            {
                walked[i] += Vector3.Distance(before[i], walkers[i].Position);
            }
        }
        // 1.5 s less the 0.1 s of spawning, less a little at each tile the path turns on
        Assert.InRange(walked[0], 6.5f, 7f);
        Assert.InRange(walked[1] / walked[0], 1.65f, 1.85f);
        Assert.InRange(walked[2] / walked[0], 0.7f, 0.8f);
        Assert.InRange(walked[3] / walked[0], 1.15f, 1.25f);

        // The teleport (0.1 s spawning, 1.25 s out, hold and in) set it down at the exit, whence it walks on.
        Assert.InRange(Vector3.Distance(teleportExit._worldPosition, teleported.Position), 0, 1);
        // Still alive after the teleport, set down at the exit.
        Assert.Equal(CreepState.Alive, teleported.State);
        // Only a flier can reach a tile with a wall on it.
        Assert.True(Play(10, () => TileOf(game, phantom).Tower is TowerBase));
        // Replicate yields a creep of the same class.
        Assert.IsType<PhantomCreep>(Creep.Replicate(phantom, game.CreepSpawn, game.Grid));
    }

    // Each tower beside the creeps' way (rows 4-6) acts on the creeps in its range; a boost tower on the gun beside it.
    // The teleport tower sends a creep out, or by chance misfires on it (drained, then exploded).
    [Theory]
    [InlineData(TowerType.Gun)]
    [InlineData(TowerType.Laser)]
    [InlineData(TowerType.Freeze)]
    [InlineData(TowerType.Burn)]
    [InlineData(TowerType.Teleport)]
    [InlineData(TowerType.Boost)]
    public void TowerActsOnTheCreepsInItsRange(TowerType type)
    {
        InGameScreen game = LoadLevel(GameType.Trial, 0);
        Tower tower = Build(game, type, 5, 3);
        // A boost tower acts only through a tower beside it, so a gun goes on the next tile.
        Tower gun = type == TowerType.Boost ? Build(game, TowerType.Gun, 5, 4) : null;
        // What counts as acted on differs by tower: frozen with time left, burning and hurt, sent
        // out or hurt by a misfire; the rest simply hurt.
        Func<Creep, bool> hit = type switch
        {
            TowerType.Freeze => creep => creep.IsFrozen && creep.FrozenTime > TimeSpan.Zero,
            TowerType.Burn => creep => creep.IsBurning && creep.Health < creep.InitialHealth,
            TowerType.Teleport => creep => creep.State == CreepState.TeleportingOut || creep.Health < creep.InitialHealth,
            _ => creep => creep.Health < creep.InitialHealth,
        };

        Send();
        // Twenty seconds of the first wave passing beside the tower.
        Assert.True(Play(20, () => game.CreepSpawn.SpawnedCreeps.Any(hit)));
        Assert.Equal(TowerState.Active, tower.State);
        if (gun != null)
        {
            // The gun beside the active boost tower is boosted by one.
            Assert.Equal(1, gun.Boost);
        }
    }

    [Fact]
    public void KilledCreepExplodesAndPaysItsPayoutIntoTheCash()
    {
        InGameScreen game = LoadLevel(GameType.Trial, 0);
        Build(game, TowerType.Laser, 5, 3);
        Send();
        Creep killed = null;
        // Destroying is the exploding state, before the creep is removed.
        Assert.True(Play(20, () => (killed = game.CreepSpawn.SpawnedCreeps.FirstOrDefault(c => c.State == CreepState.Destroying)) != null));
        int cash = game.Player.Cash;
        // The death explosion is fired as projectiles trailing the death particles; at least 11 of
        // them show it happened.
        Assert.True(Game.ProjectileComponent.Projectiles.Count(p => p.Active && p.ProjectileTrailParticles == NormalCreep.DeathParticleSystem) >= 11);

        // The payout lands once the creep leaves the spawned list, within a second.
        Assert.True(Play(1, () => !game.CreepSpawn.SpawnedCreeps.Contains(killed)));
        Assert.Equal(cash + killed.Payout, game.Player.Cash);
        Assert.True(killed.Payout > 0);
        // No life was lost: the creep was killed before any exit.
        Assert.Equal(10, game.Player.Health);
    }

    // The first wave waits for Space; Space sends the next one early, and the early seconds count for the bonus; a wave
    // with a delay follows by itself.
    [Fact]
    public void SpaceSendsTheNextWaveEarlyAndLaterWavesFollowByThemselves()
    {
        InGameScreen game = LoadLevel(GameType.Trial, 0);
        CreepSpawn spawn = game.CreepSpawn;
        game.Player.Health = 100; // lives enough for all the unopposed creeps
        Play(5);
        // Five seconds without Space: the first wave is still waiting.
        Assert.Equal(0, spawn.CurrentWave);
        Assert.Empty(spawn.SpawnedCreeps);

        Send();
        Assert.Equal(1, spawn.CurrentWave);
        // The first wave, sent by Space with no delay running, earns no early seconds.
        Assert.Equal(TimeSpan.Zero, spawn.TotalEarlyStart);
        Play(10);
        Send();
        Assert.Equal(2, spawn.CurrentWave);
        // Sent 10 s into the 40 s delay: about 30 s early, with 29 allowing for the frames Send
        // takes.
        Assert.InRange(spawn.TotalEarlyStart.TotalSeconds, 29, 30);

        // Wave 3 comes 40 s after wave 2: not within 39 s, but within the next 1.5 s.
        Assert.False(Play(39, () => spawn.CurrentWave == 3));
        Assert.True(Play(1.5, () => spawn.CurrentWave == 3));
        // The last wave's 9 bosses all spawn within 20 s.
        Assert.True(Play(20, () => spawn.FinishedSpawning));
    }

    [Fact]
    public void CoinAppearsOnAFreeTileAndEnterOnItCollectsIt()
    {
        InGameScreen game = LoadLevel(GameType.Trial, 0);
        // No coin before the first wave, even after 31 s.
        Assert.False(Play(31, () => game.CoinSpawn.Coins.Count > 0));

        Send();
        // A coin appears within 31 s of the first wave.
        Assert.True(Play(31, () => game.CoinSpawn.Coins.Count > 0));
        Coin coin = game.CoinSpawn.Coins[0];
        Assert.Contains(coin.GridTile, game.Grid.ValidCoinSpawnTiles);
        Assert.Null(coin.GridTile.Tower);
        int cash = game.Player.Cash;

        // The cursor is set on the coin's tile directly instead of being moved there.
        game.Cursor.GridPosition = coin.GridTile;
        Press(Game.Settings.Player1A);
        Assert.True(coin.Collected);
        Assert.Equal(cash + coin.Value, game.Player.Cash);
    }

    // Every tile a coin may take has a tower on it: no coin, and the spawn goes on.
    [Fact]
    public void NoCoinAppearsWhileTowersStandOnEveryCoinTile()
    {
        InGameScreen game = LoadLevel(GameType.Trial, 0);
        Tower wall = Build(game, TowerType.Wall, 0, 5);
        foreach (GridTile tile in game.Grid.ValidCoinSpawnTiles)
        {
            // The same wall is set as the tower of every coin tile.
            tile.Tower = wall;
        }

        // Spawn runs off the test thread with a timeout, so a search for a free tile that never
        // ends fails the test instead of hanging it.
        Assert.True(System.Threading.Tasks.Task.Run(() => game.CoinSpawn.Spawn()).Wait(TimeSpan.FromSeconds(5)));
        Assert.Empty(game.CoinSpawn.Coins);
    }

    // More build time taken off than a tower takes: it still builds out (the boost tower boosts the gun beside it).
    [Fact]
    public void TowerWithAllItsBuildTimeTakenOffStillBuildsOut()
    {
        InGameScreen game = LoadLevel(GameType.Trial, 0);
        Tower gun = Build(game, TowerType.Gun, 5, 4);
        Send();
        GridTile tile = (GridTile)game.Grid[5, 3];
        TimeSpan buildTimeReduction = TimeSpan.FromSeconds(5);
        tile.Tower = Tower.Create(TowerType.Boost, game.CreepSpawn, tile, game.Grid, ref buildTimeReduction);
        game.Level.TowerCollection.Add(tile.Tower);

        // Within a second the boost tower is active and boosting.
        Play(1);
        Assert.Equal(TowerState.Active, tile.Tower.State);
        Assert.Equal(1, gun.Boost);
    }

    // The HUD clock's fader starts on and stays on for its on time (3 s) before it fades out in 300 ms.
    [Fact]
    public void FaderStartedOnStaysOnForItsOnTime()
    {
        Fader fader = new Fader(TimeSpan.FromSeconds(3), TimeSpan.Zero, TimeSpan.FromMilliseconds(300), Microsoft.Xna.Framework.Color.White, true, true);
        TimeSpan second = TimeSpan.FromSeconds(1);
        fader.Update(ref second);
        fader.Update(ref second);
        // Two seconds in: still within the 3 s on time.
        Assert.Equal(FadeState.On, fader.FadeState);

        fader.Update(ref second);
        fader.Update(ref second);
        // Four seconds in, past the on time: fading out.
        Assert.Equal(FadeState.FadingOut, fader.FadeState);
    }

    // The wave count, the clock (Waiting, then the seconds to the next wave) and the Current Wave / Next Wave panels,
    // which Back hides and shows again.
    [Fact]
    public void HudFollowsTheWavesAndBackTogglesTheWavePanels()
    {
        InGameScreen game = LoadLevel(GameType.Trial, 0);
        HUDScreen hud = game.HUD;
        // The panels are private fields, read by name through Field.
        HUDPopup[] panels = { Field<HUDCreepPopup>(hud, "_currentCreepPopup"), Field<HUDCreepPopup>(hud, "_nextCreepPopup") };
        string Type(HUDPopup panel) => Field<HUDLabelLabel>(panel, "_typeLabel").Value.Value;
        Play(1);
        // Before the first wave the clock shows either the waiting label or its icon.
        Assert.Contains(Field<IHUDComponent>(hud, "_clock"), new[] { Field<IHUDComponent>(hud, "_clockLabelWaiting"), Field<IHUDComponent>(hud, "_clockIcon") });
        // No current wave yet; the next is normal creeps.
        Assert.Equal(new[] { "None", "Normal" }, panels.Select(Type));

        Send();
        Play(20);
        Send();
        Play(5);
        HUDFraction waves = Field<HUDFraction>(hud, "_waveLabel");
        // Wave 2 of 3 after the second Send.
        Assert.Equal((2, 3), (waves.Numerator, waves.Denominator));
        HUDClock clock = Field<HUDClock>(hud, "_clockLabel");
        Assert.Same(clock, Field<IHUDComponent>(hud, "_clock"));
        // The third wave is 40 s after the second; 5 s later (and the 0.2 s Send takes) about 35 s
        // remain, within half a second either way.
        Assert.InRange(clock.Value, 34.5f, 35.5f);
        // Current wave normal creeps, next the bosses.
        Assert.Equal(new[] { "Normal", "Normal Boss" }, panels.Select(Type));

        Assert.All(panels, panel => Assert.True(panel.IsOnScreen));
        Press(Game.Settings.Player1Back);
        // One second for the panels to slide off.
        Play(1);
        Assert.All(panels, panel => Assert.False(panel.IsOnScreen));
        Press(Game.Settings.Player1Back);
        Play(1);
        // Back in their on-screen position after sliding back.
        Assert.All(panels, panel => Assert.True(panel.IsInOnScreenPosition));
    }

    // The trial level's two tips: Enter dismisses the first; U on the second asks, and Enter there hides every tip,
    // saved in the player's profile. While a tip shows, the game takes no other input.
    [Fact]
    public void LevelTipIsDismissedWithEnterAndUHidesAllTipsForGood()
    {
        // Tips are on for this test, whatever the profile held.
        Game.Player.ShowTips = true;
        InGameScreen game = LoadLevel(GameType.Trial, 0);
        Play(2);
        HUDPopup first = game.HUD.CurrentPopup;
        Assert.True(game.HUD.TipIsShowing && first.IsOnScreen);
        // Space while a tip shows sends no wave.
        Send();
        Assert.Equal(0, game.CreepSpawn.CurrentWave);

        Press(Game.Settings.Player1A);
        Play(2);
        Assert.NotSame(first, game.HUD.CurrentPopup);
        Assert.True(game.HUD.TipIsShowing);

        // X is the key that asks to hide every tip, in a message box.
        Press(Game.Settings.Player1X);
        Play(1);
        Assert.IsType<MessageBoxScreen>(Manager.Screens.Last());
        Press(Game.Settings.Player1A);
        Play(1);
        Assert.False(game.HUD.TipIsShowing);
        Assert.False(Game.Player.ShowTips);
        Send();
        Assert.Equal(1, game.CreepSpawn.CurrentWave);

        // The profile save must finish before it is read back.
        RunUntil(() => !Game.PlayerWrapper.IsSaving);
        // Ending the selector at once gets the storage device synchronously.
        StorageDevice device = Guide.EndShowStorageDeviceSelector(Guide.BeginShowStorageDeviceSelector(null, null));
        using (StorageContainer container = device.OpenContainer(Game.Settings.WindowTitle))
        {
            // The profile is read back through the game's own SaveLoad.
            SaveLoad<Player> saved = new SaveLoad<Player>("Player.dat");
            saved.Load(container);
            Assert.False(saved.Data.ShowTips);
        }
    }

    // A popup whose info names no background gets the tip's; text set anew is laid out again in its lines.
    [Fact]
    public void PopupLaysOutNewTextAndHasABackgroundWhereNoneIsNamed()
    {
        HUDPopup popup = new HUDPopup(new HUDPopupInfo { Text = "old", Background = "" }, Microsoft.Xna.Framework.Vector2.Zero, PopupDirection.None);
        Assert.NotNull(Field<Microsoft.Xna.Framework.Graphics.Texture2D>(popup, "_background"));

        popup.SetText("Title", "new|lines");
        Assert.Equal(new[] { "new", "lines" }, Field<List<string>>(popup, "_wrappedText"));
    }

    // All waves cleared with no creep left: the summary; Enter shows all its lines, Enter again saves and goes on, past
    // the trial's only level to the title.
    [Fact]
    public void ClearingEveryWaveShowsTheSummaryWhichSavesAndLeadsOnToTheTitle()
    {
        InGameScreen game = LoadLevel(GameType.Trial, 0);
        // A save with nothing new to write (the second) ends too, as the level boot's does for a returning player.
        RunUntil(() => !Game.PlayerWrapper.IsSaving);
        for (int save = 0; save < 2; save++)
        {
            Game.PlayerWrapper.Save();
            RunUntil(() => !Game.PlayerWrapper.IsSaving);
        }

        // Lasers on the outer rows of the creeps' way (4 and 6), so that every creep walks between them: on rows 3 and 7
        // a boss on the far row was in range of one side only and got to column 8, three tiles from the exits.
        foreach ((int row, int column) in new[] { (4, 2), (6, 2), (4, 4), (6, 4), (4, 6), (6, 6), (4, 8) })
        {
            Build(game, TowerType.Laser, row, column);
        }
        // One second builds the lasers out.
        Play(1);
        for (int wave = 0; wave < 3; wave++)
        {
            Send();
            // 15 s per wave, sending each next wave early.
            Play(15);
        }
        // Up to 60 s more for the last creeps to die.
        Assert.True(Play(60, () => game.Level.State == LevelState.Complete));
        // No creep got through.
        Assert.Equal(10, game.Player.Health);
        // One more step brings up the summary screen.
        Step(Tick);
        LevelSummaryScreen summary = Manager.Screens.OfType<LevelSummaryScreen>().Single();
        Play(1);

        Press(Game.Settings.Player1A);
        Assert.True(Field<bool>(summary, "_showAll"));
        // The first Enter only shows every line; nothing is saved yet.
        Assert.False(Game.PlayerWrapper.IsSaving);
        Press(Game.Settings.Player1A);
        Assert.True(Game.PlayerWrapper.IsSaving);
        // The trial has only one level, so the title comes next.
        Assert.IsType<TitleScreen>(Next(game));
    }

    // Lives at 0: the game over screen; Retry Level loads the level again, Main Menu goes to the title.
    [Theory]
    [InlineData(false, typeof(LevelLoadScreen))]
    [InlineData(true, typeof(TitleScreen))]
    public void LosingEveryLifeShowsGameOverWhoseChoiceLeadsOn(bool mainMenu, Type expected)
    {
        InGameScreen game = LoadLevel(GameType.Trial, 0);
        // Three waves sent 2 s apart with no towers: 5 + 7 + 9 = 21 creeps against 10 lives.
        for (int wave = 0; wave < 3; wave++)
        {
            Send();
            Play(2);
        }
        Assert.True(Play(60, () => game.Level.State == LevelState.Failed));
        Assert.Equal(0, game.Player.Health);
        // One step brings up the game over screen.
        Step(Tick);
        Assert.Single(Manager.Screens.OfType<GameOverScreen>());
        Play(1.5);

        if (mainMenu)
        {
            // S moves the choice from Retry Level down to Main Menu.
            Press(Keys.S);
        }
        Press(Game.Settings.Player1A);
        Assert.IsType(expected, Next(game));
        // Either way the game level is back at 0.
        Assert.Equal(0, Game.GameLevel);
    }
}
