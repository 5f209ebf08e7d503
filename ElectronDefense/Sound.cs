/*
 * Wraps the XACT audio engine, wave bank and sound bank behind static calls for one-shot sounds,
 * music and volume control. Initialize must run before any other call, Update once per frame to
 * advance fades and the engine, and Shutdown at exit. Target volumes come from the active player,
 * or from the game settings when there is none. _currentMusicVolume and _currentEffectsVolume hold
 * the volume actually applied after fades. While muted, both categories stay at zero and volume
 * changes wait until UnMute.
 */
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;

namespace TD
{
    /// <summary>
    /// Helper for loading and playing sounds
    /// </summary>
    public static class Sound
    {
        #region Fields

        private static AudioEngine _engine = null;
        private static WaveBank _wavebank = null;
        private static SoundBank _soundbank = null;
        /// <summary>
        /// Holds the last cue started by Play under each name. A newer Play of the same name
        /// replaces the entry, so Stop reaches only the latest one.
        /// </summary>
        private static Dictionary<string, Cue> _playedCues = new Dictionary<string, Cue>();

        /// <summary>
        /// Music maps to the XACT "Music" category and effects to "Default"; Initialize sets both.
        /// </summary>
        private static AudioCategory _musicCategory = default;
        private static AudioCategory _effectsCategory = default;

        /// <summary>
        /// While this is true, the volume setters and fades leave the categories at zero.
        /// </summary>
        private static bool _muted = false;

        /// <summary>
        /// These static initializers read TDGame.Instance.Settings when the class is first touched,
        /// so the game instance must exist by then.
        /// </summary>
        private static float _currentMusicVolume = TDGame.Instance.Settings.DefaultMusicVolume;
        private static float _currentEffectsVolume = TDGame.Instance.Settings.DefaultEffectsVolume;

        /// <summary>
        /// Fade state for each channel: the direction, the full length and the time left. Update
        /// counts the time left down to zero.
        /// </summary>
        private static FadeDirection _musicFadeDirection = FadeDirection.None;
        private static TimeSpan _totalMusicFadeDuration = TimeSpan.Zero;
        private static TimeSpan _remainingMusicFadeDuration = TimeSpan.Zero;

        private static FadeDirection _effectsFadeDirection = FadeDirection.None;
        private static TimeSpan _totalEffectsFadeDuration = TimeSpan.Zero;
        private static TimeSpan _remainingEffectsFadeDuration = TimeSpan.Zero;

        #endregion // Fields

        #region Properties

        /// <summary>
        /// Gets/sets the volume for background music.
        /// </summary>
        public static float MusicVolume
        {
            get
            {
                // The player's volume applies only when a player is active and its data is loaded;
                // otherwise the settings default is used.
                if ( TDGame.Instance.ActivePlayer.HasValue && TDGame.Instance.PlayerWrapper.Player != null )
                {
                    return TDGame.Instance.Player.MusicVolume;
                }
                else
                {
                    return TDGame.Instance.Settings.DefaultMusicVolume;
                }
            }
            set
            {
                // Unlike the getter, the setter always writes to the player, with no fallback to
                // settings.
                TDGame.Instance.Player.MusicVolume = value;

                // While muted, the new value is only stored. After UnMute, Update applies it
                // unless the music has faded out.
                if ( !_muted )
                {
                    _musicCategory.SetVolume(TDGame.Instance.Player.MusicVolume);
                }
            }
        }

        /// <summary>
        /// Gets/sets the volume for effects.
        /// </summary>
        public static float EffectsVolume
        {
            get
            {
                if ( TDGame.Instance.ActivePlayer.HasValue && TDGame.Instance.PlayerWrapper.Player != null )
                {
                    return TDGame.Instance.Player.EffectsVolume;
                }
                else
                {
                    return TDGame.Instance.Settings.DefaultEffectsVolume;
                }
            }
            set
            {
                TDGame.Instance.Player.EffectsVolume = value;

                if ( !_muted )
                {
                    _effectsCategory.SetVolume(TDGame.Instance.Player.EffectsVolume);
                    // Used by AudioCategory.Play
                    SoundEffect.MasterVolume = TDGame.Instance.Player.EffectsVolume;
                }
            }
        }

        #endregion // Properties

        #region Initialization

