using System;
using UnityEngine;
using Xunit;

namespace Tests.Arken.Audio
{
    /// <summary>Audio links and hotkeys in the Toolkit's running main scene, started behind the gate.</summary>
    public class AudioLinkTests : Tests.Arken.Core.ToolkitFolder
    {
        public AudioLinkTests()
        {
            // The start subscribes the link handler to the hotkeys again; an earlier run's subscriptions go first.
            typeof(InputManager).GetField("OnHotkeyPressed", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Static).SetValue(null, null);
            StartMainScene();
        }

        static AudioSource[] PlayingSources()
        {
            return Array.FindAll(UnityEngine.Object.FindObjectsOfType<AudioSource>(), s => s.isPlaying);
        }

        static void RunUntil(Func<bool> done, int maxFrames = 600)
        {
            for (int i = 0; i < maxFrames && !done(); i++) { EngineHost.RunFrame(); System.Threading.Thread.Sleep(2); }
        }

        /// <summary>The turn-on link plays one sound per track of the preset; the turn-off link stops them.</summary>
        [Fact]
        public void AmbienceLinksSwitchAPresetOnAndOff()
        {
            AudioTests.SavePreset("Storm", AudioTests.SaveSFX("Rain", 1f, "Rain 1", "Rain 2"), AudioTests.SaveSFX("Thunder", 0.5f, "Clap"));

            InputManager.ExternalHotkeyPress("AMBON|MyAssets/AmbiencePresets/Storm.rwamb");
            RunUntil(() => PlayingSources().Length >= 2);

            ContentItem storm = Assert.Single(AmbiencePlayer.ActiveAmbiences);
            Assert.Equal(2, UnityEngine.Object.FindObjectsOfType<AmbientSound>().Length);
            Assert.Equal(ConfigFileManager.GetVariable("DefaultAmbienceVolume", 0.5f), storm.As<AmbiencePreset>().Volume);
            Assert.All(PlayingSources(), s => Assert.Contains(s.clip.length, new[] { 1f, 0.5f }));

            InputManager.ExternalHotkeyPress("AMBOFF|MyAssets/AmbiencePresets/Storm.rwamb");
            RunUntil(() => PlayingSources().Length == 0, 300);

            Assert.Empty(AmbiencePlayer.ActiveAmbiences);
            Assert.Empty(PlayingSources());
        }

        /// <summary>A sound effect's link plays one of its variants once; the player object then goes.</summary>
        [Fact]
        public void SoundEffectLinkPlaysOneVariantOnceThenRemovesItself()
        {
            ContentItem door = AudioTests.SaveSFX("Door", 0.25f, "Creak", "Slam");

            InputManager.ExternalHotkeyPress("MyAssets/Audio/SFX/Door.rwmeta");
            RunUntil(() => PlayingSources().Length > 0, 60);

            AudioSource src = Assert.Single(PlayingSources());
            Assert.Equal(0.25f, src.clip.length);
            Assert.True(OnceOffSFXPlay.TrackIsPlaying(door));
            RunUntil(() => src == null, 120);
            Assert.True(src == null);
            Assert.Empty(PlayingSources());
        }
    }
}
