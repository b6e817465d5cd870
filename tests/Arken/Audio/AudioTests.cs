using System;
using System.IO;
using UnityEngine;
using Xunit;

namespace Tests.Arken.Audio
{
    /// <summary>
    /// Music and ambience jobs through the project's own players: real WAV bytes kept in .rwfile, frames run by the engine
    /// host, each test in a fresh data folder.
    /// </summary>
    [Collection("engine")]
    public class AudioTests : IDisposable
    {
        readonly string folder = Path.Combine(Path.GetTempPath(), "arken-audio-" + Guid.NewGuid().ToString("N"));

        public AudioTests()
        {
            EngineHost.Reset();
            Directory.CreateDirectory(folder);
            FilePathLocation.SetPaths(folder);
            ConfigFileManager.Initialize();
            DrasavoLibraryUpgrade.Initialize();
            DrasavoIndex.Initialize();
            // The host's part of the scene: the prompt manager and the holder its notices go in.
            GameObject holder = new GameObject("Prompts", typeof(RectTransform)) { tag = "MessagePromptHolder" };
            GameObject notice = new GameObject("TempPrompt", typeof(RectTransform));
            notice.AddComponent<TempPromptObject>().promptText = notice.AddComponent<DrasavoText>();
            notice.GetComponent<TempPromptObject>().g = notice.AddComponent<CanvasGroup>();
            notice.GetComponent<TempPromptObject>().timeRemainingSlider = new GameObject("Slider").AddComponent<DrasavoSlider>();
            notice.SetActive(false);
            new GameObject("PromptManager").AddComponent<PromptManager>().tempPromptObj = notice;
            MusicPlayer.Initialize();
            // The scene's references to the ambience players, held as prefabs are.
            Resources.Register("Tests/AmbientSound", () => new GameObject("AmbientSound").AddComponent<AmbientSound>().gameObject);
            Resources.Register("Tests/OneOffAmbience", () =>
            {
                GameObject go = new GameObject("OneOffAmbience");
                go.AddComponent<OnceOffSFXPlay>().src = go.AddComponent<AudioSource>();
                return go;
            });
            GameObjectReference refs = new GameObject("References").AddComponent<GameObjectReference>();
            refs.ambientSoundObject = Resources.Load<GameObject>("Tests/AmbientSound");
            refs.oneOffAmbienceObject = Resources.Load<GameObject>("Tests/OneOffAmbience");
            AmbiencePlayer.Initialize();
        }

        public void Dispose()
        {
            EngineHost.Reset();
            try { Directory.Delete(folder, true); } catch (IOException) { }
        }

        /// <summary>A mono 16-bit WAV of the given length: a 440 Hz tone.</summary>
        static byte[] Wav(float seconds, int rate = 8000)
        {
            int n = (int)(seconds * rate);
            MemoryStream ms = new MemoryStream();
            BinaryWriter w = new BinaryWriter(ms);
            w.Write("RIFF".ToCharArray()); w.Write(36 + n * 2); w.Write("WAVE".ToCharArray());
            w.Write("fmt ".ToCharArray()); w.Write(16); w.Write((short)1); w.Write((short)1); w.Write(rate); w.Write(rate * 2); w.Write((short)2); w.Write((short)16);
            w.Write("data".ToCharArray()); w.Write(n * 2);
            for (int i = 0; i < n; i++) w.Write((short)(Math.Sin(2 * Math.PI * 440 * i / rate) * 8000));
            return ms.ToArray();
        }

        /// <summary>A song as the library keeps one: the audio in .rwfile, its meta in .rwmeta beside it.</summary>
        static ContentItem SaveSong(string name, float seconds, params string[] stems)
        {
            DrasavoAudio audio = new DrasavoAudio(name, "", "", true);
            foreach (string stem in stems) audio.AddTrack(stem, stem + ".wav", Wav(seconds));
            string meta = FilePathLocation.ReturnNewSongPath() + name + ".rwmeta";
            FilesManager.SaveFile(audio, Path.ChangeExtension(meta, ".rwfile"));
            ArkenAudioMeta audioMeta = new ArkenAudioMeta(audio);
            FilesManager.SaveFile(audioMeta, meta);
            return new ContentItem(meta, audioMeta);
        }

        /// <summary>A sound effect with one variant per name, as the library keeps it.</summary>
        static ContentItem SaveSFX(string name, float seconds, params string[] variants)
        {
            DrasavoAudio audio = new DrasavoAudio(name, "", "", false);
            foreach (string v in variants) audio.AddTrack(v, v + ".wav", Wav(seconds));
            string meta = FilePathLocation.ReturnNewSFXPath() + name + ".rwmeta";
            FilesManager.SaveFile(audio, Path.ChangeExtension(meta, ".rwfile"));
            ArkenAudioMeta audioMeta = new ArkenAudioMeta(audio);
            FilesManager.SaveFile(audioMeta, meta);
            return new ContentItem(meta, audioMeta);
        }

