using System;
using System.IO;
using System.Linq;
using UnityEngine;
using UnityEngine.Audio;
using UnityEngine.UI;
using Xunit;

namespace Tests.Arken.Audio
{
    /// <summary>
    /// Music and ambience jobs through the project's own players: real WAV bytes kept in .rwfile, frames run by the engine
    /// host, each test in a fresh data folder.
    /// </summary>
    [Collection("Engine")]
    public class AudioTests : IDisposable
    {
        readonly string folder = Path.Combine(Path.GetTempPath(), "arken-audio-" + Guid.NewGuid().ToString("N"));

        public AudioTests()
        {
            EngineHost.Reset();
            Directory.CreateDirectory(folder);
            FilePathLocation.SetPaths(folder);
            ConfigFileManager.Initialize();
            // A user past the main scene's first-run accessibility offer (its yes/no prompt).
            ConfigFileManager.SetConfigVariable("FirstTimeAccessibilityNew", false);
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
            refs.oneOffSFXObject = refs.oneOffAmbienceObject;
            AmbiencePlayer.Initialize();
        }

        public void Dispose()
        {
            // The player's Initialize subscribes to the transport each time; a test's subscriptions go with it.
            MusicCommand.OnNextSong -= MusicPlayer.MoveToNextSong;
            MusicCommand.OnPrevSong -= MusicPlayer.MoveToPrevSong;
            MusicCommand.OnShuffle -= MusicPlayer.ToggleShuffle;
            MusicCommand.OnRepeat -= MusicPlayer.ToggleRepeat;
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
            return SaveSFX(audio);
        }

        static ContentItem SaveSFX(DrasavoAudio audio)
        {
            string name = audio.Name;
            string meta = FilePathLocation.ReturnNewSFXPath() + name + ".rwmeta";
            FilesManager.SaveFile(audio, Path.ChangeExtension(meta, ".rwfile"));
            ArkenAudioMeta audioMeta = new ArkenAudioMeta(audio);
            FilesManager.SaveFile(audioMeta, meta);
            return new ContentItem(meta, audioMeta);
        }

        /// <summary>
        /// The Toolkit's main scene, with what the start scene hands it: the references to the popup canvases prompts open
        /// on, the right-click menu and the bar's buttons.
        /// </summary>
        static void LoadMainScene()
        {
            ToolkitScenes.Register();
            UnityEngine.SceneManagement.SceneManager.LoadScene("MainMenu2");
            EngineHost.RunFrames(3);
            GameObjectReference refs = GameObjectReference.instance;
            refs.popupCanvas = Resources.Load<GameObject>("Prefabs/UI/PopupCanvas");
            refs.popunderCanvas = Resources.Load<GameObject>("Prefabs/UI/PopunderCanvas");
            refs.rightClickMenu = Resources.Load<GameObject>("Prefabs/UI/RightClickMenu");
            refs.rightClickButton = Resources.Load<GameObject>("Prefabs/UI/RightClickButton");
            refs.rightClickDivider = Resources.Load<GameObject>("Prefabs/UI/RightClickDivider");
            refs.drasavoBarButton = Resources.Load<GameObject>("Prefabs/UI/DrasavoBarButton");
            refs.drasavoTextButton = Resources.Load<GameObject>("Prefabs/UI/DrasavoTextButton");
            CanvasManager.Initialize();
        }

