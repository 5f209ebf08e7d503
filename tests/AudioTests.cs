using System.Threading;
using Microsoft.Xna.Framework.Audio;
using Xunit;

namespace TD.Tests
{
    /// <summary>
    /// The generated XACT banks (Content/audio, written by content/audio.py) load in MonoGame and play
    /// every cue the game names. Needs ALSOFT_DRIVERS=null on a machine without a sound card.
    /// </summary>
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
            using AudioEngine engine = new AudioEngine(@"Content\audio\TD.xgs");
            using WaveBank waveBank = new WaveBank(engine, @"Content\audio\TD.xwb");
            using SoundBank soundBank = new SoundBank(engine, @"Content\audio\TD.xsb");
            AudioCategory music = engine.GetCategory("Music");
            engine.GetCategory("Default").SetVolume(0.33f);
            music.SetVolume(0.33f);

            foreach (string name in EffectCues)
            {
                soundBank.PlayCue(name);
                Cue cue = soundBank.GetCue(name);
                cue.Play();
                engine.Update();
                Assert.True(cue.IsPlaying, name);
                cue.Stop(AudioStopOptions.Immediate);
                Assert.True(cue.IsStopped, name);
            }

            // Music and the laser loop until the game stops them; Sound.StopMusic stops the Music category.
            Cue laser = soundBank.GetCue("Laser Tower Fire");
            laser.Play();
            Cue[] musicCues = System.Array.ConvertAll(MusicCues, soundBank.GetCue);
            foreach (Cue cue in musicCues)
            {
                cue.Play();
            }
            Thread.Sleep(300);
            engine.Update();
            Assert.True(laser.IsPlaying);
            Assert.All(musicCues, cue => Assert.True(cue.IsPlaying, cue.Name));
            music.Stop(AudioStopOptions.Immediate);
            engine.Update();
            Assert.All(musicCues, cue => Assert.True(cue.IsStopped, cue.Name));
            Assert.True(laser.IsPlaying);
        }
    }
}