        static AudioSource[] PlayingSources()
        {
            return Array.FindAll(UnityEngine.Object.FindObjectsOfType<AudioSource>(), s => s.isPlaying);
        }

        static void RunUntil(Func<bool> done, int maxFrames = 600)
        {
            // Loads read files through requests that finish off the frame loop, so frames are spaced out a little.
            for (int i = 0; i < maxFrames && !done(); i++) { EngineHost.RunFrame(); System.Threading.Thread.Sleep(2); }
        }

        [Fact]
        public void PlaylistSavedAndLoadedKeepsSongsOrderAndStemVolumes()
        {
            ContentItem a = SaveSong("Alpha", 0.5f, "Drums", "Strings");
            ContentItem b = SaveSong("Beta", 0.5f, "Main");
            ArkenPlaylist playlist = new ArkenPlaylist("Tavern");
            playlist.AddSong(a);
            playlist.AddSong(b).As<MusicTrackInfo>().SetTrackVolume("Main", 0.3f);
            string path = FilePathLocation.ReturnPlaylistBasePath() + "Tavern.rwpl";
            Assert.True(FilesManager.SaveFile(playlist, path));

            ArkenPlaylist loaded = FilesManager.LoadFile(path) as ArkenPlaylist;

            Assert.Equal(playlist, loaded);
            Assert.Equal(new[] { "Alpha", "Beta" }, loaded.Songs.ConvertAll(s => s.As<MusicTrackInfo>().Name));
            Assert.Equal(0.8f, loaded.Songs[0].As<MusicTrackInfo>().GetTrackVolume("Strings"));
            Assert.Equal(0.3f, loaded.Songs[1].As<MusicTrackInfo>().GetTrackVolume("Main"));
        }

        [Fact]
        public void PlayingAPlaylistStartsEveryStemTogetherAndTimeAdvances()
        {
            ArkenPlaylist playlist = new ArkenPlaylist("Tavern");
            playlist.AddSong(SaveSong("Alpha", 2f, "Drums", "Strings"));

            MusicPlayer.SetPlaylist(new ContentItem("", playlist));
            RunUntil(() => MusicPlayer.SongIsPlaying);

            Assert.True(MusicPlayer.SongIsPlaying);
            MusicTrackSound[] stems = UnityEngine.Object.FindObjectsOfType<MusicTrackSound>();
            Assert.Equal(2, stems.Length);
            Assert.All(stems, s => Assert.Equal(2f, s.src.clip.length, 2));
            float start = stems[0].src.time;
            EngineHost.RunFrames(30);
            Assert.InRange(stems[0].src.time - start, 0.4f, 0.6f);
            Assert.Equal(stems[0].src.time, stems[1].src.time, 3);
        }
    

        [Fact]
        public void AmbiencePresetSwitchedOnPlaysItsVariantsAndSwitchedOffStops()
        {
            AmbiencePreset preset = new AmbiencePreset("Storm");
            preset.AddTrack(SaveSFX("Rain", 1f, "Rain 1", "Rain 2"));
            preset.AddTrack(SaveSFX("Thunder", 0.5f, "Clap"));
            string path = FilePathLocation.ReturnAmbiencePresetBasePath() + "Storm.rwamb";
            FilesManager.SaveFile(preset, path);
            ContentItem item = DrasavoLibraryUpgrade.GetContentForFilepath(path);

            AmbiencePlayer.AddActiveAmbience(item);
            RunUntil(() => PlayingSources().Length >= 2);

            Assert.Equal(new[] { item }, AmbiencePlayer.ActiveAmbiences.ToArray());
            Assert.Equal(2, UnityEngine.Object.FindObjectsOfType<AmbientSound>().Length);
            Assert.Equal(0.5f, item.As<AmbiencePreset>().Volume);
            Assert.All(PlayingSources(), s => Assert.Contains(s.clip.length, new[] { 1f, 0.5f }));

            AmbiencePlayer.RemoveActiveAmbience(item, true);
            RunUntil(() => PlayingSources().Length == 0, 60);

            Assert.Empty(AmbiencePlayer.ActiveAmbiences);
            Assert.Empty(PlayingSources());
        }
    

        [Fact]
        public void AmbienceTrackOfAPackNotInstalledStaysSilent()
        {
            ContentItem rain = SaveSFX("Rain", 1f, "Rain 1");
            rain.As<ArkenAudioMeta>().SetPack("Forest");
            rain.As<ArkenAudioMeta>().SetCreator("Ann");
            AmbiencePreset preset = new AmbiencePreset("Woods");
            preset.AddTrack(rain);

            AmbiencePlayer.AddActiveAmbience(new ContentItem(FilePathLocation.ReturnAmbiencePresetBasePath() + "Woods.rwamb", preset));
            RunUntil(() => PlayingSources().Length > 0, 60);

            Assert.Single(AmbiencePlayer.ActiveAmbiences);
            Assert.Empty(UnityEngine.Object.FindObjectsOfType<AmbientSound>());
            Assert.Empty(PlayingSources());
        }
    }
}
