/*
 * Keeps one storage device and a list of ISupportSaveLoad items, and saves or loads them all
 * through one container named by ContainerName. Save and Load run on the caller's thread.
 * SaveThreaded and LoadThreaded only raise a flag, and one of two background threads acts on that
 * flag during its next one-second poll. When a loop finds no connected device, it clears the
 * device and requests a prompt. Update then opens the Guide storage-device selector, and
 * DeviceSelectedCallback stores the device the user picks. Dispose raises the exit flag so both
 * polling loops stop.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Storage;

namespace TD
{
    /// <summary>
    /// IOStorageDevice handles detecting and disconnection of devices for use by TD.  It is a GameComponent.
    /// Load and save open the storage container and hand it to each item in the Data list.
    /// </summary>
    public class IOStorageDevice : Microsoft.Xna.Framework.GameComponent
    {
        #region private fields

        /// <summary>
        /// A single reused instance that is passed with every DeviceDisconnected raise.
        /// </summary>
        private readonly SaveDeviceDisconnectedEventArgs _args = new SaveDeviceDisconnectedEventArgs();
        /// <summary>
        /// SetProcessorAffinity takes an array, so the chosen hardware thread is kept in slot 0.
        /// Both loops share this slot, so the latest SaveThreaded or LoadThreaded call decides the
        /// affinity for both.
        /// </summary>
        private readonly int[] _threadAffinity = new int[1];
        private List<ISupportSaveLoad> _data = new List<ISupportSaveLoad>();

        #region backing vars

        /// <summary>
        /// Set by PromptForDevice or by a background loop that finds no usable device. Update only
        /// acts on it while no device is stored.
        /// </summary>
        private bool _promptForDevice;
        private readonly Thread _saveThread;
        private readonly Thread _loadThread;
        private bool _saveData;
        private bool _loadData;
        private bool _exitThreads;
        /// <summary>
        /// Stops Update from starting the no-argument selector again on every frame. A background
        /// loop clears it when it still finds no device.
        /// </summary>
        private bool _isOpening;

        private StorageDevice _storageDevice;
        private PlayerIndex? _playerIndex;
        private int? _requiredBytes;
        private int? _requiredDirectoryCount;
        private bool _autoPromptForDevice;
        private string _containerName;
        #endregion
        #endregion
        #region public fields
        public StorageDevice StorageDevice
        {
            get { return _storageDevice; }
            private set { _storageDevice = value; }
        }

        public PlayerIndex? Player
        {
            get { return _playerIndex; }
            set { _playerIndex = value; }
        }

        public int? RequiredBytes
        {
            get { return _requiredBytes; }
            private set { _requiredBytes = value; }
        }

        public int? RequiredDirectoryCount
        {
            get { return _requiredDirectoryCount; }
            private set { _requiredDirectoryCount = value; }
        }

        public bool AutoPromptForDevice
        {
            get { return _autoPromptForDevice; }
            set { _autoPromptForDevice = value; }
        }

        public string ContainerName
        {
            get { return _containerName; }
            private set { _containerName = value; }
        }

        /// <summary>
        /// Items are saved and loaded in list order. With an empty list, Save and Load return
        /// without opening the container.
        /// </summary>
        public List<ISupportSaveLoad> Data
        {
            get
            {
                return _data;
            }
        }
        #endregion
        #region ctors
        
        public IOStorageDevice(Game game, string containerName)
            : this(game, containerName, null, null, null)
        { }
        
        public IOStorageDevice(Game game, string containerName, PlayerIndex player)
            : this(game, containerName, player, null, null)
        {
        }

        public IOStorageDevice(Game game, string containerName, int requiredBytes, int directoryCount)
            : this(game, containerName, null, requiredBytes, directoryCount)
        {
        }

        public IOStorageDevice(Game game, string containerName, PlayerIndex player, int requiredBytes, int directoryCount)
            : this(game, containerName, (PlayerIndex?)player, requiredBytes, directoryCount)
        {
        }

        /// <summary>
        /// The nullable arguments decide which Guide selector overload Update uses. Both threads
        /// start here, so polling begins at construction. They are background threads, so they do
        /// not keep the process alive.
        /// </summary>
        private IOStorageDevice(Game game,
            string containerName, 
            PlayerIndex? player, 
            int? requiredBytes, 
            int? requiredDirectoryCount)
            : base(game)
        {
            ContainerName = containerName;
            Player = player;
            RequiredBytes = requiredBytes;
            RequiredDirectoryCount = requiredDirectoryCount;
            _saveThread = new Thread(SaveLoop);
            _saveThread.IsBackground = true;
            _saveThread.Start();
            _loadThread = new Thread(LoadLoop);
            _loadThread.IsBackground = true;
            _loadThread.Start();
        }
        #endregion
        #region public methods

        /// <summary>
        /// Returns quietly if there is no device, if the device is disconnected, or if Data is
        /// empty. Any exception is swallowed, so the items after a failing one are skipped and the
        /// caller gets no signal.
        /// </summary>
        public void Save()
        {
            if (StorageDevice == null ||
                !StorageDevice.IsConnected ||
                Data.Count == 0)
            {
                return;
            }

            try
            {
                // The container stays open for the whole loop and is disposed once every item has
                // been given it.
                using (var container = StorageDevice.OpenContainer(ContainerName))
                {
                    foreach(var item in Data)
                    {
                        item.Save(container);
                    }
                }
            }
            catch
            {
                //Exceptions due to bad container names, read-only devices, etc.
            }
        }

        /// <summary>
        /// Uses the same gating and exception handling as Save, but calls each item's Load instead.
        /// </summary>
        public void Load()
        {
            if (StorageDevice == null ||
                !StorageDevice.IsConnected ||
                Data.Count == 0)
            {
                return;
            }

            try
            {
                using (var container = StorageDevice.OpenContainer(ContainerName))
                {
                    foreach (var item in Data)
                    {
                        item.Load(container);
                    }
                }
            }
            catch
            {
                //Exceptions due to bad container names, read-only devices, etc.
            }
        }

        /// <summary>
        /// Returns at once. The save thread does the work up to about a second later and gives no
        /// completion signal.
        /// </summary>
        public void SaveThreaded(HardwareThread thread)
        {
            _threadAffinity[0] = (int)thread;
            _saveData = true;
        }

        /// <summary>
        /// Returns at once. The load thread notices the flag within about a second.
        /// </summary>
        public void LoadThreaded(HardwareThread thread)
        {
            _threadAffinity[0] = (int)thread;
            _loadData = true;
        }
        #endregion
        #region private methods

        /// <summary>
        /// Polls every 1000 ms. While no device is connected, _saveData stays set, so the save is
        /// retried each second until a device has been chosen.
        /// </summary>
        private void SaveLoop()
        {
            while (!_exitThreads)
            {
                if (_saveData)
                {
                    if (StorageDevice != null && StorageDevice.IsConnected)
                    {
                        Thread.CurrentThread.SetProcessorAffinity(_threadAffinity);
                        Save();
                        // Cleared after Save returns, even if Save swallowed an exception.
                        _saveData = false;
                    }
                    else
                    {
                        // Requests a prompt and clears _isOpening so that Update may open the
                        // selector again.
                        _promptForDevice = true;
                        _isOpening = false;
                        _storageDevice = null;
                    }
                }
                Thread.Sleep(1000);
            }
        }

        /// <summary>
        /// Mirrors SaveLoop but uses the _loadData flag and calls Load.
        /// </summary>
        private void LoadLoop()
        {
            while (!_exitThreads)
            {
                if (_loadData)
                {
                    if (StorageDevice != null && StorageDevice.IsConnected)
                    {
                        Thread.CurrentThread.SetProcessorAffinity(_threadAffinity);
                        Load();
                        _loadData = false;
                    }
                    else
                    {
                        _promptForDevice = true;
                        _isOpening = false;
                        _storageDevice = null;
                    }
                }
                Thread.Sleep(1000);
            }
        }
        #endregion
        #region Guide callback methods

        /// <summary>
        /// Only sets the flag. The selector appears on a later Update, and only if no device is
        /// stored and the Guide is hidden.
        /// </summary>
        public void PromptForDevice()
        {
            _promptForDevice = true;
        }
        
        /// <summary>
        /// Runs when the Guide selector finishes and stores the chosen device for the loops and for
        /// Save and Load.
        /// </summary>
        private void DeviceSelectedCallback(IAsyncResult result)
        {
            StorageDevice = Guide.EndShowStorageDeviceSelector(result);
        }
        #endregion

        #region GameComponent methods
        /// <summary>
        /// Picks a selector overload from the nullable settings. For example, Player set to One
        /// with RequiredBytes 1024 and RequiredDirectoryCount null takes the second branch, and the
        /// byte requirement is ignored. The first three branches do not set _isOpening, so only
        /// Guide.IsVisible keeps them from repeating.
        /// </summary>
        public override void Update(Microsoft.Xna.Framework.GameTime gameTime)
        {
            if (_promptForDevice &&
                !Guide.IsVisible &&
                _storageDevice == null)
            {
                if (Player != null &&
                    RequiredBytes != null &&
                    RequiredDirectoryCount != null)
                {
                    Guide.BeginShowStorageDeviceSelector(
                        (PlayerIndex)Player,
                        (int)RequiredBytes,
                        (int)RequiredDirectoryCount,
                        DeviceSelectedCallback,
                        null);
                    return;
                }

                if (Player != null &&
                    (RequiredBytes == null ||
                     RequiredDirectoryCount == null))
                {
                    Guide.BeginShowStorageDeviceSelector(
                        (PlayerIndex)Player,
                        DeviceSelectedCallback,
                        null);
                    return;
                }

                if (RequiredBytes != null &&
                    RequiredDirectoryCount != null &&
                    Player == null)
                {
                    Guide.BeginShowStorageDeviceSelector(
                        (int)RequiredBytes,
                        (int)RequiredDirectoryCount,
                        DeviceSelectedCallback,
                        null);
                    return;
                }

                if (!Guide.IsVisible &&
                    !_isOpening)
                {
                    // Set before the call, so later frames skip this branch while the selector is
                    // pending.
                    _isOpening = true;
                    Guide.BeginShowStorageDeviceSelector(DeviceSelectedCallback, null);
                }

            }
        }

        /// <summary>
        /// The loops see the exit flag only after their current sleep, so they may run for up to
        /// another second.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            _exitThreads = true;
            base.Dispose(disposing);
        }
        #endregion

        #region Events

        public event EventHandler<SaveDeviceDisconnectedEventArgs> DeviceDisconnected;

        /// <summary>
        /// Passes the shared _args instance to every handler.
        /// </summary>
        private void OnDeviceDisconnected()
        {
            if(DeviceDisconnected != null)
            {
                DeviceDisconnected(this, _args);
            }
        }
        #endregion
    }
}
