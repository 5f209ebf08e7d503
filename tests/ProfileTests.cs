/*
 * Checks that SaveLoad of Player writes and reads a profile through XNA storage, including falling
 * back to a backup copy. Each test opens a fresh container, so it never reads files an earlier
 * test left.
 */
using System;
using System.IO;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Storage;
using TD;
using Xunit;

[Collection("Game")]
public class ProfileTests
{
    // The profile's storage container, in a folder of its own.
    static StorageContainer NewContainer()
    {
        // The data-home variable is set to a new temporary folder before the device is picked, so
        // the container opens empty.
        Environment.SetEnvironmentVariable("XDG_DATA_HOME", Path.Combine(Path.GetTempPath(), "ed-tests-" + Guid.NewGuid()));
        // The storage selector's Begin and End are called back to back with no callback, which
        // gets a device synchronously.
        StorageDevice device = Guide.EndShowStorageDeviceSelector(Guide.BeginShowStorageDeviceSelector(null, null));
        return device.OpenContainer("Electron Defense");
    }

    [Fact]
    public void PlayerStatsAreSavedAndLoadedThroughStorage()
    {
        using (StorageContainer container = NewContainer())
        {
            SaveLoad<Player> saved = new SaveLoad<Player>("Player.dat");
            // Loading from the empty container still leaves Data usable, and the lines after rely
            // on that.
            saved.Load(container);
            saved.Data.SetCurrentStats(GameType.CampaignNormal, 0);
            saved.Data.Cash = 321;
            saved.Data.Score = 40;
            saved.Data.Medal = true;
            // UpdateLevelStats copies the current cash, score and medal into the stats of the
            // level chosen by SetCurrentStats. Those stats are the ones read back at the end.
            saved.Data.UpdateLevelStats(GameType.CampaignNormal, 0);
            saved.Save(container);

            SaveLoad<Player> loaded = new SaveLoad<Player>("Player.dat");
            loaded.Load(container);
            PlayerStat stat = loaded.Data[GameType.CampaignNormal][0];

            Assert.Equal(321, stat.Cash);
            Assert.Equal(40, stat.Score);
            Assert.True(stat.Medal);
        }
    }

    // A main file that does not load gives way to the backup and is closed again; a backup that loads is kept though the
    // main file cannot be written again.
    [Fact]
    public void BackupStandsInForAMainFileThatCannotBeReadOrWritten()
    {
        using (StorageContainer container = NewContainer())
        {
            SaveLoad<Player> saved = new SaveLoad<Player>("Player.dat");
            saved.Load(container);
            saved.Data.SetCurrentStats(GameType.CampaignNormal, 0);
            saved.Data.Cash = 321;
            saved.Data.UpdateLevelStats(GameType.CampaignNormal, 0);
            saved.Save(container);
            string main = Path.Combine(container.Path, "Player.dat");

            // Three stray bytes make the main file unreadable as a Player, so the 321 read after
            // it can only come from the backup.
            File.WriteAllBytes(main, new byte[] { 1, 2, 3 });
            SaveLoad<Player> fromBackup = new SaveLoad<Player>("Player.dat");
            fromBackup.Load(container);
            Assert.Equal(321, fromBackup.Data[GameType.CampaignNormal][0].Cash);
            // An exclusive open succeeds only if Load left no handle on the main file.
            using (new FileStream(main, FileMode.Open, FileAccess.ReadWrite, FileShare.None))
            {
            }

            File.Delete(main);
            // A directory under the file's name can't be read or written as the main file, yet
            // Load still yields the backup's cash.
            Directory.CreateDirectory(main);
            SaveLoad<Player> kept = new SaveLoad<Player>("Player.dat");
            kept.Load(container);
            Assert.Equal(321, kept.Data[GameType.CampaignNormal][0].Cash);
        }
    }
}
