using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Storage;
using NortaZo.Graphics;
using TD;
using Xunit;
using static GameDriver;

// Campaign and Eternal, chosen at the title (TitleScreen's menus, keys through XInputHelper) and played through TDGame's
// routing. Both are locked while Guide.IsTrialMode answers unpaid, as the program always runs: each test that plays them
// sets the stand-in to purchased for itself, and Dispose sets it back.
[Collection("Game")]
public class CampaignTests : IDisposable
{
    /// <summary>
    /// 0.5 s out plus 0.5 s in is 1.0 s. The extra 0.1 s covers Wait stepping in whole 1/60 s
    /// frames.
    /// </summary>
    static readonly TimeSpan MenuFade = TimeSpan.FromSeconds(1.1); // a menu fades out, the next one in, half a second each

    public CampaignTests()
    {
        // GameDriver.Reset comes first: on first use it claims player one and waits for the
        // profile that Player.Reset and Calibrate then work on.
        GameDriver.Reset();
        Game.Player.Reset();
        Calibrate();
    }

    public void Dispose()
    {
        // Set back to trial for the next test, since the first test expects the program's unpaid
        // state.
        Guide.IsTrialMode = true;
        GameDriver.Close();
    }

    static TitleScreen.WindowType Window(TitleScreen title)
    {
        return Field<TitleScreen.WindowType>(title, "_currentWindow");
    }

    // The title with player one claimed opens on its main menu.
    static TitleScreen OpenTitle()
    {
        TitleScreen title = (TitleScreen)Open(new TitleScreen());
        Wait(MenuFade);
        return title;
    }

    // Each key pressed in turn, then the menu it leads to faded in.
    static void Choose(params Keys[] keys)
    {
        foreach (Keys key in keys)
        {
            Press(key);
        }
        Wait(MenuFade);
    }

    // The level the title's choice loads, once its game screen takes input.
    static InGameScreen Loaded(GameScreen previous)
    {
        // Next waits until the title has gone and the loader screen has taken its place.
        Assert.IsType<LevelLoadScreen>(Next(previous));
        return GameDriver.Loaded();
    }

    // Guns (tower 2) built through the game's own build input (the tower's key, the cursor steered to a tile, A) on the
    // outer rows of the creeps' way (4 and 6), so that every creep walks between them in range of both sides, before each
    // wave while the cash lasts; each wave sent early (the send-wave key) once the last has spawned all its creeps and
    // the board is clear (it can be clear between two spawns too), and the game's time stepped until the level is won.
    static void Win(InGameScreen game)
    {
        // Twenty tiles in all: columns 1 to 10, row 4 then row 6 in each column. Once they run
        // out, no more guns are built.
        var guns = Enumerable.Range(1, 10).SelectMany(column => new[] { (Row: 4, Column: column), (Row: 6, Column: column) }).GetEnumerator();
        List<CreepWave> spawning = Field<List<CreepWave>>(game.CreepSpawn, "_spawning");
        while (game.Level.State != LevelState.Complete)
        {
            // A lost level fails here. Otherwise the loop would never end.
            Assert.True(game.Level.State == LevelState.Active || game.Level.State == LevelState.Completing, game.Level.State.ToString());
            // Only with the board clear, no wave part-way through spawning, and waves still left
            // to send.
            if (game.CreepSpawn.SpawnedCreeps.Count == 0 && spawning.Count == 0 && !game.CreepSpawn.FinishedSpawning)
            {
                // Cash is checked before MoveNext, so a tile is not used up when a gun cannot be
                // paid for.
                while (game.Player.Cash >= (int)GunTower.TowerInfo.Cost && guns.MoveNext())
                {
                    Press(Keys.D2);
                    MoveTo(game, guns.Current.Row, guns.Current.Column);
                    Press(Keys.Enter);
                }
                Press(Keys.Space);
            }
            // 100 ms steps run the level six times faster than 60 frames a second.
            Step(TimeSpan.FromMilliseconds(100));
        }
    }

    // The values of the summary's lines with this text.
    static string[] SummaryLine(LevelSummaryScreen summary, string text)
    {
        // Reaches private fields by name, so they must match LevelSummaryScreen and its line
        // class.
        return Field<System.Collections.IList>(summary, "_summaryTexts").Cast<object>()
            .Where(line => Field<string>(line, "_text") == text).Select(line => Field<string>(line, "_value")).ToArray();
    }

    // The kinds of the grid's tiles row by row, missing ones left out (the level crops its grid to the tiles it has).
    static string[] Tiles(Grid grid)
    {
        // Dropping missing tiles lets a cropped grid compare equal to the generated one.
        return Enumerable.Range(0, grid.Height).SelectMany(row => Enumerable.Range(0, grid.Width).Select(col => grid[row, col]))
            .Where(tile => !tile.IsMissing).Select(tile => tile.GetType().Name).ToArray();
    }