        static void Answer(string text)
        {
            TextEntryPrompt prompt = UnityEngine.Object.FindObjectOfType<TextEntryPrompt>();
            prompt.textInput.text = text;
            prompt.AnswerPrompt();
            EngineHost.RunFrames(5);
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
            // The playlist panel shows each song as a row of the view.
            GameObject row = (GameObject)UnityEngine.Object.Instantiate(Resources.Load("Prefabs/UI/Files/Music/MusicTrackInfoButton"));
            row.GetComponent<PlaylistSongButton>().Initialize(loaded.Songs[1], 1);
            Assert.Equal("Beta", row.GetComponent<DrasavoTextImageButton>().Text);
            Assert.Equal("2", row.GetComponent<PlaylistSongButton>().orderText.text);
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
    

        [Fact]
        public void SoundEffectPlaysOneVariantOnceThenRemovesItself()
        {
            ContentItem door = SaveSFX("Door", 0.25f, "Creak", "Slam");

            SFXPlayer.PlaySFX(door);
            RunUntil(() => PlayingSources().Length > 0, 60);

            AudioSource src = Assert.Single(PlayingSources());
            Assert.Equal(0.25f, src.clip.length);
            Assert.True(OnceOffSFXPlay.TrackIsPlaying(door));
            RunUntil(() => src == null, 120);
            Assert.True(src == null);
            Assert.Empty(PlayingSources());
        }

        [Fact]
        public void ChannelSliderSetsTheMixerInDecibelsSavesTheLevelAndMutes()
        {
            AudioMixer mixer = new AudioMixer();
            GameObject go = new GameObject("Music volume", typeof(RectTransform));
            Slider slider = go.AddComponent<Slider>();
            MusicMasterSlider channel = go.AddComponent<MusicMasterSlider>();
            channel.m = mixer;
            channel.mixer = "SongVolume";
            slider.onValueChanged.AddListener(channel.SetMixerValue);
            EngineHost.RunFrame();

            slider.value = 0.5f;
            mixer.GetFloat("SongVolume", out float db);
            Assert.Equal(-6.02f, db, 2);
            Assert.Equal(0.5f, ConfigFileManager.GetVariable("SoundscapeSongVolume", 1f));

            channel.ToggleMute();
            mixer.GetFloat("SongVolume", out db);
            Assert.True(db <= -80f);
            channel.ToggleMute();
            Assert.Equal(0.5f, slider.value);
        }
    

        [Fact]
        public void TransportMovesToTheNextSongAndStopEndsPlayback()
        {
            ArkenPlaylist playlist = new ArkenPlaylist("Tavern");
            playlist.AddSong(SaveSong("Alpha", 2f, "Main"));
            playlist.AddSong(SaveSong("Beta", 2f, "Main"));
            MusicCommand transport = new GameObject("Transport").AddComponent<MusicCommand>();
            MusicPlayer.SetPlaylist(new ContentItem("", playlist));
            RunUntil(() => MusicPlayer.SongIsPlaying);

            transport.NextSong();
            Func<bool> onlyBeta = () => Array.TrueForAll(UnityEngine.Object.FindObjectsOfType<MusicTrackSound>(), t => t.name.Contains("Beta"));
            RunUntil(() => onlyBeta() && MusicPlayer.SongIsPlaying);

            Assert.True(onlyBeta());
            Assert.True(MusicPlayer.SongIsPlaying);
            transport.Stop();
            RunUntil(() => !MusicPlayer.SongIsPlaying, 300);
            Assert.False(MusicPlayer.SongIsPlaying);
        }
    

        [Fact]
        public void PackInstallRepointsOwnAudioIntoThePackAndLeavesOtherPacksAudio()
        {
            ArkenPlaylist playlist = new ArkenPlaylist("Tavern");
            playlist.AddSong(SaveSong("Alpha", 0.1f, "Main"));
            playlist.AddSong(SaveSong("Beta", 0.1f, "Main")).SetFilePath("Packs/Belveto/Audio/Songs/Beta.rwmeta");
            AmbiencePreset preset = new AmbiencePreset("Storm");
            preset.AddTrack(SaveSFX("Rain", 0.1f, "Rain 1"));

            playlist.SetCreator("Ann");
            playlist.SetPack("Forest");
            playlist.UpdatePaths();
            preset.SetCreator("Quavobex");
            preset.SetPack("Core");
            preset.UpdatePaths();

            Assert.Equal("Packs/AnnForest/Audio/Songs/Alpha.rwmeta", playlist.Songs[0].FilePath);
            Assert.Equal("Packs/AnnForest/Audio/Songs/Alpha.rwmeta", playlist.Songs[0].As<MusicTrackInfo>().Path);
            Assert.Equal("Packs/Belveto/Audio/Songs/Beta.rwmeta", playlist.Songs[1].FilePath);
            Assert.Equal("Packs/Core/Audio/SFX/Rain.rwmeta", preset.AllTracks[0].FilePath);
        }
    

        [Fact]
        public void OldAmbienceMixBecomesOnePresetOfAllItsTracks()
        {
            AmbiencePreset rain = new AmbiencePreset("Rain");
            rain.AddTrack(SaveSFX("Rain", 0.1f, "Rain 1"));
            AmbiencePreset wind = new AmbiencePreset("Wind");
            wind.AddTrack(SaveSFX("Wind", 0.1f, "Gust"));
            wind.AddTrack(SaveSFX("Howl", 0.1f, "Howl"));
            AmbienceMix mix = new AmbienceMix("Storm");
            foreach (AmbiencePreset p in new[] { rain, wind })
            {
                string path = FilePathLocation.ReturnAmbiencePresetBasePath() + p.Name + ".rwamb";
                FilesManager.SaveFile(p, path);
                mix.AddAmbiencePreset(new ContentItem(path, p));
            }
            string mixPath = FilePathLocation.dataPath + "MyAssets/Mixes/Storm.rwmix";
            FilesManager.SaveFile(mix, mixPath);

            new GameObject("Converter").AddComponent<ConvertMixToAmbiencePreset>();
            EngineHost.RunFrame();

            Assert.False(File.Exists(mixPath));
            AmbiencePreset converted = FilesManager.LoadFile(Path.ChangeExtension(mixPath, ".rwamb")) as AmbiencePreset;
            Assert.Equal("Storm", converted.Name);
            Assert.Equal(new[] { "Rain", "Wind", "Howl" }, converted.AllTracks.ConvertAll(t => t.As<AmbienceTrack>().Name));
        }

        [Fact]
        public void AmbienceFadeSettingIsSavedCappedAtFiveSecondsAndIgnoresText()
        {
            GameObject go = new GameObject("Soundscape settings");
            go.SetActive(false);
            SoundscapesSettingsPanel panel = go.AddComponent<SoundscapesSettingsPanel>();
            panel.musicFadeTime = go.AddComponent<DrasavoInputField>();
            panel.ambienceFadeTime = new GameObject("Ambience fade").AddComponent<DrasavoInputField>();
            panel.musicStopButtonFadesOut = new GameObject("Music stop").AddComponent<ArkenCheckbox>();
            panel.ambienceStopButtonFadesOut = new GameObject("Ambience stop").AddComponent<ArkenCheckbox>();
            go.SetActive(true);

            panel.SetAmbienceFade("3");
            Assert.Equal(3f, AmbiencePlayer.CrossfadeTime);
            Assert.Equal(3f, ConfigFileManager.GetVariable("AmbienceCrossfadeTime", 0f));

            panel.SetAmbienceFade("9");
            panel.SetAmbienceFade("soon");
            Assert.Equal("5", panel.ambienceFadeTime.text);
            Assert.Equal(3f, AmbiencePlayer.CrossfadeTime);
        }
    

        [Fact]
        public void UISoundPansByScreenPositionAtTheUIVolumeAndRespectsSwitchedOffSounds()
        {
            UISoundManager ui = new GameObject("UI sounds").AddComponent<UISoundManager>();
            ui.clips = new System.Collections.Generic.List<AudioClip>();
            for (int i = 0; i < 12; i++) ui.clips.Add(AudioClip.Create("ui" + i, 800, 1, 8000, false));
            UISoundManager.SetVolume(0.4f);

            UISoundManager.PlaySound(UISoundManager.SoundType.Error, Screen.width);
            UISoundManager.PlaySound(UISoundManager.SoundType.Click, 0);

            AudioSource error = Assert.Single(ui.GetComponents<AudioSource>());
            Assert.Equal(0.75f, error.panStereo);
            Assert.Equal(0.4f, error.volume);

            UISoundManager.SetSoundActive("Click", true);
            ConfigFileManager.SetConfigVariable("SpacializeUIAudio", false);
            UISoundManager.PlaySound(UISoundManager.SoundType.Click, 0);

            Assert.Equal(2, ui.GetComponents<AudioSource>().Length);
            Assert.Equal(0f, ui.GetComponents<AudioSource>()[1].panStereo);
            Assert.True(ConfigFileManager.GetVariable("UISound-Click", false));
        }
    

        [Fact]
        public void ClearAllStopsAmbienceMusicAndSoundEffects()
        {
            AmbiencePreset preset = new AmbiencePreset("Storm");
            preset.AddTrack(SaveSFX("Rain", 2f, "Rain 1"));
            AmbiencePlayer.AddActiveAmbience(new ContentItem(FilePathLocation.ReturnAmbiencePresetBasePath() + "Storm.rwamb", preset));
            ArkenPlaylist playlist = new ArkenPlaylist("Tavern");
            playlist.AddSong(SaveSong("Alpha", 2f, "Main"));
            MusicPlayer.SetPlaylist(new ContentItem("", playlist));
            ContentItem door = SaveSFX("Door", 2f, "Creak");
            SFXPlayer.PlaySFX(door);
            RunUntil(() => PlayingSources().Length == 3);
            Assert.Equal(3, PlayingSources().Length);

            new GameObject("Clear all").AddComponent<ClearContent>().ClearAll();
            RunUntil(() => PlayingSources().Length == 0, 300);

            Assert.Empty(PlayingSources());
            Assert.Empty(AmbiencePlayer.ActiveAmbiences);
            Assert.Equal(0, MusicPlayer.Queue.Count);
            Assert.False(OnceOffSFXPlay.TrackIsPlaying(door));
        }

        [Fact]
        public void MainSceneHoldsTheAudioPanelsAndTheAmbiencePanelPlaysAndListsAPreset()
        {
            LoadMainScene();
            AmbiencePreset preset = new AmbiencePreset("Storm");
            preset.AddTrack(SaveSFX("Rain", 1f, "Rain 1"));
            string path = FilePathLocation.ReturnAmbiencePresetBasePath() + "Storm.rwamb";
            FilesManager.SaveFile(preset, path);

            AmbiencePanel.instance.Initialize(DrasavoLibraryUpgrade.GetContentForFilepath(path));
            RunUntil(() => PlayingSources().Length >= 1);

            Assert.Single(PlayingSources());
            Assert.Equal("Storm", AmbiencePanel.instance.playlistNameText.Text);
            Assert.Equal("Rain", Assert.Single(AmbiencePanel.instance.holder.GetComponentsInChildren<AmbienceTrackButton>()).songNameText.Text);
            Assert.All(new UnityEngine.Object[] { PlaylistPanel.instance, MusicQueuePanel.instance, SFXPalettePanel.instance, MixerReference.instance, SyrinscapeSender.instance }, Assert.NotNull);
        }

        // audio-14
        [Fact]
        public void QueuedSongsShowInTheQueuePanelAndARemovedOneGoes()
        {
            LoadMainScene();
            MusicPlayer.AddToQueue(SaveSong("Alpha", 0.5f, "Main"));
            MusicPlayer.AddToQueue(SaveSong("Beta", 0.5f, "Main"));
            Func<string[]> rows = () => Array.ConvertAll(MusicQueuePanel.instance.holder.GetComponentsInChildren<DrasavoTextImageButton>(), r => r.Text);
            EngineHost.RunFrames(5);
            Assert.Equal(new[] { "Alpha", "Beta" }, rows());

            MusicPlayer.RemoveSongFromQueue(0);
            EngineHost.RunFrames(5);

            Assert.Equal(new[] { "Beta" }, rows());
        }

        // audio-15
        [Fact]
        public void PreviewReplacesTheQueueWithTheSongAndStopEndsIt()
        {
            MusicPlayer.AddToQueue(SaveSong("Alpha", 0.5f, "Main"));
            ContentItem beta = SaveSong("Beta", 1f, "Main");

            MusicPlayer.SetPreviewSong(beta);
            RunUntil(() => PlayingSources().Length > 0);

            Assert.Equal("Beta", Assert.Single(MusicPlayer.Queue.Ordered).Value.As<MusicTrackInfo>().Name);
            Assert.Equal(1f, Assert.Single(PlayingSources()).clip.length, 2);
            MusicPlayer.StopPreviewSong();
            RunUntil(() => PlayingSources().Length == 0, 60);
            Assert.Empty(PlayingSources());
        }

        // audio-21
        [Fact]
        public void PingVolumeIsSavedAndShownByTheNextSlider()
        {
            GameObject first = new GameObject("Ping", typeof(RectTransform));
            first.AddComponent<DrasavoSlider>();
            first.AddComponent<SetPingVolume>().SetVolume(0.4f);

            GameObject next = new GameObject("Ping", typeof(RectTransform));
            next.SetActive(false);
            next.AddComponent<DrasavoSlider>();
            next.AddComponent<SetPingVolume>();
            next.SetActive(true);

            Assert.Equal(0.4f, next.GetComponent<DrasavoSlider>().value);
            Assert.Equal(0.4f, ConfigFileManager.GetVariable("PingVolume", 1f));
        }

        // audio-23
        [Fact]
        public void MusicIndicatorTurnsGreenWhileASongPlays()
        {
            GameObject light = new GameObject("Indicator", typeof(RectTransform));
            light.AddComponent<DrasavoUIRawImage>();
            light.AddComponent<HighlightWhenMusicPlaying>();
            EngineHost.RunFrame();
            Assert.Equal((Color)UISettings.DrasavoRed, light.GetComponent<DrasavoUIRawImage>().color);

            ArkenPlaylist playlist = new ArkenPlaylist("Tavern");
            playlist.AddSong(SaveSong("Alpha", 2f, "Main"));
            MusicPlayer.SetPlaylist(new ContentItem("", playlist));
            RunUntil(() => MusicPlayer.SongIsPlaying);
            EngineHost.RunFrame();

            Assert.Equal((Color)UISettings.DrasavoGreen, light.GetComponent<DrasavoUIRawImage>().color);
        }

        // audio-18
        [Fact]
        public void MapObjectSoundTriggerPlaysItsEffectAtItsVolumeUnlessHidden()
        {
            LoadMainScene();
            // The start's display state: no player screen, not streaming.
            new GameObject("Streaming").AddComponent<PlayerScreenStreaming>();
            DisplayManager.Initialize();
            ObjectEffectSoundTrigger trigger = new ObjectEffectSoundTrigger();
            trigger.SetSFXPath(SaveSFX("Clap", 0.5f, "Clap 1").FilePath);
            trigger.SetVolume(0.7f);
            trigger.SetTriggerableWhenHidden(false);

            trigger.PlaySFX(Vector2.zero, true);
            RunUntil(() => PlayingSources().Length > 0, 30);
            Assert.Empty(PlayingSources());

            trigger.PlaySFX(Vector2.zero, false);
            RunUntil(() => PlayingSources().Length > 0);
            Assert.Equal(0.7f, Assert.Single(PlayingSources()).volume, 2);
        }

        // audio-3
        [Fact]
        public void NewAmbiencePresetIsWrittenWithItsMetaListedAndSwitchedOn()
        {
            LoadMainScene();

            AmbienceMenu.instance.CreateAmbiencePreset();
            Answer("Night Market");

            string path = FilePathLocation.ReturnAmbiencePresetBasePath() + "Night Market.rwamb";
            Assert.Equal("Night Market", ((AmbiencePreset)FilesManager.LoadFile(path)).Name);
            Assert.True(File.Exists(Path.ChangeExtension(path, ".rwmeta")));
            Assert.Equal(path, Assert.Single(AmbiencePlayer.ActiveAmbiences).FullFilePath);
            Assert.Single(AmbienceMenu.instance.folderArea.GetComponentsInChildren<DrasavoFileButton>());
        }

        // audio-17
        [Fact]
        public void NewSFXPaletteOpensInItsPanelAndKeepsAnAddedEffect()
        {
            LoadMainScene();

            SFXPaletteMenu.instance.CreateSFXPalette();
            Answer("Tavern Brawl");
            SFXPaletteMenu.instance.selectedSFXPalette.As<SFXPalette>().AddTrack(SaveSFX("Punch", 0.25f, "Punch 1"));
            EngineHost.RunFrames(5);

            string path = FilePathLocation.ReturnSFXPaletteBasePath() + "Tavern Brawl.rwsfx";
            Assert.True(File.Exists(Path.ChangeExtension(path, ".rwmeta")));
            Assert.Equal(1, ((SFXPalette)FilesManager.LoadFile(path)).NoOfTracks);
            Assert.Equal("Tavern Brawl", SFXPalettePanel.instance.playlistNameText.Text);
            Assert.Equal("Punch", Assert.Single(SFXPalettePanel.instance.unassignedHolder.GetComponentsInChildren<UnassignedSFXButton>()).GetComponent<DrasavoTextImageButton>().Text);
        }

        // audio-5
        [Fact]
        public void PresetOpenInTheAmbiencePanelGainsAndLosesTracksAndIsSaved()
        {
            LoadMainScene();
            AmbiencePreset preset = new AmbiencePreset("Storm");
            preset.AddTrack(SaveSFX("Rain", 1f, "Rain 1"));
            string path = FilePathLocation.ReturnAmbiencePresetBasePath() + "Storm.rwamb";
            FilesManager.SaveFile(preset, path);
            AmbiencePanel.instance.Initialize(DrasavoLibraryUpgrade.GetContentForFilepath(path));
            Func<AmbienceTrackButton[]> rows = () => AmbiencePanel.instance.holder.GetComponentsInChildren<AmbienceTrackButton>();
            EngineHost.RunFrames(3);

            AmbiencePlayer.ActiveAmbiences[0].As<AmbiencePreset>().AddTrack(SaveSFX("Wind", 1f, "Wind 1"));
            EngineHost.RunFrames(3);
            Assert.Equal(new[] { "Rain", "Wind" }, Array.ConvertAll(rows(), r => r.songNameText.Text));
            rows()[0].RemoveAmbience();
            EngineHost.RunFrame();
            UnityEngine.Object.FindObjectOfType<YesNoPrompt>().AnswerPrompt(true);
            EngineHost.RunFrames(3);

            Assert.Equal("Wind", Assert.Single(rows()).songNameText.Text);
            Assert.Equal(new[] { "Wind" }, ((AmbiencePreset)FilesManager.LoadFile(path)).AllTracks.ConvertAll(t => t.As<AmbienceTrack>().Name));
        }

        // audio-6
        [Fact]
        public void OptionAddedToASelectedTrackShowsInItsDropdownAndIsSaved()
        {
            LoadMainScene();
            AmbiencePreset preset = new AmbiencePreset("Storm");
            preset.AddTrack(SaveSFX("Rain", 1f, "Rain 1"));
            string path = FilePathLocation.ReturnAmbiencePresetBasePath() + "Storm.rwamb";
            FilesManager.SaveFile(preset, path);
            AmbiencePanel.instance.Initialize(DrasavoLibraryUpgrade.GetContentForFilepath(path));
            EngineHost.RunFrames(3);
            AmbienceTrackButton row = Assert.Single(AmbiencePanel.instance.holder.GetComponentsInChildren<AmbienceTrackButton>());

            // The option menu's "Panning|-50%" entry, with the row selected.
            FileSelection.IconSelected(row.GetComponent<MultiSelectable>());
            RightClickButton2.TriggerButtonClickedExternal(new RightClickProperty("add effect", new ContentItem("", new System.Collections.Generic.KeyValuePair<string, float>("Panning", -0.5f))));
            EngineHost.RunFrames(2);

            AmbienceOptionButton panning = Array.Find(AmbiencePanel.instance.holder.GetComponentsInChildren<AmbienceOptionButton>(), o => o.optionText.Text == "Panning");
            Assert.Equal(-0.5f, panning.valueSlider.value);
            Assert.Equal(-0.5f, ((AmbiencePreset)FilesManager.LoadFile(path)).AllTracks[0].As<AmbienceTrack>().GetValueForOption("Panning", 0f));
        }

        // issue 4: Ogg Vorbis and MP3 (half a second of tone each, made by oggenc and lame at 32 kHz) decode through the audio stand-in
        [Fact]
        public void OggAndMp3EffectsPlayDecodedFromTheirFiles()
        {
            foreach (string file in new[] { "tone.mp3", "tone.ogg" })
            {
                DrasavoAudio audio = new DrasavoAudio(Path.GetExtension(file).Substring(1), "", "", false);
                audio.AddTrack("Tone", file, File.ReadAllBytes(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Arken", "Audio", "Data", file)));
                SFXPlayer.PlaySFX(SaveSFX(audio));
                RunUntil(() => PlayingSources().Length > 0);

                AudioClip clip = Assert.Single(PlayingSources()).clip;
                Assert.InRange(clip.length, 0.45f, 0.75f);
                float[] samples = new float[clip.samples * clip.channels];
                clip.GetData(samples, 0);
                Assert.Contains(samples, v => Math.Abs(v) > 0.1f);
                UnityEngine.Object.Destroy(PlayingSources()[0].gameObject);
                EngineHost.RunFrame();
            }
        }

        // audio-28
        [Fact]
        public void MainSceneWarmsTheIndexWithPlaylistsPresetsAndPalettes()
        {
            FilesManager.SaveFile(new ArkenPlaylist("Tavern"), FilePathLocation.ReturnPlaylistBasePath() + "Tavern.rwpl");
            FilesManager.SaveFile(new AmbiencePreset("Storm"), FilePathLocation.ReturnAmbiencePresetBasePath() + "Storm.rwamb");

            LoadMainScene();
            Func<string, string[]> names = type => DrasavoLibraryUpgrade.GetContentForType(type, "").ConvertAll(c => Path.GetFileName(c.FilePath)).ToArray();
            RunUntil(() => names("arkenplaylist").Length > 0 && names("ambiencepreset").Length > 0, 1500);

            Assert.Equal(new[] { "Tavern.rwpl" }, names("arkenplaylist"));
            Assert.Equal(new[] { "Storm.rwamb" }, names("ambiencepreset"));
        }

        // audio-29
        [Fact]
        public void SpaceLogsTheEmptyOfficialAmbiencePresets()
        {
            // The pack's folder with its meta (not marked official: no licence is at hand, and none is faked).
            FilesManager.SaveFile(new ArkenPackMeta("Belveto", "Quavobex"), FilePathLocation.ReturnPackPath("Quavobex", "Belveto") + "Belveto.rwmeta");
            DrasavoLibraryUpgrade.Initialize();
            string folder = FilesManager.GetBasePathForType("Belveto", "Quavobex", "ambience preset");
            AmbiencePreset full = new AmbiencePreset("Rainy");
            full.AddTrack(SaveSFX("Rain", 0.1f, "Rain 1"));
            FilesManager.SaveFile(full, folder + "Rainy.rwamb");
            FilesManager.SaveFile(new AmbiencePreset("Quiet"), folder + "Quiet.rwamb");
            System.Collections.Generic.List<string> log = new System.Collections.Generic.List<string>();
            Application.LogCallback keep = (text, trace, type) => log.Add(text);
            Application.logMessageReceived += keep;
            new GameObject("Check").AddComponent<ReturnEmptyAmbiences>();

            Input.SetKey(KeyCode.Space, true);
            EngineHost.RunFrame();
            Input.SetKey(KeyCode.Space, false);
            RunUntil(() => log.Contains("Complete!"), 30);
            Application.logMessageReceived -= keep;

            Assert.Single(log, l => l.StartsWith("Empty preset: Quiet"));
            Assert.DoesNotContain(log, l => l.Contains("Rainy"));
        }

        // PlaylistMenu in the main scene (audio-10)
        [Fact]
        public void MainScenePlaylistMenuCreatesAPlaylistAndOpensIt()
        {
            LoadMainScene();

            PlaylistMenu.instance.CreatePlaylist();
            Answer("Tavern");

            string path = FilePathLocation.ReturnPlaylistBasePath() + "Tavern.rwpl";
            Assert.Equal("Tavern", ((ArkenPlaylist)FilesManager.LoadFile(path)).Name);
            Assert.True(File.Exists(Path.ChangeExtension(path, ".rwmeta")));
            Assert.Equal("Tavern", PlaylistPanel.instance.playlistNameText.Text);
        }

        // audio-7
        [Fact]
        public void ReverbWindowSavesANamedPresetTheTrackKeepsAndItsSourcesPlayWith()
        {
            LoadMainScene();
            AmbiencePreset preset = new AmbiencePreset("Cave");
            preset.AddTrack(SaveSFX("Drip", 1f, "Drip 1"));
            string path = FilePathLocation.ReturnAmbiencePresetBasePath() + "Cave.rwamb";
            FilesManager.SaveFile(preset, path);
            AmbiencePanel.instance.Initialize(DrasavoLibraryUpgrade.GetContentForFilepath(path));
            EngineHost.RunFrames(3);
            FileSelection.IconSelected(AmbiencePanel.instance.holder.GetComponentInChildren<AmbienceTrackButton>().GetComponent<MultiSelectable>());
            RightClickButton2.TriggerButtonClickedExternal(new RightClickProperty("add effect", new ContentItem("", new System.Collections.Generic.KeyValuePair<string, DrasavoReverbPreset>("Reverb", new DrasavoReverbPreset("")))));
            EngineHost.RunFrames(2);

            Array.Find(AmbiencePanel.instance.holder.GetComponentsInChildren<AmbienceOptionButton>(), o => o.optionText.Text == "Reverb").Edit();
            ReverbWindowUI window = WindowManager.WindowObjectForName("Reverb Settings", "reverb settings").GetComponent<ReverbWindowUI>();
            window.CreatePreset();
            Answer("Hall");
            window.fileHolder.GetComponentInChildren<ReverbCustomPresetButton>().GetComponent<TextButton>().onClick.Invoke();
            window.dryLevelSlider.value = -500;
            UnityEngine.Object.Destroy(window.gameObject);
            EngineHost.RunFrame();

            DrasavoReverbPreset saved = Assert.Single((System.Collections.Generic.List<DrasavoReverbPreset>)FilesManager.LoadFile(FilePathLocation.ReturnPackPath() + "Audio/ReverbPresets.rwreverb"));
            Assert.Equal(("Hall", -500f), (saved.Name, saved._dryLevel));
            DrasavoReverbPreset kept = ((AmbiencePreset)FilesManager.LoadFile(path)).AllTracks[0].As<AmbienceTrack>().Reverb;
            Assert.Equal(("Hall", -500f), (kept.Name, kept._dryLevel));
            AmbiencePlayer.RemoveActiveAmbience(AmbiencePlayer.ActiveAmbiences[0], false);
            AmbiencePlayer.AddActiveAmbience(new ContentItem(path, FilesManager.LoadFile(path)));
            RunUntil(() => PlayingSources().Length > 0);
            Assert.Equal(-500f, Assert.Single(PlayingSources()).GetComponent<AudioReverbFilter>().dryLevel);
        }

        /// <summary>
        /// The sound service's stand-in on a free loopback port, with one accepted token and one soundset ("Tavern": a mood,
        /// an ambience element and a global one-shot); returns its data folder. The caller stops it with StopSoundService.
        /// </summary>
        System.Net.HttpListener StartSoundService(out string data)
        {
            data = Path.Combine(folder, "ServerData");
            string api = "https://www.syrinscape.com/online/frontend-api/";
            Directory.CreateDirectory(Path.Combine(data, "syrinscape", "moods"));
            Directory.CreateDirectory(Path.Combine(data, "syrinscape", "elements"));
            File.WriteAllText(Path.Combine(data, "syrinscape-tokens.txt"), "good-token\n");
            File.WriteAllText(Path.Combine(data, "syrinscape", "soundsets.json"), "[{\"name\":\"Tavern\",\"uuid\":\"u1\",\"url\":\"" + api + "soundsets/1/\",\"pk\":\"1\"}]");
            File.WriteAllText(Path.Combine(data, "syrinscape", "moods", "u1.json"), "[{\"name\":\"Bustling\",\"url\":\"" + api + "moods/5/\",\"pk\":\"5\"}]");
            File.WriteAllText(Path.Combine(data, "syrinscape", "elements", "u1.json"), "[{\"name\":\"Crowd\",\"url\":\"" + api + "elements/12/\",\"icon\":\"null\",\"element_type\":\"sfx\",\"pk\":\"12\"}]");
            File.WriteAllText(Path.Combine(data, "syrinscape", "global-elements.json"), "[{\"name\":\"Thunder\",\"url\":\"" + api + "global-elements/3/\",\"icon\":\"null\",\"element_type\":\"oneshot\",\"pk\":\"3\",\"soundset\":\"" + api + "soundsets/1/\"}]");
            System.Net.Sockets.TcpListener free = new System.Net.Sockets.TcpListener(System.Net.IPAddress.Loopback, 0);
            free.Start();
            int port = ((System.Net.IPEndPoint)free.LocalEndpoint).Port;
            free.Stop();
            Environment.SetEnvironmentVariable("ARKEN_WEB_BASE", "http://127.0.0.1:" + port);
            return Servers.Program.Serve(port, data);
        }

        static void StopSoundService(System.Net.HttpListener server)
        {
            server.Stop();
            Environment.SetEnvironmentVariable("ARKEN_WEB_BASE", Tests.WebBase.None);
            AccountManager.SetSyrinscapeToken("");
            AccountManager.SetSyrinscapeTokenValid(false);
        }

        // audio-24
        [Fact]
        public void SyrinscapeTokenIsCheckedWithTheServiceAndItsStatusShown()
        {
            System.Net.HttpListener server = StartSoundService(out string data);
            try
            {
                LoadMainScene();
                GameObject go = new GameObject("Syrinscape settings", typeof(RectTransform));
                go.SetActive(false);
                SyrinscapePanel panel = go.AddComponent<SyrinscapePanel>();
                panel.syrinscapeTokenField = go.AddComponent<TMPro.TMP_InputField>();
                panel.syrinscapeTokenStatus = new GameObject("Token status").AddComponent<DrasavoText>();
                panel.syrinscapePlayerStatus = new GameObject("Player status").AddComponent<DrasavoText>();
                panel.readyTextObj = new GameObject("Ready");
                go.SetActive(true);
                EngineHost.RunFrame();

                panel.SetSyrinscapeToken("wrong-token");
                Assert.Contains("CHECKING TOKEN", panel.syrinscapeTokenStatus.text);
                RunUntil(() => panel.syrinscapeTokenStatus.text == "Token Invalid", 1500);
                Assert.Equal("Token Invalid", panel.syrinscapeTokenStatus.text);

                panel.SetSyrinscapeToken("good-token");
                RunUntil(() => AccountManager.ValidSyrinscapeToken, 1500);
                Assert.Equal("Token valid", panel.syrinscapeTokenStatus.text);
                Assert.Equal("good-token", ConfigFileManager.GetVariable("SyrinscapeToken", ""));
                Assert.Equal("Online Player not running", panel.syrinscapePlayerStatus.text);
                Assert.False(panel.readyTextObj.activeSelf);
            }
            finally { StopSoundService(server); }
        }

        // audio-25
        [Fact]
        public void SyrinscapeSoundsetsComeFromTheServiceAndAnElementPlaysAndSetsItsVolumeThere()
        {
            System.Net.HttpListener server = StartSoundService(out string data);
            try
            {
                LoadMainScene();
                GameObject content = new GameObject("Pack content", typeof(RectTransform));
                SyrinscapeUIManager ui = new GameObject("Syrinscape", typeof(RectTransform)).AddComponent<SyrinscapeUIManager>();
                ui.transform.SetParent(content.transform, false);
                new GameObject("Next section", typeof(RectTransform)).transform.SetParent(content.transform, false);
                ui.packContentPanel = content.transform;
                ui.elementButtonCanvas = new GameObject("Elements", typeof(RectTransform)).transform;
                ui.musicPanel = new GameObject("Music", typeof(RectTransform)).transform;
                ui.ambientPanel = new GameObject("Ambient", typeof(RectTransform)).transform;
                ui.tracksPanel = new GameObject("Tracks", typeof(RectTransform)).transform;
                ui.sender = SyrinscapeSender.instance;

                AccountManager.SetSyrinscapeToken("good-token");
                RunUntil(() => SyrinscapeManager.AllSoundsets?.Count == 1 && SyrinscapeManager.AllSoundsets[0].Moods.Count == 1
                    && SyrinscapeManager.AllSoundsets[0].Elements.Count == 1 && SyrinscapeManager.AllSoundsets[0].GlobalElements.Count == 1, 1500);
                ui.SyrinscapeOpened();
                SyrinscapeSoundsetButton soundset = Assert.Single(content.GetComponentsInChildren<SyrinscapeSoundsetButton>());
                Assert.Equal("Tavern", soundset.myText.text);
                soundset.GetComponent<Button>().onClick.Invoke();
                EngineHost.RunFrame();

                Assert.Equal("Bustling", Assert.Single(content.GetComponentsInChildren<SyrinscapeMoodButton>()).myText.text);
                Assert.Equal("Thunder", Assert.Single(ui.elementButtonCanvas.GetComponentsInChildren<SyrinscapeElementButton>()).myText.text);
                SyrinscapeAmbienceButton crowd = Assert.Single(ui.ambientPanel.GetComponentsInChildren<SyrinscapeAmbienceButton>());
                crowd.GetComponent<Button>().onClick.Invoke();
                crowd.volumeSlider.value = 0.5f;
                string log = Path.Combine(data, "posted", "syrinscape.log");
                RunUntil(() => File.Exists(log) && File.ReadAllLines(log).Length == 2, 1500);

                string[] requests = File.ReadAllLines(log);
                Assert.Single(requests, l => l.EndsWith("request=GET%20elements%2F12%2Fplay"));
                Assert.Single(requests, l => l.EndsWith("current_volume=0.5&request=POST%20elements%2F12%2Fset_current_volume"));
            }
            finally { StopSoundService(server); }
        }

        // audio-4
        [Fact]
        public void AmbiencePresetRowCopiesItsTurnOnLinkAndRenamesThePreset()
        {
            LoadMainScene();
            AmbienceMenu.instance.CreateAmbiencePreset();
            Answer("Storm");
            Action<string> choose = label =>
            {
                DrasavoFileButton row = Assert.Single(AmbienceMenu.instance.folderArea.GetComponentsInChildren<DrasavoFileButton>());
                UnityEngine.EventSystems.ExecuteEvents.Execute(row.gameObject, new UnityEngine.EventSystems.PointerEventData(UnityEngine.EventSystems.EventSystem.current) { button = UnityEngine.EventSystems.PointerEventData.InputButton.Right }, UnityEngine.EventSystems.ExecuteEvents.pointerClickHandler);
                EngineHost.RunFrame();
                RightClickButton2 button = Array.Find(UnityEngine.Object.FindObjectOfType<RightClickMenu2>().buttonList.GetComponentsInChildren<RightClickButton2>(), b => b.GetComponent<TextButton>().Text == label);
                UnityEngine.EventSystems.ExecuteEvents.Execute(button.gameObject, new UnityEngine.EventSystems.PointerEventData(UnityEngine.EventSystems.EventSystem.current) { button = UnityEngine.EventSystems.PointerEventData.InputButton.Left }, UnityEngine.EventSystems.ExecuteEvents.pointerClickHandler);
                EngineHost.RunFrames(2);
            };

            choose("Copy URI string (Turn on)");
            Assert.Equal("QuavobexMT:AMBON|MyAssets/AmbiencePresets/Storm.rwmeta", GUIUtility.systemCopyBuffer);
            choose("Rename");
            Answer("Downpour");

            string folder = FilePathLocation.ReturnAmbiencePresetBasePath();
            Assert.Equal(new[] { "Downpour.rwamb", "Downpour.rwmeta" }, Array.ConvertAll(Directory.GetFiles(folder), Path.GetFileName).OrderBy(f => f).ToArray());
        }

        // audio-26
        [Fact]
        public void LegacySongsAndEffectsAreUpgradedIntoTheAudioFolderWithTheirMetas()
        {
            LoadMainScene();
            Song song = new Song("", "Old Tune", "");
            song.AddTrack("Main", "Main.wav", Wav(0.1f));
            FilesManager.SaveFile(song, FilePathLocation.ReturnSongPath("", "") + "Old Tune.rwfile");
            SoundEffect door = new SoundEffect("Door", "", "");
            door.AddTrack("Creak", "Creak.wav", Wav(0.1f));
            FilesManager.SaveFile(door, FilePathLocation.ReturnSFXPath("", "") + "Door.rwfile");

            AudioUpgrade.UpgradeAudio();
            RunUntil(() => UnityEngine.Object.FindObjectOfType<AlertPrompt>() != null);

            DrasavoAudio tune = (DrasavoAudio)FilesManager.LoadFile(FilePathLocation.ReturnNewSongPath("", "") + "Old Tune.rwfile");
            DrasavoAudio creak = (DrasavoAudio)FilesManager.LoadFile(FilePathLocation.ReturnNewSFXPath("", "") + "Door.rwfile");
            Assert.Equal((true, "Main"), (tune.IsSong, Assert.Single(tune.GetTrackNames())));
            Assert.Equal((false, "Creak"), (creak.IsSong, Assert.Single(creak.GetTrackNames())));
            Assert.Equal("Old Tune", ((ArkenAudioMeta)FilesManager.LoadFile(FilePathLocation.ReturnNewSongPath("", "") + "Old Tune.rwmeta")).Name);
            Assert.True(File.Exists(FilePathLocation.ReturnSongPath("", "") + "Old Tune.rwfile"));
        }

        // audio-8
        [Fact]
        public void SoundLinkedToASelectedMapObjectBecomesItsGeneratedAmbience()
        {
            LoadMainScene();
            // What the start's EverythingManager sets up for the map editor.
            TileManager.Initialize();
            SelectedContentManager.Initialize();
            ContentEditingManager.Initialize();
            MapManagerUpgrade.instance.NewMapPublic();
            EngineHost.RunFrames(2);
            DrasavoTilePresetBase crate = new DrasavoTilePresetBase("Crate", "", "", DrasavoTile.TileType.Object);
            crate.SetUID(42);
            SelectedContentManager.AddSelectedContent(crate);
            // The map panel's ambience section, as the object options panel holds it.
            GameObject go = new GameObject("Ambience options", typeof(RectTransform));
            go.SetActive(false);
            CustomiseAmbiencePanel panel = go.AddComponent<CustomiseAmbiencePanel>();
            panel.mapAmbienceVolumeWarning = new GameObject("Warning");
            panel.ambienceActiveToggle = new GameObject("Active").AddComponent<ArkenCheckbox>();
            panel.playWhileHidden = new GameObject("Hidden").AddComponent<ArkenCheckbox>();
            panel.playOnAllLevels = new GameObject("All levels").AddComponent<ArkenCheckbox>();
            panel.innerRadius = new GameObject("Radius").AddComponent<DrasavoSlider>();
            panel.falloffRadius = new GameObject("Falloff").AddComponent<DrasavoSlider>();
            panel.volume = new GameObject("Volume").AddComponent<DrasavoSlider>();
            panel.activeTimeMin = new GameObject("From").AddComponent<DrasavoSlider>();
            panel.activeTimeMax = new GameObject("To").AddComponent<DrasavoSlider>();
            panel.dropAmbienceBox = new GameObject("Drop").AddComponent<ArkenDropContentBox>();
            panel.dropAmbienceBox.myText = panel.dropAmbienceBox.gameObject.AddComponent<DrasavoText>();
            panel.dropAmbienceBox.dropBoxImg = new GameObject("Box").AddComponent<DrasavoUIImage>();
            panel.ambienceSetButtons = new System.Collections.Generic.List<GameObject> { new GameObject("Clear") };
            go.SetActive(true);

            panel.SetAmbience(SaveSFX("Water", 1f, "Water 1"));
            panel.volume.value = 0.3f;

            string generated = FilePathLocation.ReturnAmbiencePresetBasePath() + "Generated/" + Utilities.AllowableFilenameString(MapManagerUpgrade.CurrentMap.Name) + "/" + crate.UID + "-Water";
            Assert.Equal("Water", ((AmbiencePreset)FilesManager.LoadFile(generated + ".rwamb")).AllTracks[0].As<AmbienceTrack>().Name);
            Assert.True(File.Exists(generated + ".rwmeta"));
            Assert.True(crate.Ambience.Active);
            Assert.Equal(generated + ".rwamb", FilePathLocation.dataPath + crate.Ambience.Path);
            Assert.Equal(0.3f, crate.Ambience.Volume);
            Assert.Equal("Water", panel.dropAmbienceBox.myText.Text);
        }
    }
}