        /// <summary>
        /// Initializes the sound bank.
        /// </summary>
        public static void Initialize()
        {
            _engine = new AudioEngine(TDGame.Instance.Settings.MediaPath + @"audio\TD.xgs");
            _wavebank = new WaveBank(_engine, TDGame.Instance.Settings.MediaPath + @"audio\TD.xwb");
            _soundbank = new SoundBank(_engine, TDGame.Instance.Settings.MediaPath + @"audio\TD.xsb");

            _musicCategory = _engine.GetCategory("Music");
            _effectsCategory = _engine.GetCategory("Default");

            // Resets to unmuted default volumes. Update later moves the applied volumes to the
            // player's values.
            _muted = false;
            _currentEffectsVolume = TDGame.Instance.Settings.DefaultEffectsVolume;
            _currentMusicVolume = TDGame.Instance.Settings.DefaultMusicVolume;
        }

        #endregion // Initialization

        #region Methods

        /// <summary>
        /// Retrieves a cue from the soundbank.
        /// </summary>
        /// <param name="cueName">The name of the cue to retrieve.</param>
        /// <returns>The specified cue.</returns>
        public static Cue GetCue(string cueName)
        {
            // Returns a separate cue that Play does not record, so Stop cannot reach it.
            return _soundbank.GetCue(cueName);
        }

        /// <summary>
        /// Plays a sound from the sound bank.
        /// </summary>
        /// <param name="cueName">The name of the cue to play.</param>
        public static void Play(string cueName)
        {
            Cue cue = _soundbank.GetCue(cueName);
            cue.Play();
            _playedCues[cueName] = cue;
        }

        /// <summary>
        /// Plays music from the sound bank.
        /// </summary>
        /// <param name="cueName">The name of the cue to play.</param>
        public static void PlayMusic(string cueName)
        {
            // Stops the whole Music category first, so the earlier music does not overlap the new
            // track.
            Sound.StopMusic();
            // No handle to the cue is kept, so only StopMusic can end this music.
            _soundbank.PlayCue(cueName);
        }

        /// <summary>
        /// Stops the specified sound.
        /// </summary>
        /// <param name="cueName">The name of the cue to stop.</param>
        public static void Stop(string cueName)
        {
            Cue cue;

            // Unknown names and cues that have already ended are ignored.
            if ( _playedCues.TryGetValue(cueName, out cue) && cue.IsPlaying )
            {
                cue.Stop(AudioStopOptions.Immediate);
            }
        }

        /// <summary>
        /// Stops the currently playing music.
        /// </summary>
        public static void StopMusic()
        {
            _musicCategory.Stop(AudioStopOptions.Immediate);
        }

        /// <summary>
        /// Leaves the player's stored volumes untouched; repeated calls change nothing further.
        /// </summary>
        public static void Mute()
        {
            if ( !_muted )
            {
                _musicCategory.SetVolume(0);
                _effectsCategory.SetVolume(0);
                // Used by AudioCategory.Play
                SoundEffect.MasterVolume = 0;
            }

            _muted = true;
        }

        public static void UnMute()
        {
            if ( _muted )
            {
                // Restores the last applied volumes, not the player's values. The next Update then
                // moves them to MusicVolume and EffectsVolume.
                _musicCategory.SetVolume(_currentMusicVolume);
                _effectsCategory.SetVolume(_currentEffectsVolume);
                // Used by AudioCategory.Play
                SoundEffect.MasterVolume = _currentEffectsVolume;
            }

            _muted = false;
        }

        public static void FadeMusic(FadeDirection fadeDirection, TimeSpan duration)
        {
            // Only a change of direction restarts the fade. Calling FadeMusic(Out, 2 s) twice
            // keeps the first countdown running and ignores the second duration.
            if ( _musicFadeDirection != fadeDirection )
            {
                _musicFadeDirection = fadeDirection;

                _totalMusicFadeDuration = duration;
                _remainingMusicFadeDuration = duration;
            }
        }

        public static void FadeEffects(FadeDirection fadeDirection, TimeSpan duration)
        {
            if ( _effectsFadeDirection != fadeDirection )
            {
                _effectsFadeDirection = fadeDirection;

                _totalEffectsFadeDuration = duration;
                _remainingEffectsFadeDuration = duration;
            }
        }

        public static void Fade(FadeDirection fadeDirection, TimeSpan duration)
        {
            Sound.FadeMusic(fadeDirection, duration);
            Sound.FadeEffects(fadeDirection, duration);
        }

        public static void DecreaseMusicVolume()
        {
            // Steps from the applied volume rather than the stored one, by 0.1 with no clamping:
            // 0.5 becomes 0.4. During a fade the applied volume is the faded value.
            MusicVolume = _currentMusicVolume - 0.1f;
        }

        public static void IncreaseMusicVolume()
        {
            MusicVolume = _currentMusicVolume + 0.1f;
        }

        public static void DecreaseEffectsVolume()
        {
            EffectsVolume = _currentEffectsVolume - 0.1f;
        }

        public static void IncreaseEffectsVolume()
        {
            EffectsVolume = _currentEffectsVolume + 0.1f;
        }

