/*
 * Resolves level content for each game mode and generates endless levels. Level asset IDs come
 * from scanning the compiled .xnb files under Content/LevelData for each mode, and they are cached
 * once in static lists. GetLevel uses those IDs to load LevelProperties through the shared content
 * manager, while LevelCount and GetLevelContentIDs read the same cache and trigger the scan on
 * first use. Campaign display data such as name and payout comes from a hard-coded table built on
 * first request. The endless mode builds its whole level, grid and creep waves, from
 * GridGenerator's shared random source.
 */
#region

using System;
using System.IO;

#endregion

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using NortaZo.Core;
using NortaZo.Graphics;
using System.Collections.Generic;

namespace TD
{
    public static class Levels
    {
        #region Fields

        // content list names
        private static List<string> _campaignNormalLevels;
        /// <summary>
        /// Cached asset IDs per mode, each sorted by file name; a null list means that folder has
        /// not been scanned yet, and campaign, tutorial and trial are the only modes with
        /// file-backed levels.
        /// </summary>
        private static List<string> _tutorialLevels;
        private static List<string> _trialLevels;

        /// <summary>
        /// Set once all three lists are filled, so later lookups skip the directory scans; the
        /// lists are never cleared, so files added after the first scan are not seen.
        /// </summary>
        private static bool _levelsInitialized = false;
        /// <summary>
        /// Campaign name and payout table, indexed by zero-based level index and built on the first
        /// campaign request to GetLevelInfo.
        /// </summary>
        private static LevelInfo[] _campaignLevelInfo;
        

        #endregion

        #region Level pre-cache

        /// <summary>
        /// Each list is scanned only while it is still null, so calling this again is cheap and
        /// keeps existing results.
        /// </summary>
        public static void InitializeLevels()
        {
            // loads in the entire list of level file names for each game type
            if (_campaignNormalLevels == null)
            {
                _campaignNormalLevels = FindLevelContentIDs(@"LevelData\Campaign");
            }

            if (_tutorialLevels == null)
            {
                _tutorialLevels = FindLevelContentIDs(@"LevelData\Tutorial");
            }

            if (_trialLevels == null)
            {
                _trialLevels = FindLevelContentIDs(@"LevelData\Trial");
            }

            _levelsInitialized = true;
        }

        private static List<string> FindLevelContentIDs(string contentPath)
        {
            var levelsBuffer = new List<string>();
            // Content IDs use backslashes but the disk path must use the platform separator, e.g.
            // LevelData\Campaign becomes Content/LevelData/Campaign where the separator is a
            // forward slash.
            var path = Path.Combine("Content", contentPath.Replace('\\', Path.DirectorySeparatorChar));
            var dir = new DirectoryInfo(path);
            // If the folder does not exist, GetFiles throws DirectoryNotFoundException.
            var fileInfos = dir.GetFiles("*.xnb");
            // Ordinal sorting fixes level order by raw file name, so Level10 sorts before Level2
            // unless names are zero-padded; this order defines each level's index.
            Array.Sort(fileInfos, (a, b) => string.CompareOrdinal(a.Name, b.Name));
            string name;
            foreach (var fileInfo in fileInfos)
            {
                name = Path.GetFileNameWithoutExtension(fileInfo.Name);
                // The ID keeps backslashes and drops the .xnb extension, giving the asset name
                // form that ContentManager.Load takes, e.g. LevelData\Campaign\Level01.
                levelsBuffer.Add(string.Format(@"{0}\{1}", contentPath, name));
            }
            return levelsBuffer;
        }

        /// <summary>
        /// Returns the cached list itself, not a copy, so a caller that changes it alters what
        /// later calls and GetLevel see; modes with no folder, such as the endless mode, get null.
        /// </summary>
        public static List<string> GetLevelContentIDs(GameType gameType)
        {
            if (!_levelsInitialized)
                InitializeLevels();
            List<string> levels = null;

            switch (gameType)
            {
                case GameType.CampaignNormal:
                    levels = _campaignNormalLevels;
                    break;
                case GameType.Tutorial:
                    levels = _tutorialLevels;
                    break;
                case GameType.Trial:
                    levels = _trialLevels;
                    break;
            }

            return levels;
        }