    // As the program runs: Campaign and Eternal are shown locked beside the trial level, and Purchase Game buys nothing.
    [Fact]
    public void UnpaidTrialKeepsCampaignAndEternalLockedAndPurchaseCompletesNothing()
    {
        Assert.True(Guide.IsTrialMode);
        TitleScreen title = OpenTitle();
        StandardMenu main = Field<StandardMenu>(title, "_mainMenu");
        Assert.Equal(new[] { "Play", "Instructions", "Options", "Purchase Game", "Credits", "Quit Game" }, main.Items.Select(item => item.Name));
        // Three steps down move from Play, item 0, to Purchase Game, item 3.
        Press(Keys.S);
        Press(Keys.S);
        Press(Keys.S);
        Assert.Equal("Purchase Game", main.HighlightedItem.Name);
        Choose(Keys.Enter);
        // Choosing Purchase Game leaves the trial in place and the menu unchanged.
        Assert.True(Guide.IsTrialMode);
        Assert.Equal(TitleScreen.WindowType.Main, Window(title));
        Assert.Contains(main.Items, item => item.Name == "Purchase Game");

        // Three steps up lead back to Play.
        Press(Keys.W);
        Press(Keys.W);
        Press(Keys.W);
        Choose(Keys.Enter);
        Assert.Equal(TitleScreen.WindowType.GameTypes, Window(title));
        StandardMenu gameTypes = Field<StandardMenu>(title, "_gameTypesMenu");
        Assert.Equal(new[] { "Trial Level", "Campaign", "Eternal", "Tutorial" }, gameTypes.Items.Select(item => item.Name));
        Assert.Equal(new[] { false, true, true, false }, gameTypes.Items.Select(item => item.IsDisabled));
        // Each pass steps one item down, first to Campaign and then to Eternal. Enter on a locked
        // item leaves the window and GameState as they were.
        foreach (string locked in new[] { "Campaign", "Eternal" })
        {
            Press(Keys.S);
            Choose(Keys.Enter);
            Assert.Equal(locked, gameTypes.HighlightedItem.Name);
            Assert.Equal(TitleScreen.WindowType.GameTypes, Window(title));
            Assert.Equal(GameState.None, title.GameState);
        }
    }

    [Fact]
    public void CampaignPickShowsEachLevelsPopupLocksLevelsPastTheFirstUnfinishedAndLoadsThePickWithCarriedCash()
    {
        Guide.IsTrialMode = false;
        // Level 1 finished with a medal and 300 banked. This makes level 2 the first unfinished
        // level.
        Game.Player[GameType.CampaignNormal].Add(new PlayerStat { Cash = 300, Medal = true });
        Game.Player.LastPlayedCampaignLevel = 1;
        TitleScreen title = OpenTitle();
        Choose(Keys.Enter);
        Assert.Equal(TitleScreen.WindowType.GameTypes, Window(title));
        Choose(Keys.Enter);
        Assert.Equal(TitleScreen.WindowType.Campaign, Window(title));

        SpinboxMenu campaign = Field<SpinboxMenu>(title, "_campaignMenu");
        Assert.Equal(Enumerable.Range(1, 30).Select(n => n.ToString()), campaign.Items.Select(item => item.Name));
        Assert.Equal(1, campaign.ActiveIndex);
        Assert.True(campaign.Items[1].Popup.Visible);
        // Levels 1 and 2 are open; everything past level 2, the first unfinished level, is locked.
        Assert.Equal(new[] { false, false, true, true }, campaign.Items.Take(4).Select(item => item.IsDisabled));
        // Only a level won with a medal has a tag texture.
        Assert.NotNull(campaign.Items[0].TagTexture);
        Assert.Null(campaign.Items[1].TagTexture);

        // Level 1: its medal; level 2: lives 10 + 1 bonus (level 1's medal), cash 200 + 300 banked against a target of
        // level 1's target bank + 200; level 3: still shown, locked.
        string[] popup = { "_levelName", "_levelLives", "_lives", "_totalLives", "_levelCash", "_bankedCash", "_totalCash", "_targetCash" };
        Assert.NotNull(Field<object>(campaign.Items[0].Popup, "_medal"));
        Assert.Equal(new[] { "Narrow Escape", "10", "1", "11", "200", "300", "500", "200" }, popup.Select(name => Field<string>(campaign.Items[1].Popup, name)));
        Assert.Null(Field<object>(campaign.Items[1].Popup, "_medal"));
        Assert.Equal("Amaze Me", Field<string>(campaign.Items[2].Popup, "_levelName"));

        // Enter on level 3, which is locked, only shows its popup and stays on the pick.
        Press(Keys.D);
        Press(Keys.Enter);
        Wait(MenuFade);
        Assert.Equal(2, campaign.ActiveIndex);
        Assert.True(campaign.Items[2].Popup.Visible);
        Assert.Equal(TitleScreen.WindowType.Campaign, Window(title));
        // Back to level 2 before it is chosen.
        Press(Keys.A);
        Press(Keys.Enter);
        InGameScreen game = Loaded(title);
        Assert.Equal(GameType.CampaignNormal, Game.GameType);
        Assert.Equal(2, game.Level.LevelNumber);
        // 200 starting cash plus the 300 banked from level 1 gives 500.
        Assert.Equal(500, game.Player.Cash);
        Assert.Equal(11, game.Player.Health);
        Assert.Equal(1, Game.Player.LastPlayedCampaignLevel);
    }