        /// <summary>
        /// Updates the audio engine.
        /// </summary>
        /// <param name="gameTime">Game time.</param>
        public static void Update(GameTime gameTime)
        {
            #region Music

            // While fading, the time left shrinks by each frame's time and stops at zero. Time
            // left divided by total scales the target volume, and for In the fraction is inverted.
            // With 2000 ms total and 500 ms left, Out plays at 25% of MusicVolume and In at 75%.
            if ( _remainingMusicFadeDuration > TimeSpan.Zero )
            {
                _remainingMusicFadeDuration -= gameTime.ElapsedGameTime;

                if ( _remainingMusicFadeDuration < TimeSpan.Zero )
                {
                    _remainingMusicFadeDuration = TimeSpan.Zero;
                }

                // The timer keeps running while muted, but the category volume is not touched.
                if ( !_muted )
                {
                    double percentage = _remainingMusicFadeDuration.TotalMilliseconds / _totalMusicFadeDuration.TotalMilliseconds;

                    if ( _musicFadeDirection == FadeDirection.In )
                    {
                        percentage = 1.0 - percentage;
                    }

                    // With direction None, the full target volume is held while the timer runs.
                    if ( _musicFadeDirection == FadeDirection.None )
                    {
                        _currentMusicVolume = Sound.MusicVolume;
                    }
                    else
                    {
                        _currentMusicVolume = (float)(Sound.MusicVolume * percentage);
                    }

                    _musicCategory.SetVolume(_currentMusicVolume);
                }
            }
            else
            {
                // Once a fade has finished or none was started, Out keeps the music silent while
                // In and None follow MusicVolume. SetVolume is called only when the value differs,
                // which also picks up changes made through the setter.
                if ( !_muted )
                {
                    if ( _musicFadeDirection == FadeDirection.Out )
                    {
                        if ( _currentMusicVolume != 0 )
                        {
                            _currentMusicVolume = 0;
                            _musicCategory.SetVolume(_currentMusicVolume);
                        }
                    }
                    else
                    {
                        if ( _currentMusicVolume != Sound.MusicVolume )
                        {
                            _currentMusicVolume = Sound.MusicVolume;
                            _musicCategory.SetVolume(_currentMusicVolume);
                        }
                    }
                }
            }

            #endregion // Music

            #region Effects

            // Mirrors the music block and also keeps SoundEffect.MasterVolume equal to the applied
            // effects volume.
            if ( _remainingEffectsFadeDuration > TimeSpan.Zero )
            {
                _remainingEffectsFadeDuration -= gameTime.ElapsedGameTime;

                if ( _remainingEffectsFadeDuration < TimeSpan.Zero )
                {
                    _remainingEffectsFadeDuration = TimeSpan.Zero;
                }

                if ( !_muted )
                {
                    double percentage = _remainingEffectsFadeDuration.TotalMilliseconds / _totalEffectsFadeDuration.TotalMilliseconds;

                    if ( _effectsFadeDirection == FadeDirection.In )
                    {
                        percentage = 1.0 - percentage;
                    }

                    if ( _effectsFadeDirection == FadeDirection.None )
                    {
                        _currentEffectsVolume = Sound.EffectsVolume;
                    }
                    else
                    {
                        _currentEffectsVolume = (float)(Sound.EffectsVolume * percentage);
                    }

                    _effectsCategory.SetVolume(_currentEffectsVolume);
                    // Used by AudioCategory.Play
                    SoundEffect.MasterVolume = _currentEffectsVolume;
                }
            }
            else
            {
                if ( !_muted )
                {
                    if ( _effectsFadeDirection == FadeDirection.Out )
                    {
                        if ( _currentEffectsVolume != 0 )
                        {
                            _currentEffectsVolume = 0;
                            _effectsCategory.SetVolume(_currentEffectsVolume);
                            // Used by AudioCategory.Play
                            SoundEffect.MasterVolume = _currentEffectsVolume;
                        }
                    }
                    else
                    {
                        if ( _currentEffectsVolume != Sound.EffectsVolume )
                        {
                            _currentEffectsVolume = Sound.EffectsVolume;
                            _effectsCategory.SetVolume(_currentEffectsVolume);
                            // Used by AudioCategory.Play
                            SoundEffect.MasterVolume = _currentEffectsVolume;
                        }
                    }
                }
            }

            #endregion // Effects

            // The engine is updated every frame, even while muted or fading.
            _engine.Update();
        }

        public static void Shutdown()
        {
            // The banks are disposed before the engine they were created with.
            _soundbank.Dispose();
            _wavebank.Dispose();
            _engine.Dispose();
        }

        #endregion // Methods
    }
}