        #endregion

        #region Fetch Level

        public static LevelProperties GetLevel(GameType gameType, int levelIndex)
        {
            var list = GetLevelContentIDs(gameType);

            // levelIndex is zero-based, so with 12 files the valid values are 0 to 11.
            if (levelIndex < 0 || levelIndex >= list.Count)
            {
                throw new IndexOutOfRangeException(
                    string.Format(@"LevelIndex [{0}] is invalid for {1} levels.",
                    levelIndex, gameType.ToString()));
            }

            // ContentManager caches assets by name, so loading the same level again returns the
            // same instance until the manager is unloaded, including any changes made to it during
            // play.
            var props = GraphicsManager.Instance.Content.Load<LevelProperties>(list[levelIndex]);
            // Converts to the one-based number shown to players: index 0 becomes level 1.
            props.LevelNumber = levelIndex+1;

            return props;
        }

        #endregion

        #region Meta info fetching

        /// <summary>
        /// Fills levelInfo with display data only; it never reads level files, so the campaign
        /// table lines up with the files only by position.
        /// </summary>
        public static void GetLevelInfo(GameType gameType, int levelIndex, out LevelInfo levelInfo)
        {
            // The table is built only for campaign requests, and other modes never read it.
            if (gameType == GameType.CampaignNormal && _campaignLevelInfo == null)
            {
                _campaignLevelInfo = new[] { 
                    new LevelInfo("This One Should Be Easy", score:0, highScore:0, payout:130),
                    new LevelInfo("Narrow Escape", score:0, highScore:0, payout:200),
                    new LevelInfo("Amaze Me", score:0, highScore:0, payout:250),
                    new LevelInfo("It's Getting Cold In Here", score:0, highScore:0, payout:265),
                    new LevelInfo("Building Restrictions", score:0, highScore:0, payout:350),
                    new LevelInfo("They Can't Be Stopped!", score:0, highScore:0, payout:525),
                    new LevelInfo("The Swirl", score:0, highScore:0, payout:625),
                    new LevelInfo("A Sophisticated Heat Beam", score:0, highScore:0, payout:800),
                    new LevelInfo("Path To Enlaserment", score:0, highScore:0, payout:850),
                    new LevelInfo("Shields Up!", score:0, highScore:0, payout:900),
                    new LevelInfo("Spaces In Between", score:0, highScore:0, payout:950),
                    new LevelInfo("Booster's Millions", score:0, highScore:0, payout:1000),
                    new LevelInfo("The Pinch", score:0, highScore:0, payout:1125),
                    new LevelInfo("Stealth Fighter", score:0, highScore:0, payout:1250),
                    new LevelInfo("Beam Me Up", score:0, highScore:0, payout:1275),
                    new LevelInfo("Hand In The Fire", score:0, highScore:0, payout:1300),
                    new LevelInfo("Burnt Offering", score:0, highScore:0, payout:1500),
                    new LevelInfo("Regeneration Nation", score:0, highScore:0, payout:1700),
                    new LevelInfo("Island Hopping", score:0, highScore:0, payout:1500),
                    new LevelInfo("Teleportant Message", score:0, highScore:0, payout:1750),
                    new LevelInfo("Send Them Back!", score:0, highScore:0, payout:1850),
                    new LevelInfo("Burninating The Countryside", score:0, highScore:0, payout:1775),
                    new LevelInfo("Phantom Menace", score:2080, highScore:0, payout:2050),
                    new LevelInfo("Shoot 'Em Up", score:2140, highScore:0, payout:1850),
                    new LevelInfo("Board Games", score:2330, highScore:0, payout:2050),
                    new LevelInfo("The Great Divide", score:2460, highScore:0, payout:2025),
                    new LevelInfo("Space Robots From Space", score:2720, highScore:0, payout:2350),
                    new LevelInfo("Tiny Dancer", score:2890, highScore:0, payout:4750),
                    new LevelInfo("Chaos!", score:3010, highScore:0, payout:3050),
                    new LevelInfo("The End", 1)
                };
            }

            LevelInfo info;

            switch (gameType)
            {
                case GameType.CampaignNormal:
                    // Indices past the 30-entry table get a generic name instead of an exception,
                    // while a negative index still throws from the array access.
                    if (levelIndex >= _campaignLevelInfo.Length)
                    {
                        info = new LevelInfo();
                        info.LevelName = "Campaign Level";
                        levelInfo = info;
                        break;
                    }
                    levelInfo = _campaignLevelInfo[levelIndex];
                    break;
                case GameType.EternalNormal:
                    const string name = "Eternal";

                    levelInfo = new LevelInfo(name);
                    levelInfo.LevelName = "Electron Defense Forever";
                    // Uses the one-based level number, scales by 2.25 and truncates; if
                    // GetStartingCash returned 400, the player would start with 900.
                    levelInfo.StartingCash = (int)(Level.GetStartingCash(levelIndex + 1, 0) * 2.25f);
                    break;
                case GameType.Tutorial:
                    // Tutorial and trial info ignores levelIndex, so every level of those modes
                    // shares one name and payout.
                    levelInfo = new LevelInfo(payout: 90) { LevelName = "The basics of Defense " };
                    break;
                case GameType.Trial:
                    levelInfo = new LevelInfo(payout: 1000) { LevelName = "We show you our stuff" };
                    break;
                default:
                    levelInfo = new LevelInfo();
                    break;
            }
        }