    [Fact]
    public void WonCampaignLevelsSaveTheirSummaryAndLeadOnToTheVictoryCreditsThenThePickShowsMedalsAndUnlocks()
    {
        Guide.IsTrialMode = false;
        TitleScreen title = OpenTitle();
        Choose(Keys.Enter);
        Choose(Keys.Enter);
        SpinboxMenu campaign = Field<SpinboxMenu>(title, "_campaignMenu");
        // A new profile opens level 1 only.
        Assert.Equal(new[] { false, true }, campaign.Items.Take(2).Select(item => item.IsDisabled));
        Press(Keys.Enter);

        GameScreen previous = title;
        int banked = 0;
        for (int level = 1; level <= Levels.LevelCount(GameType.CampaignNormal); level++)
        {
            InGameScreen game = Loaded(previous);
            Assert.Equal(level, game.Level.LevelNumber);
            Assert.Equal(10 + level - 1, game.Player.Health); // a bonus life for each medal so far
            Levels.GetLevelInfo(GameType.CampaignNormal, level - 1, out LevelInfo info);
            // For example, with 300 banked from the previous level and a starting cash of 200, the
            // level opens with 500.
            Assert.Equal(banked + info.StartingCash, game.Player.Cash);
            Win(game);
            RunUntil(() => Manager.Screens.OfType<LevelSummaryScreen>().Any());
            LevelSummaryScreen summary = Manager.Screens.OfType<LevelSummaryScreen>().Single();
            // Read once the summary is up, so this is the level's end cash before the early wave
            // bonus.
            int cash = game.Player.Cash;
            int bonus = int.Parse(SummaryLine(summary, "Early Wave Bonus").Single());
            Assert.True(bonus > 0);
            Assert.Matches(@"^\d\d:\d\d$", SummaryLine(summary, "Total Time").Single());
            Assert.Equal("Yes (+1 life)", SummaryLine(summary, "Flawless Victory Medal").Single());
            // Every level here is won flawless, so the bonus lives so far equal the level number.
            Assert.Equal("+" + level, SummaryLine(summary, "Total Bonus Lives").Single());
            Assert.Equal((cash + bonus).ToString(), SummaryLine(summary, "Banked Cash").Single());
            Assert.Equal("Good", SummaryLine(summary, "").Single()); // the chance of success on the next mission: banked vs target

            Press(Keys.Enter);
            Press(Keys.Enter);
            previous = game;
            // The save runs on its own. The saved stat is read, and the next level loaded, only
            // once it has finished.
            RunUntil(() => !Game.PlayerWrapper.IsSaving);
            // Stats are zero-based, so level n is stored at index n - 1.
            PlayerStat saved = Game.Player[GameType.CampaignNormal][level - 1];
            Assert.Equal(cash + bonus, saved.Cash);
            Assert.True(saved.Medal);
            banked = saved.Cash;
        }
        // Reads the profile back from storage, so the test checks what was written and not only
        // what is held in memory.
        using (StorageContainer container = Guide.EndShowStorageDeviceSelector(Guide.BeginShowStorageDeviceSelector(null, null)).OpenContainer("Electron Defense"))
        {
            SaveLoad<Player> profile = new SaveLoad<Player>("Player.dat");
            profile.Load(container);
            Assert.Equal(Game.Player[GameType.CampaignNormal].Select(stat => (stat.Cash, stat.Medal)), profile.Data[GameType.CampaignNormal].Select(stat => (stat.Cash, stat.Medal)));
        }

        CreditsScreen credits = Assert.IsType<CreditsScreen>(Next(previous));
        Assert.True(Field<bool>(credits, "_showVictory"));
        // Credits run on game time until they exit by themselves.
        while (credits.GameState != GameState.Exiting)
        {
            Step(TimeSpan.FromMilliseconds(100));
        }
        title = Assert.IsType<TitleScreen>(Next(credits));
        Wait(MenuFade);
        Choose(Keys.Enter);
        Choose(Keys.Enter);
        campaign = Field<SpinboxMenu>(title, "_campaignMenu");
        Assert.Equal(2, campaign.ActiveIndex);
        Assert.Equal(new[] { false, false, false, true }, campaign.Items.Take(4).Select(item => item.IsDisabled));
        Assert.All(campaign.Items.Take(3), item => Assert.NotNull(item.TagTexture));
    }

