/*
 * Ties the active controller to one player's save file and tracks whether a threaded load or save
 * is running. Setting PlayerIndex unhooks the previous file's events, picks a signed-in gamer and
 * builds a SaveLoad for that gamer's file. It then makes that SaveLoad the only item the storage
 * device handles and starts loading it. The Loaded and Saved events clear the busy flags that Load
 * and Save set, and a finished load pushes the stored audio and gamma settings into the game.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.GamerServices;
using NortaZo.Core;
using NortaZo.Graphics;

namespace TD
{
    public class PlayerWrapper
    {
        private IOStorageDevice _ioStorageDevice;
        private SaveLoad<Player> _playerSaveLoad;

        private bool _playerSaving, _playerLoading;
        private PlayerIndex? _playerIndex = null;

        public Player Player
        {
            // Throws NullReferenceException until PlayerIndex has first been set to a value,
            // because no SaveLoad exists before then.
            get { return _playerSaveLoad.Data; }
        }

        public bool IsSaving
        {
            get { return _playerSaving; }
        }

        public bool IsLoading
        {
            get { return _playerLoading; }
        }

        public PlayerIndex? PlayerIndex
        {
            get { return _playerIndex; }
            set 
            {
                if (_playerIndex.HasValue)
                {
                    _playerSaveLoad.Loaded -= new EventHandler(_playerSaveLoad_Loaded);
                    _playerSaveLoad.Saved -= new EventHandler(_playerSaveLoad_Saved);
                }

                _playerIndex = value;
                XInputHelper.ActivePlayer = _playerIndex;

                if (_playerIndex.HasValue)
                {
                    SignedInGamer gamer = Gamer.SignedInGamers[_playerIndex.Value];
                    if (gamer == null)
                    {
                        // If the requested index has no signed-in gamer, the first signed-in gamer
                        // found is used instead; with none at all, the file falls back to
                        // Player.dat.
                        foreach (SignedInGamer g in Gamer.SignedInGamers)
                        {
                            gamer = g;
                            break;
                        }
                    }
                    string filename = (gamer != null ? gamer.Gamertag : "Player") + ".dat";
                    _playerSaveLoad = new SaveLoad<Player>(filename);
                    _playerSaveLoad.Loaded += new EventHandler(_playerSaveLoad_Loaded);
                    _playerSaveLoad.Saved += new EventHandler(_playerSaveLoad_Saved);
                    // Clearing first means a later threaded load or save touches only the current
                    // player's file.
                    _ioStorageDevice.Data.Clear();
                    _ioStorageDevice.Data.Add(_playerSaveLoad);
                    Load();
                }   
            }
        }

        public PlayerWrapper(IOStorageDevice ioStorageDevice)
        {
            if (ioStorageDevice == null)
            {
                throw new ArgumentNullException("IOStorageDevice cannot be null");
            }
            _ioStorageDevice = ioStorageDevice;
        }

        public void Update(GameType gameType, int gameLevel)
        {
            // Stats may only change when no load or save is pending, since only the SaveLoad
            // events clear the busy flags.
            if (_playerSaving || _playerLoading)
            {
                throw new Exception("Cannot Update while Loading or Saving.");
            }
            Player.UpdateLevelStats(gameType, gameLevel);
        }

        public void Load()
        {
            if (_playerSaving)
            {
                throw new Exception("Cannot Load and Save at the same time.");
            }

            _ioStorageDevice.LoadThreaded(HardwareThread.Five);
            _playerLoading = true;
        }

        public void Save()
        {
            if (_playerLoading)
            {
                throw new Exception("Cannot Load and Save at the same time.");
            }

            _ioStorageDevice.SaveThreaded(HardwareThread.Five);
            _playerSaving = true;
        }

        private void _playerSaveLoad_Saved(object sender, EventArgs e)
        {
            _playerSaving = false;
        }

        private void _playerSaveLoad_Loaded(object sender, EventArgs e)
        {
            _playerLoading = false;
            Sound.MusicVolume = Player.MusicVolume;
            Sound.EffectsVolume = Player.EffectsVolume;
            if (Player.EffectsMuted)
            {
                Sound.Mute();
            }
            GammaCorrection.GammaAdjustment = Player.GammaAdjustment;
        }
    }
}
