/*
 * Checks the game's static Sound against the generated banks. Each effect cue is played through
 * Sound.Play and through a cue taken from Sound.GetCue, and each music cue through
 * Sound.PlayMusic. The looping cues are then checked to survive a pause and a Sound.StopMusic that
 * stops by category. The second test reads Sound's private engine, and that engine's private
 * ActiveCues list, by reflection to see which cues Sound.Stop leaves playing. Both tests share
 * Sound's static state, so the Game collection keeps them from running alongside the other game
 * tests.
 */
using System.Collections.Generic;
using System.Reflection;
using System.Threading;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Xunit;

namespace TD.Tests
{
    /// <summary>
    /// The generated XACT banks (Content/audio, written by content/audio.py), loaded by the game's Sound.Initialize,
    /// play every cue the game names. Needs ALSOFT_DRIVERS=null on a machine without a sound card.
    /// </summary>
    [Collection("Game")]
    public class AudioTests
    {
        private static readonly string[] MusicCues = { "Menu Music", "Build Music", "Defense Music" };

        private static readonly string[] EffectCues =
        {
            "Select Build Type", "Build Failed", "Build Tower", "Upgrade Tower", "Select Tower", "Sell Tower",
            "HUD Popup In", "HUD Popup Out", "Menu Select 1", "Level Summary", "Wave Spawn", "Creep Spawn",
            "Boss Spawn", "Creep Destroyed", "Boss Destroyed", "Creep Exit", "Teleport_1", "Teleport_2",
            "Teleport_3", "Teleport Discharge 2", "Gun Tower Fire", "Laser Tower Fire", "Freeze Tower Fire",
            "Ice Wave", "Fire Burst",
        };

        [Fact]
        public void EveryCueTheGameNamesPlays()
        {
            foreach (string name in EffectCues)
            {
                Sound.Play(name);
                // A cue of its own is fetched and played, since this one's state can be read here.
                Cue cue = Sound.GetCue(name);
                cue.Play();
                Sound.Update(new GameTime());
                Assert.True(cue.IsPlaying, name);
                // Stopped at once, so no effect cue is still running when the looping checks
                // start.
                cue.Stop(AudioStopOptions.Immediate);
            }

            foreach (string name in MusicCues)
            {
                Sound.PlayMusic(name);
            }

            // Music and the laser loop until the game stops them; Sound.StopMusic stops only the Music category.
            Cue laser = Sound.GetCue("Laser Tower Fire");
            laser.Play();
            Cue[] musicCues = System.Array.ConvertAll(MusicCues, Sound.GetCue);
            foreach (Cue cue in musicCues)
            {
                cue.Play();
            }
            // Real time passes before the update, so IsPlaying is read after the cues have run for
            // a moment, not right after Play.
            Thread.Sleep(300);
            Sound.Update(new GameTime());
            Assert.True(laser.IsPlaying);
            Assert.All(musicCues, cue => Assert.True(cue.IsPlaying, cue.Name));
            Sound.StopMusic();
            Sound.Update(new GameTime());
            Assert.All(musicCues, cue => Assert.True(cue.IsStopped, cue.Name));
            Assert.True(laser.IsPlaying);
            laser.Stop(AudioStopOptions.Immediate);
        }

        // Sound.Stop stops the cue that Sound.Play started (the laser loops until stopped).
        [Fact]
        public void StopStopsTheCuePlayStarted()
        {
            var engine = (AudioEngine)typeof(Sound).GetField("_engine", BindingFlags.NonPublic | BindingFlags.Static).GetValue(null);
            // The list object itself is kept, so the asserts below see the engine's cues as they
            // stand after each update.
            var active = (List<Cue>)typeof(AudioEngine).GetField("ActiveCues", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(engine);

            Sound.Play("Laser Tower Fire");
            Sound.Update(new GameTime());
            Assert.Contains(active, cue => cue.Name == "Laser Tower Fire" && cue.IsPlaying);

            Sound.Stop("Laser Tower Fire");
            Sound.Update(new GameTime());
            // Passes whether the cue left the list or stayed in it stopped.
            Assert.DoesNotContain(active, cue => cue.Name == "Laser Tower Fire" && cue.IsPlaying);
        }
    }
}
