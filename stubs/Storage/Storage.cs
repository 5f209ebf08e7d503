// Stands in for Xbox storage (Microsoft.Xna.Framework.Storage): the device is this machine's disk and a
// container is a real folder, LocalApplicationData/<titleName> (on Linux $XDG_DATA_HOME or ~/.local/share).
using System;
using System.IO;

namespace Microsoft.Xna.Framework.Storage
{
    public sealed class StorageDevice
    {
        internal StorageDevice()
        {
        }

        /// <summary>The local disk cannot be unplugged.</summary>
        public bool IsConnected
        {
            get { return true; }
        }

        public StorageContainer OpenContainer(string titleName)
        {
            return new StorageContainer(titleName);
        }
    }

    public sealed class StorageContainer : IDisposable
    {
        internal StorageContainer(string titleName)
        {
            Path = System.IO.Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData, Environment.SpecialFolderOption.DoNotVerify), titleName);
            Directory.CreateDirectory(Path);
        }

        /// <summary>The folder that holds this title's files.</summary>
        public string Path { get; }

        public void Dispose()
        {
        }
    }
}
