using System;

namespace TD
{
    /// <summary>
    /// A class containing the event arguments when the save device is disconnected.
    /// </summary>
    public class SaveDeviceDisconnectedEventArgs : EventArgs
    {
        #region Fields

        /// <summary>
        /// Defaults to false, so no new device is requested unless an event handler sets
        /// PromptForDevice to true.
        /// </summary>
        private bool _promptForDevice = false;

        #endregion // Fields

        #region Properties

        /// <summary>
        /// Gets/sets whether the game should prompt for a new device.
        /// </summary>
        public bool PromptForDevice
        {
            get { return _promptForDevice; }
            set { _promptForDevice = value; }
        }

        #endregion // Properties

        #region Initialization

        /// <summary>
        /// Default constructor.
        /// </summary>
        public SaveDeviceDisconnectedEventArgs() : base()
        {
            // Empty.
        }

        #endregion // Initialization
    }
}