    [Fact]
    public void EternalPickListsOnePastTheLastFinishedAndLoadsGridGeneratorsLevelForItsSeedWhoseSummaryLeadsToTheNext()
    {
        Guide.IsTrialMode = false;
        // Two finished eternal levels, so the pick lists three: one past the last finished.
        Game.Player[GameType.EternalNormal].Add(new PlayerStat());
        Game.Player[GameType.EternalNormal].Add(new PlayerStat());
        // Level 3 is generated from 2, one less than its number; the asserts below tie the loaded
        // level to this output.
        LevelProperties expected = Levels.GenerateLevel(2);
        TitleScreen title = OpenTitle();
        Choose(Keys.Enter);
        Choose(Keys.S, Keys.Enter);
        Assert.Equal(TitleScreen.WindowType.Eternal, Window(title));
        SpinboxMenu eternal = Field<SpinboxMenu>(title, "_eternalMenu");
        Assert.Equal(new[] { "Eternal 1", "Eternal 2", "Eternal 3" }, eternal.Items.Select(item => item.Name));

        // Two steps down to Eternal 3.
        Press(Keys.S);
        Press(Keys.S);
        Press(Keys.Enter);
        InGameScreen game = Loaded(title);
        Assert.Equal(GameType.EternalNormal, Game.GameType);
        Assert.Equal(3, game.Level.LevelNumber);
        Assert.Equal(Enum.GetValues<TowerType>(), game.Level.AvailableTowers.Select(tower => tower.TowerType).Order());
        // Starting cash times 2.25, truncated by the int cast.
        Assert.Equal((int)(Level.GetStartingCash(3, 0) * 2.25f), game.Player.Cash);
        Assert.Equal(expected.CreepWaves.Select(wave => wave.CreepType), game.Level.LevelProperties.CreepWaves.Select(wave => wave.CreepType));
        Assert.Equal(Tiles(expected.Grid), Tiles(game.Level.Grid));

        // Eternal levels run 50 waves and more, more creeps than a test's towers kill in time: each creep takes the
        // damage a weapon deals (TakeDamage) once it is out, every wave sent early, until the level is won.
        while (game.Level.State != LevelState.Complete)
        {
            Press(Keys.Space);
            // Only living creeps are hit, so a dying one is not damaged again.
            foreach (Creep creep in game.CreepSpawn.SpawnedCreeps.Where(creep => creep.State == CreepState.Alive))
            {
                // Damage equal to its health kills each creep outright.
                creep.TakeDamage(creep.Health);
            }
            Step(TimeSpan.FromMilliseconds(100));
        }
        RunUntil(() => Manager.Screens.OfType<LevelSummaryScreen>().Any());
        Assert.Equal("Eternal 3", Field<string>(Manager.Screens.OfType<LevelSummaryScreen>().Single(), "_level"));
        Press(Keys.Enter);
        Press(Keys.Enter);
        InGameScreen next = Loaded(game);
        Assert.Equal(GameType.EternalNormal, Game.GameType);
        Assert.Equal(4, next.Level.LevelNumber);
        // The won level added a third stat.
        Assert.Equal(3, Game.Player[GameType.EternalNormal].Count);
        Assert.Equal((int)(Level.GetStartingCash(4, 0) * 2.25f), next.Player.Cash); // the summary banks no eternal cash
    }

    // Options' Reset Player Data (main menu > Options, up to its last item, A, Yes) reloads the title's picks from the
    // emptied profile: no medal tags, levels past the first locked again, one eternal level.
    [Fact]
    public void ResetPlayerDataLeavesThePicksAsForANewPlayer()
    {
        // Data that the reset must clear.
        Game.Player[GameType.CampaignNormal].Add(new PlayerStat { Medal = true });
        Game.Player[GameType.EternalNormal].Add(new PlayerStat());
        TitleScreen title = OpenTitle();
        // Two steps down from Play to Options.
        Choose(Keys.S, Keys.S, Keys.Enter);
        Choose(Keys.W, Keys.Enter);
        Choose(Keys.Enter);

        SpinboxMenu campaign = Field<SpinboxMenu>(title, "_campaignMenu");
        Assert.All(campaign.Items, item => Assert.Null(item.TagTexture));
        Assert.True(campaign.Items[1].IsDisabled);
        Assert.Equal(new[] { "Eternal 1" }, Field<SpinboxMenu>(title, "_eternalMenu").Items.Select(item => item.Name));
    }
}