        public static int LevelCount(GameType gameType)
        {
            if (!_levelsInitialized)
                InitializeLevels();
            List<string> levels = null;

            switch (gameType)
            {
                case GameType.CampaignNormal:
                    levels = _campaignNormalLevels;
                    break;
                case GameType.Tutorial:
                    levels = _tutorialLevels;
                    break;
                case GameType.Trial:
                    levels = _trialLevels;
                    break;
            }

            // Modes with no folder list, such as the endless mode, report 1 so callers always see
            // at least one level, though an empty folder still reports 0.
            return levels == null ? 1 : levels.Count;
        }

        #endregion

        #region Endless

        // wave - CreepType and freq
        private struct Wave
        {
            /// <summary>
            /// Type is the creep kind, and Percent scales the spawn count of a single-kind wave,
            /// e.g. Phantom at 0.38 turns 20 spawns into 7.
            /// </summary>
            public CreepType Type;
            public float Percent;
            public Wave(CreepType type, float percent)
            {
                Type = type;
                Percent = percent;
            }
        }

        /// <summary>
        /// Creates a grid, gets a starting path, picks a number of waves based on the level it is passed.
        /// Returns a levelproperties file for game.
        /// </summary>
        public static LevelProperties GenerateLevel(int gameLevel)
        {
            // Builds a 16 by 10 grid from the level number; GridRandom is then reused for the
            // waves, so wave choices continue its sequence after grid generation.
            var grid = GridGenerator.GenerateGrid(16, 10, gameLevel);
            var properties = new LevelProperties(grid);
            properties.CreepMultiplier = 1;
            properties.GameType = GameType.EternalNormal;
            properties.LevelName = "Eternal";
            properties.LevelNumber = gameLevel + 1;
            properties.AvailableTowerNames.Add(TowerType.Wall);
            properties.AvailableTowerNames.Add(TowerType.Gun);
            properties.AvailableTowerNames.Add(TowerType.Freeze);
            properties.AvailableTowerNames.Add(TowerType.Laser);
            properties.AvailableTowerNames.Add(TowerType.Boost);
            properties.AvailableTowerNames.Add(TowerType.Burn);
            properties.AvailableTowerNames.Add(TowerType.Teleport);

            // create the waves
            var numberOfWaves = 50 + (gameLevel+1)/3;
            // Wave count starts at 50 and grows by one every three levels up to a cap of 75:
            // gameLevel 8 gives 50 + 9/3 = 53, and from gameLevel 74 on the cap applies.
            if (numberOfWaves >= 75)
                numberOfWaves = 75;
            // Order matters because typeCount selects a prefix of this array, so creep kinds
            // unlock in this order as waves progress.
            var waves = new[]
                            {
                                new Wave(CreepType.Normal, 1f),
                                new Wave(CreepType.Tough, .7f),
                                new Wave(CreepType.Speedy, .85f),
                                new Wave(CreepType.Immune, .8f),
                                new Wave(CreepType.Shielded, .5f),
                                new Wave(CreepType.Regen, .75f),
                                new Wave(CreepType.Phantom, .38f),
                                new Wave(CreepType.Stealth, .2f)
                            };

            // Boss kinds use the same indices as the normal array, so the same typeCount limits
            // which bosses can appear.
            var bossWaves = new[]
                            {
                                new Wave(CreepType.BossNormal, 1f),
                                new Wave(CreepType.BossTough, .8f),
                                new Wave(CreepType.BossSpeedy, .85f),
                                new Wave(CreepType.BossImmune, .85f),
                                new Wave(CreepType.BossShielded, .5f),
                                new Wave(CreepType.BossRegen, .8f),
                                new Wave(CreepType.BossPhantom, .4f),
                                new Wave(CreepType.BossStealth, .2f)
                            };
            var rand = GridGenerator.GridRandom;
            for (var i = 0; i < numberOfWaves; i++)
            {
                // Mixed or boss waves cannot occur in the first ten waves (chance 0) and occur 40%
                // of the time afterwards.
                var percent = i < 10 ? 0 : .4f;
                
                var cw = new CreepWave();
                cw.WaveNumber = i + 1;
                // Unlocked kinds are wave index / 6, held between 3 and 8: indices 0 to 23 use 3
                // kinds, 24 to 29 add Immune, and from index 48 all eight are available.
                var typeCount = i/6;
                typeCount = Math.Max(typeCount, 3); // start waves off at 3
                typeCount = Math.Min(typeCount, waves.GetLength(0));
                var mixin = rand.Next(100) < percent*100;
                if (mixin)
                {
                    var multipleChance = .85f;
                    // 85% of mixed waves are a run of several normal kinds, and the rest are a
                    // single boss kind.
                    var multiple = rand.Next(100) < multipleChance*100;
                    if (multiple)
                    {
                        // first comes from 0..typeCount-1 and last from 0..typeCount-2, redrawn
                        // until last > first, so the run always has at least two consecutive kinds
                        // and never the highest unlocked one; with typeCount 3 the only outcome is
                        // Normal plus Tough.
                        var first = rand.Next(typeCount);
                        var last = rand.Next(typeCount - 1);
                        while (last <= first)
                        {
                            first = rand.Next(typeCount);
                            last = rand.Next(typeCount - 1);
                        }
                        for (var k = first; k <= last; k++)
                        {
                            cw.CreepTypes.Add(waves[k].Type);
                        }
                    }
                    else
                    {
                        var m = rand.Next(typeCount);
                        cw.CreepType = bossWaves[m].Type;
                    }
                    // Every wave's multiplier rises with the level, and the spawn counts of mixed
                    // and boss waves are not scaled by Percent.
                    cw.Multiplier = gameLevel + 1;
                }
                else
                {
                    var k = rand.Next(typeCount);
                    cw.Multiplier = gameLevel+1;
                    cw.CreepType = waves[k].Type;
                    // Scales the spawn count by the kind's Percent, truncating toward zero.
                    cw.SpawnCount = (int) (cw.SpawnCount*waves[k].Percent);
                }

                // Waves are appended in order, so CreepWaves index i holds wave number i+1; after
                // the loop the total payout is GetCreepPayout for the one-based level times 1.25,
                // truncated.
                properties.CreepWaves.Add(cw);
            }
            // end create waves

            properties.TotalCreepPayout = (int)(Level.GetCreepPayout(gameLevel+1, 0) * 1.25f);
            return properties;
        }

        #endregion
    }
}
