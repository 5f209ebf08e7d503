/*
 * Keeps one ISaveable object of type T in step with a binary file and a backup copy in a storage
 * container. Load reads the main file and falls back to the backup, then to a fresh T. It repairs
 * whichever copy was missing or unreadable by writing the loaded data back out. A DataChanged
 * handler on the loaded object sets the dirty flag, and Save writes both files only while that
 * flag is set. Load raises Loaded unless it finds nothing newer to read, and Save always raises
 * Saved.
 */
using System;
using Microsoft.Xna.Framework.Storage;
using System.IO;

namespace TD
{
    public class SaveLoad<T> : ISupportSaveLoad where T: class,ISaveable,new() 
    {
        private readonly String _fileName;
        private readonly String _backupName;
        private T _data;
        private bool _needsToSave;
        public T Data { get { return _data; } private set { _data = value; } }
        public bool NeedsToSave { get { return _needsToSave; } private set { _needsToSave = value; } }
        /// <summary>
        /// Last write time of the file the data came from; MinValue means nothing has been read
        /// yet, so the first NeedsToLoad on an existing file returns true.
        /// </summary>
        private DateTime _fileLoadTimestamp = DateTime.MinValue;

        public SaveLoad(String fileName)
        {
            _fileName = fileName;
            _backupName = fileName + ".backup";
        }

        public bool NeedsToLoad(StorageContainer container)
        {
            String fullPath = Path.Combine(container.Path, _fileName);
            if (File.Exists(fullPath))
            {
                // Reloads only when the file on disk is newer than the copy last read; a missing
                // main file always counts as needing a load, so Load can fall back to the backup.
                return File.GetLastWriteTime(fullPath).CompareTo(_fileLoadTimestamp) > 0;
            }
            return true;
        }

        #region Saving the data.

        public void Save(StorageContainer container)
        {
            // Both copies are written and the flag cleared only when the data has reported a
            // change; the Saved event below fires either way.
            if (NeedsToSave)
            {
                SaveMainFile(container);
                SaveBackupFile(container);
                NeedsToSave = false;
            }
            if (Saved != null)
            {
                Saved(this, null);
            }
        }
        #endregion



        #region Loading the data.
        /// <summary>
        /// Attempts to load the filename specified in the class constructor.
        /// If the file is not found, then nothing is loaded.
        /// If the data has been modified since the file was last read, then the file will be read again.
        /// 
        /// </summary>
        /// <param name="container"></param>
        public void Load(StorageContainer container)
        {
            String fullPath = Path.Combine(container.Path, _fileName);
            String fullBackupPath = Path.Combine(container.Path, _backupName);
            if (NeedsToLoad(container) == false)
            {
                return; // skip reading if we do not need to 
            }

            // Unhook the old object first, so an object about to be replaced can no longer mark
            // this instance as needing a save.
            if (Data != null)
            {
                Data.DataChanged -= new EventHandler(DataChanged);
            }

            if (!File.Exists(fullPath))
            {
                TryLoadingBackupFile(container, fullPath, fullBackupPath);
            }
            else
            {
                bool loaded = false;
                try
                {
                    LoadFromMainFile(fullPath);
                    loaded = true;
                    _fileLoadTimestamp = File.GetLastWriteTime(fullPath);
                    // Refresh the backup from a good main file; if this write throws, the catch
                    // sees loaded as true and keeps the data just read instead of falling back.
                    SaveBackupFile(container);
                }
                catch (Exception)
                {
                    if (!loaded)
                    {
                        TryLoadingBackupFile(container, fullPath, fullBackupPath);
                    }
                }
            }

            // Hook whichever object ended up in Data, whether loaded or newly created, so later
            // edits set NeedsToSave.
            if (Data != null)
            {
                Data.DataChanged += new EventHandler(DataChanged);
            }

            if (Loaded != null)
            {
                Loaded(this, null);
            }
        }

        private void TryLoadingBackupFile(StorageContainer container, String fullPath, String fullBackupPath)
        {
            if (File.Exists(fullBackupPath))
            {
                bool loaded = false;
                try
                {
                    LoadFromBackupFile(fullBackupPath);
                    loaded = true;
                    _fileLoadTimestamp = File.GetLastWriteTime(fullBackupPath);
                    // A readable backup rebuilds the main file; as in Load, a failure after the
                    // read is swallowed and the loaded data kept.
                    SaveMainFile(container);
                }
                catch
                {
                    if (!loaded)
                    {
                        // Only an unreadable backup resets Data to a default T, discarding
                        // whatever it held before.
                        Data = new T();
                    }
                }
            }
            else
            {
                Data = new T();
            }
        }


        #endregion



        #region Add Event Handlers for Loaded/Saved

        public event EventHandler Loaded;
        public event EventHandler Saved;

        private void DataChanged(object sender, EventArgs e)
        {
            NeedsToSave = true;
        }

        #endregion



        #region Saving to and loading from files.

        
        private void SaveMainFile(StorageContainer container)
        {
            String fullPath = Path.Combine(container.Path, _fileName);
            SaveFile(container, fullPath);
        }

        private void SaveBackupFile(StorageContainer container)
        {
            String fullBackupPath = Path.Combine(container.Path, _backupName);
            SaveFile(container, fullBackupPath);
        }

        private void SaveFile(StorageContainer container, string fullPath)
        {
            // FileMode.Create truncates an existing file, so each save replaces the whole copy.
            FileStream stream = new FileStream(fullPath, FileMode.Create, FileAccess.ReadWrite);
            BinaryWriter writer = new BinaryWriter(stream);
            try
            {
                Data.Save(writer);
                writer.Flush();
            }
            finally
            {
                // Closing the BinaryWriter also closes the FileStream underneath it.
                writer.Close();
            }
        }

        private void LoadFromMainFile(String fullPath)
        {
            LoadFile(fullPath);
        }

        private void LoadFromBackupFile(String fullBackupPath)
        {
            LoadFile(fullBackupPath);
        }

        private void LoadFile(string fullPath)
        {
            FileStream stream = new FileStream(fullPath, FileMode.Open, FileAccess.Read);
            BinaryReader reader = new BinaryReader(stream);

            try
            {
                T data = new T();
                data.Load(reader);
                // Data is replaced only after T.Load returns, so a read that throws partway
                // through leaves the previous Data in place for the fallback logic.
                Data = data;
            }
            finally
            {
                reader.Close();
            }
        }

        #endregion
    }
}
