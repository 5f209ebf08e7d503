using System;
using System.IO;
using System.Reflection;
using System.Runtime.CompilerServices;
using TD;

namespace TD.Content
{
    /// <summary>
    /// Writes the placeholder level files (Content/LevelData/{Tutorial,Trial,Campaign}/*.xnb) with the game's own
    /// LevelProperties.Serialize, in the XNB container that LevelPropertiesReader reads. Every level is the same
    /// plain board: spawn tiles on the left edge, exit tiles on the right edge, three waves (the tutorial a row less
    /// and four waves, the trial level two tips); the game fills in cash, health, payouts and backdrop from its own
    /// formulas. Tiles and grid are made without running the game (their constructors reach for TDGame.Instance), so
    /// only the fields that Serialize reads are set.
    /// Usage: LevelWriter &lt;OutDir&gt;/Content
    /// </summary>
    static class LevelWriter
    {
        const int Width = 12;
        const int Height = 8;

        static void Main(string[] args)
        {
            string root = Path.Combine(args[0], "LevelData");
            Write(Path.Combine(root, "Tutorial", "01.xnb"), GameType.Tutorial, new[] { TowerType.Wall, TowerType.Gun });
            Write(Path.Combine(root, "Trial", "01.xnb"), GameType.Trial, new[] { TowerType.Wall, TowerType.Gun, TowerType.Freeze, TowerType.Laser });
            for (int level = 1; level <= 3; ++level)
            {
                Write(Path.Combine(root, "Campaign", level.ToString("00") + ".xnb"), GameType.CampaignNormal, new TowerType[0]);
            }
        }

        static void Write(string fileName, GameType gameType, TowerType[] towers)
        {
            // The tutorial's board has a row less, so that its tower bases (rows 0-4 of column 1, rows 2-6 of column 3)
            // close the bottom and then the top and the creeps snake through them; its fourth wave is never sent (no
            // step sends it), so the level is not over before the tutorial's last tip.
            LevelProperties properties = new LevelProperties(CreateGrid(gameType == GameType.Tutorial ? Height - 1 : Height));
            properties.GameType = gameType;
            properties.CreepMultiplier = 1;
            properties.AvailableTowerNames.AddRange(towers);
            int waves = gameType == GameType.Tutorial ? 4 : 3;
            for (int i = 0; i < waves; ++i)
            {
                CreepWave wave = new CreepWave();
                wave.WaveNumber = i + 1;
                wave.SpawnCount = 5 + 2 * i;
                wave.CreepType = i == waves - 1 && gameType != GameType.CampaignNormal ? CreepType.BossNormal : CreepType.Normal;
                wave.TimeBetweenSpawns = TimeSpan.FromSeconds(1.5);
                if (gameType == GameType.Tutorial)
                    wave.TimeBeforeStart = TimeSpan.FromSeconds(-1); // no countdown: the tutorial's steps send each wave
                properties.CreepWaves.Add(wave);
            }
            if (gameType == GameType.Trial)
            {
                // Level tips: centred (negative speed), shown until Enter dismisses them
                properties.Popups.Add(new HUDPopupInfo { Speed = -1, Title = "Trial Level", Text = "Build towers where the electrons pass.|Space sends the next wave." });
                properties.Popups.Add(new HUDPopupInfo { Speed = -1, Title = "Coins", Text = "Coins appear on free tiles.|Enter on a coin collects it." });
            }

            MemoryStream payload = new MemoryStream();
            BinaryWriter payloadWriter = new BinaryWriter(payload);
            payloadWriter.Write(0); // LevelPropertiesReader's format version
            LevelProperties.Serialize(properties, payloadWriter);

            Directory.CreateDirectory(Path.GetDirectoryName(fileName));
            using (BinaryWriter writer = new BinaryWriter(File.Create(fileName)))
            {
                string reader = typeof(LevelProperties).Namespace + ".LevelPropertiesReader, " + typeof(LevelProperties).Assembly.GetName().Name;
                writer.Write(new[] { (byte)'X', (byte)'N', (byte)'B', (byte)'d', (byte)5, (byte)0 });
                writer.Write(0); // file size, patched below
                writer.Write7BitEncodedInt(1);
                writer.Write(reader);
                writer.Write(0);
                writer.Write7BitEncodedInt(0); // shared resources
                writer.Write7BitEncodedInt(1); // type reader index + 1
                writer.Write(payload.ToArray());
                writer.Seek(6, SeekOrigin.Begin);
                writer.Write((int)writer.BaseStream.Length);
            }
        }

        static Grid CreateGrid(int rows)
        {
            Grid grid = (Grid)RuntimeHelpers.GetUninitializedObject(typeof(Grid));
            FieldInfo width = typeof(NortaZo.HexGrid.Grid).GetField("_width", BindingFlags.Instance | BindingFlags.NonPublic);
            FieldInfo height = typeof(NortaZo.HexGrid.Grid).GetField("_height", BindingFlags.Instance | BindingFlags.NonPublic);
            width.SetValue(grid, Width);
            height.SetValue(grid, rows);
            grid._layout = new NortaZo.HexGrid.GridTile[rows, Width];
            for (int row = 0; row < rows; ++row)
            {
                for (int col = 0; col < Width; ++col)
                {
                    Type type = typeof(GridTile);
                    if (col == 0 && row >= 4 && row <= 6)
                        type = typeof(SpawnTile);
                    else if (col == Width - 1 && row >= 4 && row <= 6)
                        type = typeof(ExitTile);

                    GridTile tile = (GridTile)RuntimeHelpers.GetUninitializedObject(type);
                    tile.Row = row;
                    tile.Column = col;
                    tile.IsClear = true;
                    grid._layout[row, col] = tile;
                }
            }
            return grid;
        }
    }
}
