/*
 * Tests the Toolkit's audio features end to end. Each test saves real audio files into its own
 * data folder and often runs the start until the main scene is up. It then clicks, drags and types
 * through the Audio tab and the settings menus, and checks the players, the mixer levels and the
 * files written back. The helpers at the bottom send pointer events straight to UI objects and
 * step the engine with EngineHost, so each action is followed by a few frames before the next
 * check. The constructor and Dispose clear static subscriptions and fields that a start or an
 * earlier test left behind. Waits go through RunUntil, which gives up without failing, so the
 * assertion after it reports any timeout.
 */
using System;
using System.IO;
using System.Linq;
using UnityEngine;
using UnityEngine.Audio;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using Xunit;

namespace Tests.Arken.Audio
{
    /// <summary>
    /// Music and ambience jobs through the project's own players: real WAV bytes kept in .rwfile, frames run by the engine
    /// host, each test in a fresh data folder.
    /// </summary>
    public class AudioTests : Tests.Arken.Core.ToolkitFolder, IDisposable
    {
        /// <summary>
        /// Builds the folder state a start would find, before any test body saves files into it.
        /// </summary>
        public AudioTests()
        {
            // What the Launcher's launch leaves, the data folder set as the start sets it, so files saved before the start are found.
            LauncherFiles();
            // SetPaths runs before the library upgrade and the index are initialized, so both work
            // on the folder named by the config's datapath entry.
            FilePathLocation.SetPaths(ConfigFileManager.GetVariable("datapath"));
            DrasavoLibraryUpgrade.Initialize();
            DrasavoIndex.Initialize();
            // Handlers that another test class's start left on the static events are removed
            // before this test's player can subscribe its own.
            DropMusicPlayerMenuHandlers();
        }

        /// <summary>
        /// Undoes the static subscriptions a test may have made, then calls the folder cleanup.
        /// Each MusicCommand removal takes off one subscription of the matching MusicPlayer method.
        /// </summary>
        void IDisposable.Dispose()
        {
            // The player's Initialize subscribes to the transport each time; a test's subscriptions go with it.
            MusicCommand.OnNextSong -= MusicPlayer.MoveToNextSong;
            MusicCommand.OnPrevSong -= MusicPlayer.MoveToPrevSong;
            MusicCommand.OnShuffle -= MusicPlayer.ToggleShuffle;
            MusicCommand.OnRepeat -= MusicPlayer.ToggleRepeat;
            DropMusicPlayerMenuHandlers();
            // Setting the static delegate field to null through reflection drops every subscriber
            // of the pack-change event at once, whoever added them.
            typeof(DrasavoLibraryUpgrade).GetField("OnEnabledPacksChanged", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Static).SetValue(null, null);
            // A simple-name call cannot reach this explicit interface method, so Dispose() here
            // resolves to the inherited Dispose, which runs after the statics are cleared.
            Dispose();
        }

        /// <summary>
        /// The player's hotkey and menu handlers, static and subscribed by each Initialize (this class's and the Toolkit
        /// start's in other test classes), all taken off so each test's player answers a menu entry once.
        /// </summary>
        static void DropMusicPlayerMenuHandlers()
        {
            // Each entry pairs a static event with the private static MusicPlayer method
            // subscribed to it: the hotkey event with ProcessHotkey, and the right-click menu
            // event with ProcessRightClick.
            foreach (var (source, name, handler) in new[] { (typeof(InputManager), "OnHotkeyPressed", "ProcessHotkey"), (typeof(RightClickButton2), "OnButtonPressed", "ProcessRightClick") })
            {
                // Type.GetEvent by name finds public events only, so both events must be public on
                // their types for this lookup to succeed.
                System.Reflection.EventInfo e = source.GetEvent(name);
                // A delegate built from the same static method compares equal to the subscribed
                // one, which lets RemoveEventHandler match it. The target passed below is null
                // because both the event and the method are static.
                Delegate d = Delegate.CreateDelegate(e.EventHandlerType, typeof(MusicPlayer).GetMethod(handler, System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Static));
                // Each Initialize adds one more copy of the handler, so the removal is repeated.
                // Twenty passes take off up to twenty copies.
                for (int i = 0; i < 20; i++) e.RemoveEventHandler(null, d);
            }
        }

        /// <summary>A mono 16-bit WAV of the given length: a 440 Hz tone.</summary>
        internal static byte[] Wav(float seconds, int rate = 8000)
        {
            // The sample count is truncated. For example, 0.25 s at 8000 Hz gives 2000 samples,
            // which is 4000 data bytes at two bytes per sample.
            int n = (int)(seconds * rate);
            MemoryStream ms = new MemoryStream();
            BinaryWriter w = new BinaryWriter(ms);
            // The RIFF size is the file length minus eight: the 36 header bytes after it plus the
            // data. For 0.25 s that is 36 + 4000 = 4036, in a 4044-byte file. A char[] is written
            // without the length prefix that BinaryWriter puts before a string, which is why
            // ToCharArray is used.
            w.Write("RIFF".ToCharArray()); w.Write(36 + n * 2); w.Write("WAVE".ToCharArray());
            // This is the fmt chunk: size 16, PCM format 1, one channel, the sample rate, a byte
            // rate of rate × 2 for one 16-bit channel, a block align of 2 and 16 bits per sample.
            // The int and short overloads fix each field at four or two little-endian bytes.
            w.Write("fmt ".ToCharArray()); w.Write(16); w.Write((short)1); w.Write((short)1); w.Write(rate); w.Write(rate * 2); w.Write((short)2); w.Write((short)16);
            // The data chunk size is n × 2 bytes, matching the samples written below.
            w.Write("data".ToCharArray()); w.Write(n * 2);
            // Each sample is a 440 Hz sine scaled to ±8000, about a quarter of the 16-bit range.
            // The audio is clearly non-silent without reaching the limits of the range.
            for (int i = 0; i < n; i++) w.Write((short)(Math.Sin(2 * Math.PI * 440 * i / rate) * 8000));
            return ms.ToArray();
        }

        /// <summary>A song as the library keeps one: the audio in .rwfile, its meta in .rwmeta beside it.</summary>
        static ContentItem SaveSong(string name, float seconds, params string[] stems)
        {
            // The fourth argument is true here and false in SaveSFX. With the folder, it is what
            // separates a song from a sound effect in these helpers.
            DrasavoAudio audio = new DrasavoAudio(name, "", "", true);
            // Every stem gets its own WAV of the same length, named after the stem, so all stems
            // of one song run equally long.
            foreach (string stem in stems) audio.AddTrack(stem, stem + ".wav", Wav(seconds));
            audio.SetDuration(seconds);
            // The returned ContentItem and any playlist that adds it point at the .rwmeta, while
            // the audio bytes sit in the .rwfile of the same name beside it.
            string meta = FilePathLocation.ReturnNewSongPath() + name + ".rwmeta";
            FilesManager.SaveFile(audio, Path.ChangeExtension(meta, ".rwfile"));
            // The meta is built from the finished audio object, so it is made after the tracks and
            // the duration are set.
            ArkenAudioMeta audioMeta = new ArkenAudioMeta(audio);
            FilesManager.SaveFile(audioMeta, meta);
            return new ContentItem(meta, audioMeta);
        }

        /// <summary>A sound effect with one variant per name, as the library keeps it.</summary>
        internal static ContentItem SaveSFX(string name, float seconds, params string[] variants)
        {
            // One sound effect holds all its variants as tracks of a single audio object, each
            // with a WAV of the same length.
            DrasavoAudio audio = new DrasavoAudio(name, "", "", false);
            foreach (string v in variants) audio.AddTrack(v, v + ".wav", Wav(seconds));
            return SaveSFX(audio);
        }

        /// <summary>
        /// Saves an audio object that is already built, for tests whose variants differ in length
        /// or come from files. It goes under the new SFX path, like the variant-list form above.
        /// </summary>
        static ContentItem SaveSFX(DrasavoAudio audio)
        {
            string name = audio.Name;
            // The file names come from the audio's Name, not from the caller.
            string meta = FilePathLocation.ReturnNewSFXPath() + name + ".rwmeta";
            FilesManager.SaveFile(audio, Path.ChangeExtension(meta, ".rwfile"));
            ArkenAudioMeta audioMeta = new ArkenAudioMeta(audio);
            FilesManager.SaveFile(audioMeta, meta);
            return new ContentItem(meta, audioMeta);
        }

        /// <summary>The Toolkit's start behind the gate, run until its main scene is up (the config as the test left it).</summary>
        void LoadMainScene()
        {
            // The scene table is registered before the first LoadScene, so PreScene and the scenes
            // after it can be found by name.
            StartLauncherProcess();
            ToolkitScenes.Register();
            UnityEngine.SceneManagement.SceneManager.LoadScene("PreScene");
            // The start may take up to 3000 frames to reach MainMenu2. Three more frames then run
            // before the test looks up objects in the scene.
            RunUntilScene("MainMenu2", 3000);
            EngineHost.RunFrames(3);
        }

        static void Answer(string text)
        {
            // The prompt is found by type, so this answers whichever text prompt is open after a
            // button that opens one was clicked.
            TextEntryPrompt prompt = UnityEngine.Object.FindObjectOfType<TextEntryPrompt>();
            Type(prompt.textInput, text);
            Click(prompt.confirmButton.gameObject);
            // Five frames pass after the confirm click, so the confirm's effects are in place
            // before the caller checks them.
            EngineHost.RunFrames(5);
        }

        static AudioSource[] PlayingSources()
        {
            // Only sources whose isPlaying is true count, so the result drops to zero when
            // playback ends, even if the source objects remain.
            return Array.FindAll(UnityEngine.Object.FindObjectsOfType<AudioSource>(), s => s.isPlaying);
        }

        /// <summary>
        /// Returns once done() is true, or after maxFrames frames without failing. done() is
        /// checked before each frame, so a condition that is already true runs no frame.
        /// </summary>
        static void RunUntil(Func<bool> done, int maxFrames = 600)
        {
            // Loads read files through requests that finish off the frame loop, so frames are spaced out a little.
            for (int i = 0; i < maxFrames && !done(); i++) { EngineHost.RunFrame(); System.Threading.Thread.Sleep(2); }
        }

        /// <summary>
        /// Round-trips a playlist through FilesManager without starting the main scene. It checks
        /// that the song order, one stem volume that was set and one left untouched all survive,
        /// and that a row prefab shows the loaded song.
        /// </summary>
        [Fact]
        public void PlaylistSavedAndLoadedKeepsSongsOrderAndStemVolumes()
        {
            ContentItem a = SaveSong("Alpha", 0.5f, "Drums", "Strings");
            ContentItem b = SaveSong("Beta", 0.5f, "Main");
            ArkenPlaylist playlist = new ArkenPlaylist("Tavern");
            playlist.AddSong(a);
            // AddSong returns the added song's ContentItem, whose MusicTrackInfo takes the volume.
            // Only Beta's Main stem is changed.
            playlist.AddSong(b).As<MusicTrackInfo>().SetTrackVolume("Main", 0.3f);
            string path = FilePathLocation.ReturnPlaylistBasePath() + "Tavern.rwpl";
            Assert.True(FilesManager.SaveFile(playlist, path));

            ArkenPlaylist loaded = FilesManager.LoadFile(path) as ArkenPlaylist;

            Assert.Equal(playlist, loaded);
            Assert.Equal(new[] { "Alpha", "Beta" }, loaded.Songs.ConvertAll(s => s.As<MusicTrackInfo>().Name));
            // Strings was never given a volume, so 0.8 is the value a loaded song reports for a
            // stem left untouched.
            Assert.Equal(0.8f, loaded.Songs[0].As<MusicTrackInfo>().GetTrackVolume("Strings"));
            Assert.Equal(0.3f, loaded.Songs[1].As<MusicTrackInfo>().GetTrackVolume("Main"));
            // The playlist panel shows each song as a row of the view.
            GameObject row = (GameObject)UnityEngine.Object.Instantiate(Resources.Load("Prefabs/UI/Files/Music/MusicTrackInfoButton"));
            row.GetComponent<PlaylistSongButton>().Initialize(loaded.Songs[1], 1);
            Assert.Equal("Beta", row.GetComponent<DrasavoTextImageButton>().Text);
            // Initialize was given index 1 and the order text reads 2, so rows show their
            // positions counted from one.
            Assert.Equal("2", row.GetComponent<PlaylistSongButton>().orderText.text);
        }

        /// <summary>
        /// Both 2-second stems of one song must load and play. Their playback times are then
        /// compared to show that they started together and advance with the frames.
        /// </summary>
        [Fact]
        public void PlayingAPlaylistStartsEveryStemTogetherAndTimeAdvances()
        {
            LoadMainScene();
            SavePlaylist("Tavern", SaveSong("Alpha", 2f, "Drums", "Strings"));
            Transform audio = AudioTab();
            OpenPlaylist(audio, "Tavern");

            Click(At(audio, "PlaylistPanel/Play"));
            RunUntil(() => MusicPlayer.SongIsPlaying);

            Assert.True(MusicPlayer.SongIsPlaying);
            MusicTrackSound[] stems = UnityEngine.Object.FindObjectsOfType<MusicTrackSound>();
            Assert.Equal(2, stems.Length);
            Assert.All(stems, s => Assert.Equal(2f, s.src.clip.length, 2));
            // The first stem's time is taken as the reference before thirty frames run.
            float start = stems[0].src.time;
            EngineHost.RunFrames(30);
            // An advance of 0.4 to 0.6 s over thirty frames holds when each engine frame moves
            // playback on by about a sixtieth of a second.
            Assert.InRange(stems[0].src.time - start, 0.4f, 0.6f);
            // The two stems agree to three decimals, so they started on the same frame and advance
            // in step.
            Assert.Equal(stems[0].src.time, stems[1].src.time, 3);
        }

        /// <summary>
        /// The track belongs to a pack that was never installed in this data folder. The preset
        /// must become active, but no AmbientSound may be made and nothing may play within 60
        /// frames.
        /// </summary>
        [Fact]
        public void AmbienceTrackOfAPackNotInstalledStaysSilent()
        {
            LoadMainScene();
            ContentItem rain = SaveSFX("Rain", 1f, "Rain 1");
            // The pack and creator are set on the in-memory meta after SaveSFX has already written
            // its file, so only the preset built from this ContentItem carries them.
            rain.As<ArkenAudioMeta>().SetPack("Forest");
            rain.As<ArkenAudioMeta>().SetCreator("Ann");
            AmbiencePreset preset = new AmbiencePreset("Woods");
            preset.AddTrack(rain);

            // The preset is never saved. The ContentItem only names a path in the presets folder,
            // and the player is given the preset held in memory.
            AmbiencePlayer.AddActiveAmbience(new ContentItem(FilePathLocation.ReturnAmbiencePresetBasePath() + "Woods.rwamb", preset));
            RunUntil(() => PlayingSources().Length > 0, 60);

            Assert.Single(AmbiencePlayer.ActiveAmbiences);
            Assert.Empty(UnityEngine.Object.FindObjectsOfType<AmbientSound>());
            Assert.Empty(PlayingSources());
        }
    

        [Fact]
        public void ChannelSliderSetsTheMixerInDecibelsSavesTheLevelAndMutes()
        {
            // The SFX level is set in config before the start, so the start is what applies it to
            // the mixer. 0.5 becomes -6.02 dB, which is 20·log10(0.5).
            ConfigFileManager.SetConfigVariable("SoundscapeSFXVolume", 0.5f);
            LoadMainScene();
            MixerReference.instance.mixer.GetFloat("SFXVolume", out float sfx);
            Assert.Equal(-6.02f, sfx, 2);
            Transform audio = AudioTab();
            Slider slider = At(audio, "Mixer/SongVolume").GetComponent<Slider>();
            AudioMixer mixer = MixerReference.instance.mixer;

            // Sliding the song channel to 0.5 gives the same -6.02 dB on SongVolume and saves 0.5
            // under SoundscapeSongVolume.
            Slide(slider, 0.5f);
            mixer.GetFloat("SongVolume", out float db);
            Assert.Equal(-6.02f, db, 2);
            Assert.Equal(0.5f, ConfigFileManager.GetVariable("SoundscapeSongVolume", 1f));

            // The first press of the volume button mutes the channel at -80 dB or lower.
            Click(At(audio, "Mixer/SongVolume/VolumeButton"));
            mixer.GetFloat("SongVolume", out db);
            Assert.True(db <= -80f);
            // The second press restores both the slider's 0.5 and its -6.02 dB, so the level from
            // before the mute comes back rather than a default.
            Click(At(audio, "Mixer/SongVolume/VolumeButton"));
            Assert.Equal(0.5f, slider.value);
            mixer.GetFloat("SongVolume", out db);
            Assert.Equal(-6.02f, db, 2);

            // The ambience mute switches between -80 dB and 0 dB, which is 20·log10(1), the level
            // of a full channel.
            Click(At(audio, "Mixer/MuteAmbience"));
            mixer.GetFloat("AmbientVolume", out db);
            Assert.Equal(-80f, db);
            Click(At(audio, "Mixer/MuteAmbience"));
            mixer.GetFloat("AmbientVolume", out db);
            Assert.Equal(0f, db);
        }

        [Fact]
        public void TransportMovesToTheNextSongAndStopEndsPlayback()
        {
            LoadMainScene();
            // Two single-stem songs are saved in order. Next must leave only Beta's stem objects
            // loaded.
            SavePlaylist("Tavern", SaveSong("Alpha", 2f, "Main"), SaveSong("Beta", 2f, "Main"));
            Transform audio = AudioTab();
            OpenPlaylist(audio, "Tavern");
            Click(At(audio, "PlaylistPanel/Play"));
            RunUntil(() => MusicPlayer.SongIsPlaying);

            Click(At(audio, "PlaylistPanel/Playbar/Next"));
            // TrueForAll is true on an empty array, so onlyBeta alone would already pass in the
            // gap after Alpha's stems go and before Beta's arrive. The wait below therefore also
            // requires a song to be playing.
            Func<bool> onlyBeta = () => Array.TrueForAll(UnityEngine.Object.FindObjectsOfType<MusicTrackSound>(), t => t.name.Contains("Beta"));
            RunUntil(() => onlyBeta() && MusicPlayer.SongIsPlaying);

            Assert.True(onlyBeta());
            Assert.True(MusicPlayer.SongIsPlaying);
            // The end of playback is waited for over up to 300 frames instead of being checked
            // right after the click.
            Click(At(audio, "PlaylistPanel/Playbar/Stop"));
            RunUntil(() => !MusicPlayer.SongIsPlaying, 300);
            Assert.False(MusicPlayer.SongIsPlaying);
        }

        // A playlist played before any effect, as in a fresh process, shows its song and seeks
        [Fact]
        public void SeekBarDraggedAndReleasedMovesThePlayingSong()
        {
            // Nulling the two static tables leaves the once-off effect player as it is before it
            // plays any effect in the process.
            foreach (string table in new[] { "playingTracks", "playingObjects" })
                typeof(OnceOffSFXPlay).GetField(table, System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Static).SetValue(null, null);
            LoadMainScene();
            SavePlaylist("Tavern", SaveSong("Alpha", 8f, "Drums", "Strings"));
            Transform audio = AudioTab();
            // The tab left and opened again, as a user would: the playlist menu now answers a song change after the lit button does.
            Click(UnityEngine.Object.FindObjectOfType<CartographerTierMenuActivation>().t1Notes.gameObject);
            // AudioTab clicks the tab's button again and returns its panel, which the rest of the
            // test then uses.
            audio = AudioTab();
            OpenPlaylist(audio, "Tavern");
            Click(At(audio, "PlaylistPanel/Play"));
            RunUntil(() => MusicPlayer.SongIsPlaying);
            Slider seek = At(audio, "PlaylistPanel/Playbar/Seek").GetComponent<Slider>();
            // The seek bar's maxValue is waited for until it is above zero, so the slide has a
            // range to move in once the song's length is known.
            RunUntil(() => seek.maxValue > 0, 30);

            // Slide presses, sets 3 s and releases, so the seek goes through the release path that
            // a user's drag takes.
            Slide(seek, 3f);

            Assert.Contains("Alpha", At(audio, "PlaylistPanel/Playbar/CurrentlyPlaying").GetComponent<DrasavoText>().Text);
            // Every stem must land between 2.9 and 3.2 s: the seek target plus a little for the
            // frame that Slide runs after the release.
            Assert.All(UnityEngine.Object.FindObjectsOfType<MusicTrackSound>(), t => Assert.InRange(t.src.time, 2.9f, 3.2f));
        }

        [Fact]
        public void PackInstallRepointsOwnAudioIntoThePackAndLeavesOtherPacksAudio()
        {
            ArkenPlaylist playlist = new ArkenPlaylist("Tavern");
            playlist.AddSong(SaveSong("Alpha", 0.1f, "Main"));
            // Beta is given a path that already lies in another pack's folder, through the
            // ContentItem that AddSong returned.
            playlist.AddSong(SaveSong("Beta", 0.1f, "Main")).SetFilePath("Packs/Belveto/Audio/Songs/Beta.rwmeta");
            AmbiencePreset preset = new AmbiencePreset("Storm");
            preset.AddTrack(SaveSFX("Rain", 0.1f, "Rain 1"));

            playlist.SetCreator("Ann");
            playlist.SetPack("Forest");
            // UpdatePaths rewrites each item's path from the creator and pack just set. The
            // expected paths show the pack folder named by creator and pack joined, and for the
            // Core pack by the pack name alone.
            playlist.UpdatePaths();
            preset.SetCreator("Quavobex");
            preset.SetPack("Core");
            preset.UpdatePaths();

            // Alpha moves into the new pack's Songs folder, both in its ContentItem and in its
            // MusicTrackInfo.
            Assert.Equal("Packs/AnnForest/Audio/Songs/Alpha.rwmeta", playlist.Songs[0].FilePath);
            Assert.Equal("Packs/AnnForest/Audio/Songs/Alpha.rwmeta", playlist.Songs[0].As<MusicTrackInfo>().Path);
            // Beta keeps the path into the other pack, so only items outside any pack are moved.
            Assert.Equal("Packs/Belveto/Audio/Songs/Beta.rwmeta", playlist.Songs[1].FilePath);
            // The preset's Rain track moves into Core's SFX folder.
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
            // Each preset is saved to the presets folder first, so the mix refers to presets that
            // exist on disk.
            foreach (AmbiencePreset p in new[] { rain, wind })
            {
                string path = FilePathLocation.ReturnAmbiencePresetBasePath() + p.Name + ".rwamb";
                FilesManager.SaveFile(p, path);
                mix.AddAmbiencePreset(new ContentItem(path, p));
            }
            // The mix is written in the old .rwmix form under a Mixes folder in MyAssets before
            // the start runs. The start is what converts it.
            string mixPath = FilePathLocation.dataPath + "MyAssets/Mixes/Storm.rwmix";
            FilesManager.SaveFile(mix, mixPath);

            LoadMainScene();

            // After the start the .rwmix is gone, and a .rwamb of the same name holds the tracks
            // of each preset in the mix's order: Rain's first, then Wind's two.
            Assert.False(File.Exists(mixPath));
            AmbiencePreset converted = FilesManager.LoadFile(Path.ChangeExtension(mixPath, ".rwamb")) as AmbiencePreset;
            Assert.Equal("Storm", converted.Name);
            Assert.Equal(new[] { "Rain", "Wind", "Howl" }, converted.AllTracks.ConvertAll(t => t.As<AmbienceTrack>().Name));
        }

        // A mix whose preset is gone is left as it is, and the mixes after it are still converted.
        [Fact]
        public void MixWithAMissingPresetStaysAndTheNextMixIsStillConverted()
        {
            // Only Rain is saved. Gone is referred to by its path but never written, which is what
            // keeps the Old mix from converting.
            AmbiencePreset rain = new AmbiencePreset("Rain");
            rain.AddTrack(SaveSFX("Rain", 0.1f, "Rain 1"));
            string rainPath = FilePathLocation.ReturnAmbiencePresetBasePath() + "Rain.rwamb";
            FilesManager.SaveFile(rain, rainPath);
            AmbienceMix old = new AmbienceMix("Old");
            // The Gone preset exists only in memory, inside the ContentItem the Old mix keeps.
            old.AddAmbiencePreset(new ContentItem(FilePathLocation.ReturnAmbiencePresetBasePath() + "Gone.rwamb", new AmbiencePreset("Gone")));
            AmbienceMix storm = new AmbienceMix("Storm");
            storm.AddAmbiencePreset(new ContentItem(rainPath, rain));
            // The mixes straight under MyAssets are converted before those of its folders.
            string oldPath = FilePathLocation.dataPath + "MyAssets/Old.rwmix", stormPath = FilePathLocation.dataPath + "MyAssets/Mixes/Storm.rwmix";
            // Old sits straight under MyAssets and Storm one folder down, so Old is handled before
            // Storm.
            FilesManager.SaveFile(old, oldPath);
            FilesManager.SaveFile(storm, stormPath);

            LoadMainScene();

            // Old stays on disk, and Storm, handled after it, still becomes a .rwamb holding Rain.
            // The run goes on past the mix that failed.
            Assert.True(File.Exists(oldPath));
            Assert.False(File.Exists(stormPath));
            Assert.Equal(new[] { "Rain" }, ((AmbiencePreset)FilesManager.LoadFile(Path.ChangeExtension(stormPath, ".rwamb"))).AllTracks.ConvertAll(t => t.As<AmbienceTrack>().Name));
        }

        [Fact]
        public void AmbienceFadeSettingIsSavedCappedAtFiveSecondsAndIgnoresText()
        {
            LoadMainScene();
            // OpenMenu opens the audio settings by entry name. The panel it returns holds the
            // soundscape settings group and the volume sliders used below.
            Transform settings = OpenMenu("Menu - Settings - Audio", m => m.t2SettingsAudio);
            TMPro.TMP_InputField fade = At(settings, "SoundscapesSettings/AmbienceFade").GetComponent<TMPro.TMP_InputField>();

            // Typing 3 takes effect on the player and is saved to config at the end of the edit.
            Type(fade, "3");
            Assert.Equal(3f, AmbiencePlayer.CrossfadeTime);
            Assert.Equal(3f, ConfigFileManager.GetVariable("AmbienceCrossfadeTime", 0f));

            // 9 is above the five-second cap: the field is rewritten to 5, and the player's
            // crossfade time is checked to still be the earlier 3. Text that is not a number
            // changes nothing.
            Type(fade, "9");
            Assert.Equal("5", fade.text);
            Assert.Equal(3f, AmbiencePlayer.CrossfadeTime);
            Type(fade, "soon");
            Assert.Equal(3f, AmbiencePlayer.CrossfadeTime);

            // The toggle is clicked once, and whichever state it lands in, the player flag and the
            // saved entry must match it. The default passed to GetVariable is the opposite state,
            // so a missing entry fails the check.
            Toggle stopFades = At(settings, "SoundscapesSettings/MusicStopFadesOut").GetComponent<Toggle>();
            Click(stopFades.gameObject);
            Assert.Equal(stopFades.isOn, MusicPlayer.StopButtonFadesOut);
            Assert.Equal(stopFades.isOn, ConfigFileManager.GetVariable("MusicStopButtonFadesOut", !stopFades.isOn));
            // The default ambience volume slider writes the config entry and the player's static
            // field together.
            Slide(At(settings, "DefaultAmbienceVolume").GetComponent<Slider>(), 0.7f);
            Assert.Equal(0.7f, ConfigFileManager.GetVariable("DefaultAmbienceVolume", 0f));
            Assert.Equal(0.7f, AmbiencePlayer._defaultAmbienceVolume);
        }

        [Fact]
        public void UISoundPansByScreenPositionAtTheUIVolumeAndRespectsSwitchedOffSounds()
        {
            LoadMainScene();
            UISoundManager ui = UnityEngine.Object.FindObjectOfType<UISoundManager>();
            Transform settings = OpenMenu("Menu - Settings - Audio", m => m.t2SettingsAudio);
            // The UI volume is set to 0.4 before anything plays, so new sources should come out at
            // that volume.
            Slide(At(settings, "UIVolume").GetComponent<Slider>(), 0.4f);
            Toggle click = At(settings, "UISound-Click/Checkbox").GetComponent<Toggle>();
            // The click sound's checkbox is turned off, whatever state it started in.
            if (click.isOn) Click(click.gameObject);
            Func<AudioSource[]> sources = () => ui.GetComponents<AudioSource>();
            // Sources are counted first, because the manager keeps earlier AudioSource components
            // on its object. Only those added after this count are checked.
            int before = sources().Length;

            // An error sound is played at the right edge and a click at the left. With clicks
            // switched off only the error gets a source, so exactly one new source is expected.
            UISoundManager.PlaySound(UISoundManager.SoundType.Error, Screen.width);
            UISoundManager.PlaySound(UISoundManager.SoundType.Click, 0);

            AudioSource error = Assert.Single(sources().Skip(before));
            // At the right screen edge the error's pan is 0.75, short of full right.
            Assert.Equal(0.75f, error.panStereo);
            Assert.Equal(0.4f, error.volume);
            Assert.Equal(0.4f, ConfigFileManager.GetVariable("UIVolume", 1f));

            // Clicks are switched back on and spatial UI audio off. The next click then plays
            // centred at pan 0, though it was asked for at x = 0.
            Click(click.gameObject);
            Toggle spatial = At(settings, "SpacializeUIAudio/Checkbox").GetComponent<Toggle>();
            if (spatial.isOn) Click(spatial.gameObject);
            UISoundManager.PlaySound(UISoundManager.SoundType.Click, 0);

            Assert.Equal(0f, sources().Last().panStereo);
            Assert.True(ConfigFileManager.GetVariable("UISound-Click", false));
            Assert.False(ConfigFileManager.GetVariable("SpacializeUIAudio", true));
        }

        [Fact]
        public void ClearAllStopsAmbienceMusicAndSoundEffects()
        {
            LoadMainScene();
            Transform audio = AudioTab();
            // The CurrentlyPlaying button lights while anything plays. Its toggled state is
            // checked once all three sources run.
            ArkenButton lit = At(audio, "CurrentlyPlaying").GetComponent<ArkenButton>();
            AmbiencePreset preset = new AmbiencePreset("Storm");
            preset.AddTrack(SaveSFX("Rain", 2f, "Rain 1"));
            AmbiencePlayer.AddActiveAmbience(new ContentItem(FilePathLocation.ReturnAmbiencePresetBasePath() + "Storm.rwamb", preset));
            ArkenPlaylist playlist = new ArkenPlaylist("Tavern");
            playlist.AddSong(SaveSong("Alpha", 2f, "Main"));
            // The playlist is handed to the player with an empty path and is never saved.
            MusicPlayer.SetPlaylist(new ContentItem("", playlist));
            ContentItem door = SaveSFX("Door", 2f, "Creak");
            SFXPlayer.PlaySFX(door);
            // Three sources are expected: the preset's one track, the song's one stem and the door
            // effect's one variant.
            RunUntil(() => PlayingSources().Length == 3);
            Assert.Equal(3, PlayingSources().Length);
            Assert.True(lit.toggledOn);

            // A single ClearAll must stop all three kinds. The checks then cover the active
            // ambiences, the music queue and the once-off effect table.
            Click(At(audio, "CurrentlyPlaying/ClearAll"));
            RunUntil(() => PlayingSources().Length == 0, 300);

            Assert.Empty(PlayingSources());
            Assert.Empty(AmbiencePlayer.ActiveAmbiences);
            Assert.Equal(0, MusicPlayer.Queue.Count);
            Assert.False(OnceOffSFXPlay.TrackIsPlaying(door));
        }

        [Fact]
        public void PresetAddedToThePlayerGetsAMixRowWhoseControlsRunItsSources()
        {
            LoadMainScene();
            // A 10-second clip keeps the source playing through every step, so each stop comes
            // from a control and not from the clip ending.
            SavePreset("Storm", SaveSFX("Rain", 10f, "Rain 1"));
            Transform audio = AudioTab();

            AddToPlayer(audio, "Storm");
            // Up to 3000 frames are allowed for the track to load and start.
            RunUntil(() => PlayingSources().Length == 1, 3000);
            AmbienceMixerButton row = Assert.Single(At(audio, "ActiveAmbiences/Holder").GetComponentsInChildren<AmbienceMixerButton>());
            Assert.Equal("Storm", row.nameText.Text);
            // The ambience light is converted to Color32 before the comparison, so equality is on
            // 8-bit channel values.
            Assert.Equal(UISettings.DrasavoGreen, (Color32)At(audio, "ActiveAmbiences/Playing").GetComponent<DrasavoUIRawImage>().color);
            AmbiencePreset preset = AmbiencePlayer.ActiveAmbiences[0].As<AmbiencePreset>();

            // The row's slider writes straight to the Volume of the active preset.
            Slide(row.volumeSlider, 0.25f);
            Assert.Equal(0.25f, preset.Volume);

            // Stop silences the row's source and shows its play button in place of the stop
            // button.
            Click(row.stopButton);
            RunUntil(() => PlayingSources().Length == 0, 300);
            Assert.Empty(PlayingSources());
            Assert.True(row.playButton.activeSelf);
            // Play starts the track again, which needs loading time, so the wait allows 3000
            // frames as at the start.
            Click(row.playButton);
            RunUntil(() => PlayingSources().Length == 1, 3000);
            Assert.Single(PlayingSources());

            // StopAll and PlayAll act on every active preset, here just the one.
            Click(At(audio, "ActiveAmbiences/StopAll"));
            RunUntil(() => PlayingSources().Length == 0, 300);
            Assert.Empty(PlayingSources());
            Click(At(audio, "ActiveAmbiences/PlayAll"));
            RunUntil(() => PlayingSources().Length == 1, 3000);
            Assert.Single(PlayingSources());

            // ClearAll removes the preset from the player, not only its sound.
            Click(At(audio, "ActiveAmbiences/ClearAll"));
            RunUntil(() => PlayingSources().Length == 0, 300);
            Assert.Empty(AmbiencePlayer.ActiveAmbiences);
            // The rows are checked only after two more frames, once the preset list is already
            // empty.
            EngineHost.RunFrames(2);
            Assert.Empty(At(audio, "ActiveAmbiences/Holder").GetComponentsInChildren<AmbienceMixerButton>());
        }

        [Fact]
        public void SongRowOfAPlaylistAddedToTheQueueShowsInTheQueuePanel()
        {
            LoadMainScene();
            SavePlaylist("Tavern", SaveSong("Alpha", 0.5f, "Main"), SaveSong("Beta", 0.5f, "Main"));
            Transform audio = AudioTab();
            OpenPlaylist(audio, "Tavern");
            // Beta's row is found by its content's name, not by its position in the panel.
            PlaylistSongButton beta = Array.Find(At(audio, "PlaylistPanel/Holder").GetComponentsInChildren<PlaylistSongButton>(), r => r.MyContent.As<MusicTrackInfo>().Name == "Beta");

            // The count is taken relative to the queue as it stands, since the start may already
            // have put songs in it.
            int queued = MusicPlayer.Queue.Count;

            RightClick(beta.gameObject);
            Choose("Add to queue");
            EngineHost.RunFrames(5);

            Assert.Equal(queued + 1, MusicPlayer.Queue.Count);
            // Beta must be last both in the queue's order and among the queue panel's rows.
            Assert.Equal("Beta", MusicPlayer.Queue.Ordered.Last().Value.As<MusicTrackInfo>().Name);
            Assert.Equal("Beta", At(audio, "MusicQueuePanel/Holder").GetComponentsInChildren<DrasavoTextImageButton>().Last().Text);
        }

        [Fact]
        public void PingAndDiceVolumesAreSavedAndShownWhenTheSettingsReopen()
        {
            LoadMainScene();
            Transform settings = OpenMenu("Menu - Settings - Audio", m => m.t2SettingsAudio);
            Slide(At(settings, "PingVolume").GetComponent<Slider>(), 0.4f);
            Slide(At(settings, "DiceVolume").GetComponent<Slider>(), 0.6f);

            // Switching to the display settings and back reopens the audio settings. The panel
            // transform from the first OpenMenu is reused to read the slider afterwards.
            OpenMenu("Menu - Settings - Display", m => m.t2SettingsDisplay);
            OpenMenu("Menu - Settings - Audio", m => m.t2SettingsAudio);

            Assert.Equal(0.4f, ConfigFileManager.GetVariable("PingVolume", 1f));
            Assert.Equal(0.6f, ConfigFileManager.GetVariable("DiceVolume", 1f));
            // The reopened slider shows the saved 0.4, so the panel reads its value back from
            // config.
            Assert.Equal(0.4f, At(settings, "PingVolume").GetComponent<Slider>().value);
        }

        [Fact]
        public void MusicIndicatorTurnsGreenWhileASongPlays()
        {
            LoadMainScene();
            SavePlaylist("Tavern", SaveSong("Alpha", 2f, "Main"));
            Transform audio = AudioTab();
            DrasavoUIRawImage light = At(audio, "PlaylistPanel/Playbar/Playing").GetComponent<DrasavoUIRawImage>();

            OpenPlaylist(audio, "Tavern");
            Click(At(audio, "PlaylistPanel/Play"));
            RunUntil(() => MusicPlayer.SongIsPlaying);
            // One extra frame after playback starts gives the light its frame to change colour
            // before it is checked.
            EngineHost.RunFrame();

            Assert.Equal((Color)UISettings.DrasavoGreen, light.color);
        }

        [Fact]
        public void MapObjectSoundTriggerPlaysItsEffectAtItsVolumeUnlessHidden()
        {
            LoadMainScene();
            ObjectEffectSoundTrigger trigger = new ObjectEffectSoundTrigger();
            // The trigger is built in memory and pointed at the saved effect's meta path. Its
            // volume of 0.7 is expected on the source, to two decimals.
            trigger.SetSFXPath(SaveSFX("Clap", 0.5f, "Clap 1").FilePath);
            trigger.SetVolume(0.7f);
            trigger.SetTriggerableWhenHidden(false);

            // With true as the second argument nothing may play within 30 frames, since the
            // trigger was set not to fire while hidden.
            trigger.PlaySFX(Vector2.zero, true);
            RunUntil(() => PlayingSources().Length > 0, 30);
            Assert.Empty(PlayingSources());

            // With false the same trigger plays its effect.
            trigger.PlaySFX(Vector2.zero, false);
            RunUntil(() => PlayingSources().Length > 0);
            Assert.Equal(0.7f, Assert.Single(PlayingSources()).volume, 2);
        }

        [Fact]
        public void NewAmbiencePresetIsWrittenWithItsMetaListedAndSwitchedOn()
        {
            LoadMainScene();
            Transform audio = AudioTab();

            // Naming the new preset writes its .rwamb and .rwmeta and makes it the one active
            // ambience at that path.
            Click(At(audio, "AmbienceMenu/NewPreset"));
            Answer("Night Market");

            // The name typed into the prompt becomes the file name in the presets folder.
            string path = FilePathLocation.ReturnAmbiencePresetBasePath() + "Night Market.rwamb";
            Assert.Equal("Night Market", ((AmbiencePreset)FilesManager.LoadFile(path)).Name);
            Assert.True(File.Exists(Path.ChangeExtension(path, ".rwmeta")));
            Assert.Equal(path, Assert.Single(AmbiencePlayer.ActiveAmbiences).FullFilePath);
            Assert.Single(At(audio, "AmbienceMenu/Files").GetComponentsInChildren<DrasavoFileButton>());
            Assert.Single(At(audio, "ActiveAmbiences/Holder").GetComponentsInChildren<AmbienceMixerButton>());
        }

        [Fact]
        public void NewSFXPaletteOpensInItsPanelAndKeepsAnImportedEffectThatPlays()
        {
            LoadMainScene();
            Transform audio = AudioTab();
            Click(At(audio, "SFXPaletteMenu/NewPalette"));
            Answer("Tavern Brawl");

            // The file browser is given its next result with QueueResult before the import is
            // chosen, so the import gets this WAV's path.
            Crosstales.FB.FileBrowser.QueueResult(WavFile("Punch.wav", 0.25f));
            Click(At(audio, "SFXPalettePanel/Unassigned/AddContentButton/AddSFX"));
            Choose("From File Import");
            string path = FilePathLocation.ReturnSFXPaletteBasePath() + "Tavern Brawl.rwsfx";
            // The palette file is reloaded each frame, up to 1500 frames, until it holds one
            // track. A load that is not a palette gives null, and the check is then false.
            RunUntil(() => (FilesManager.LoadFile(path) as SFXPalette)?.NoOfTracks == 1, 1500);
            EngineHost.RunFrames(5);

            Assert.True(File.Exists(Path.ChangeExtension(path, ".rwmeta")));
            Assert.Equal(1, ((SFXPalette)FilesManager.LoadFile(path)).NoOfTracks);
            Assert.Equal("Tavern Brawl", SFXPalettePanel.instance.playlistNameText.Text);
            UnassignedSFXButton row = Assert.Single(At(audio, "SFXPalettePanel/Unassigned").GetComponentsInChildren<UnassignedSFXButton>());
            // The row's text is the imported file's name without its extension.
            Assert.Equal("Punch", row.GetComponent<DrasavoTextImageButton>().Text);
            // The row's Play plays the imported effect, whose clip must be the 0.25 s of the WAV.
            Click(row.transform.Find("Play").gameObject);
            RunUntil(() => PlayingSources().Length > 0);
            Assert.Equal(0.25f, Assert.Single(PlayingSources()).clip.length, 2);
        }

        [Fact]
        public void PaletteRowOpensThePaletteInItsOwnWindow()
        {
            LoadMainScene();
            Transform audio = AudioTab();
            Click(At(audio, "SFXPaletteMenu/NewPalette"));
            Answer("Tavern Brawl");
            // The new palette's row is waited for before its right-click menu is opened.
            RunUntil(() => At(audio, "SFXPaletteMenu/Files").GetComponentsInChildren<DrasavoFileButton>().Length == 1, 30);

            RightClick(Assert.Single(At(audio, "SFXPaletteMenu/Files").GetComponentsInChildren<DrasavoFileButton>()).gameObject);
            Choose("Open in new window");

            // Exactly one standalone panel must exist afterwards, showing the palette's name.
            StandaloneSFXPanel window = Assert.Single(UnityEngine.Object.FindObjectsOfType<StandaloneSFXPanel>());
            Assert.Equal("Tavern Brawl", window.panel.playlistNameText.Text);
        }

        // A palette effect played twice overlaps: its short play ending leaves Stop able to stop its long one
        [Fact]
        public void PaletteEffectPlayedTwiceStopsItsLongPlayAfterTheShortOneEnded()
        {
            LoadMainScene();
            // One effect has a 0.25 s variant and a 5 s variant. The palette holds it as its only
            // track.
            DrasavoAudio punch = new DrasavoAudio("Punch", "", "", false);
            punch.AddTrack("Jab", "Jab.wav", Wav(0.25f));
            punch.AddTrack("Hook", "Hook.wav", Wav(5f));
            SFXPalette palette = new SFXPalette("Brawl");
            palette.AddTrack(SaveSFX(punch));
            SavePalette(palette);
            UnassignedSFXButton row = OpenPalette(AudioTab(), palette);
            // Two clicks start two plays of the same effect, which overlap.
            Click(row.transform.Find("Play").gameObject);
            Click(row.transform.Find("Play").gameObject);
            RunUntil(() => PlayingSources().Length == 2);
            Assert.Equal(2, PlayingSources().Length);
            // One play ends within 120 frames. After three more frames exactly one source is left.
            RunUntil(() => PlayingSources().Length < 2, 120);
            EngineHost.RunFrames(3);
            Assert.Single(PlayingSources());

            // No frames run after Stop beyond Click's own two, so the remaining play must already
            // be silenced.
            Click(row.transform.Find("Stop").gameObject);

            Assert.Empty(PlayingSources());
        }

        // A palette effect played alone lights the currently-playing button, which goes out when the effect ends
        [Fact]
        public void PaletteEffectLightsTheCurrentlyPlayingButtonUntilItEnds()
        {
            LoadMainScene();
            SFXPalette palette = new SFXPalette("Brawl");
            palette.AddTrack(SaveSFX("Punch", 0.25f, "Jab"));
            SavePalette(palette);
            Transform audio = AudioTab();
            ArkenButton lit = At(audio, "CurrentlyPlaying").GetComponent<ArkenButton>();
            UnassignedSFXButton row = OpenPalette(audio, palette);
            Click(row.transform.Find("Play").gameObject);
            RunUntil(() => PlayingSources().Length == 1);
            // The light is on while the 0.25 s effect plays.
            Assert.True(lit.toggledOn);

            // Once the source stops and three more frames pass, the light must be off again.
            RunUntil(() => PlayingSources().Length == 0, 120);
            EngineHost.RunFrames(3);

            Assert.Empty(PlayingSources());
            Assert.False(lit.toggledOn);
        }

        // A palette effect that came with options (a preset's track added to the palette) lists them when its arrow opens it
        [Fact]
        public void PaletteEffectWithOptionsListsEachOptionWithItsValue()
        {
            LoadMainScene();
            SFXPalette palette = new SFXPalette("Brawl");
            palette.AddTrack(SaveSFX("Punch", 0.25f, "Jab"));
            // The option is added to the in-memory track before the palette is saved, so the
            // palette file holds an effect that has an option.
            palette.AllTracksAsContentItem[0].As<AmbienceTrack>().AddOption(new System.Collections.Generic.KeyValuePair<string, float>("Volume", 0.25f));
            SavePalette(palette);
            UnassignedSFXButton row = OpenPalette(AudioTab(), palette);

            // The arrow's Toggle child opens the row's option list. The option rows appear under
            // the row's parent.
            Click(row.arrowButton.Find("Toggle").gameObject);
            EngineHost.RunFrames(3);

            AmbienceOptionButton volume = Assert.Single(row.transform.parent.GetComponentsInChildren<AmbienceOptionButton>());
            // The volume option is labelled with a percent sign, and its slider shows the stored
            // 0.25.
            Assert.Equal("Volume %", volume.optionText.Text);
            Assert.Equal(0.25f, volume.valueSlider.value);
            Slide(volume.valueSlider, 0.5f);
            // Sliding to 0.5 is saved to the palette file at once, as the reload from disk shows.
            Assert.Equal(0.5f, ((SFXPalette)FilesManager.LoadFile(FilePathLocation.ReturnSFXPaletteBasePath() + "Brawl.rwsfx")).AllTracksAsContentItem[0].As<AmbienceTrack>().GetValueForOption("Volume", 0f));
        }

        // The Audio tab closed while its palette rows still load one a frame, then opened again
        [Fact]
        public void PaletteListClosedWhileLoadingListsEveryPaletteWhenReopened()
        {
            // Eight palettes, each with its meta, are saved before the start, so the menu has
            // several rows to load.
            for (int i = 0; i < 8; i++)
            {
                SFXPalette palette = new SFXPalette("Palette " + i);
                string path = FilePathLocation.ReturnSFXPaletteBasePath() + palette.Name + ".rwsfx";
                FilesManager.SaveFile(palette, path);
                FilesManager.SaveFile(new ArkenSFXPaletteMeta(palette), Path.ChangeExtension(path, ".rwmeta"));
            }
            LoadMainScene();
            CartographerTierMenuActivation menu = UnityEngine.Object.FindObjectOfType<CartographerTierMenuActivation>();
            // Each Click runs only two frames, so the Audio tab is left for Maps before all eight
            // rows can be in place.
            Click(menu.t1Audio.gameObject);
            Click(menu.t1Maps.gameObject);
            Transform audio = AudioTab();
            // After the tab is reopened, all eight rows must be listed within 30 frames.
            RunUntil(() => At(audio, "SFXPaletteMenu/Files").GetComponentsInChildren<DrasavoFileButton>().Length == 8, 30);

            Assert.Equal(8, At(audio, "SFXPaletteMenu/Files").GetComponentsInChildren<DrasavoFileButton>().Length);
        }

        // A shown track row's meter moves, and the hotkeys still answer meanwhile
        [Fact]
        public void HotkeyWorksWhileATrackRowWithItsMeterIsShown()
        {
            LoadMainScene();
            SavePreset("Storm", SaveSFX("Rain", 10f, "Rain 1"));
            AmbienceTrackButton row = OpenTracks(AudioTab(), "Storm")[0];
            // The row's level meter is waited for until it reads above zero, so the meter is
            // running during the hotkey press.
            RunUntil(() => row.visualiserL.visualiser.value > 0, 300);
            Assert.True(row.visualiserL.visualiser.value > 0);

            // Control, Alt and 2 are held together for one frame and then released. Three more
            // frames follow before the window is checked.
            KeyCode[] keys = { KeyCode.LeftControl, KeyCode.LeftAlt, KeyCode.Alpha2 };
            foreach (KeyCode k in keys) Input.SetKey(k, true);
            EngineHost.RunFrame();
            foreach (KeyCode k in keys) Input.SetKey(k, false);
            EngineHost.RunFrames(3);

            // The hotkey is expected to open the Ambience window.
            Assert.True(WindowManager.WindowOpened("Ambience", "ambience"));
        }

        [Fact]
        public void MixRowsTrackNestImportsAnEffectAndARemovedTrackGoes()
        {
            LoadMainScene();
            string path = SavePreset("Storm", SaveSFX("Rain", 1f, "Rain 1"));
            Transform audio = AudioTab();
            AddToPlayer(audio, "Storm");
            AmbienceMixerButton mix = Assert.Single(At(audio, "ActiveAmbiences/Holder").GetComponentsInChildren<AmbienceMixerButton>());
            // The mixer row's arrow unfolds its track rows, nested in the same holder.
            Click(mix.arrow.gameObject);
            EngineHost.RunFrames(3);
            Func<AmbienceTrackButton[]> rows = () => At(audio, "ActiveAmbiences/Holder").GetComponentsInChildren<AmbienceTrackButton>();
            Assert.Equal("Rain", Assert.Single(rows()).songNameText.Text);

            // The file browser answers with a 1 s WAV kept outside the data folder. The last "Add
            // new SFX" button in the holder is the one clicked.
            Crosstales.FB.FileBrowser.QueueResult(WavFile("Wind.wav", 1f));
            Click(At(audio, "ActiveAmbiences/Holder").GetComponentsInChildren<DrasavoTextImageButton>().Last(b => b.Text == "Add new SFX").gameObject);
            Choose("From File Import");
            // The preset file is reloaded each frame until it lists two tracks.
            RunUntil(() => ((AmbiencePreset)FilesManager.LoadFile(path)).AllTracks.Count == 2, 1500);
            EngineHost.RunFrames(3);
            Assert.Equal(new[] { "Rain", "Wind" }, Array.ConvertAll(rows(), r => r.songNameText.Text));
            // An imported effect is stored under the SFX path, in a Quick Import folder named
            // after the preset.
            Assert.True(File.Exists(FilePathLocation.ReturnNewSFXPath("", "") + "Quick Import/Storm/Wind.rwmeta"));

            // Removing a track asks for confirmation, which is given with the prompt's Yes child.
            Click(rows()[0].transform.Find("Remove").gameObject);
            Click(UnityEngine.Object.FindObjectOfType<YesNoPrompt>().transform.Find("Yes").gameObject);
            EngineHost.RunFrames(3);

            Assert.Equal("Wind", Assert.Single(rows()).songNameText.Text);
            // The removal is saved: the preset file lists only Wind.
            Assert.Equal(new[] { "Wind" }, ((AmbiencePreset)FilesManager.LoadFile(path)).AllTracks.ConvertAll(t => t.As<AmbienceTrack>().Name));
        }

        // A preset taken from the mix and added again while it fades out gets one sound for a track then imported.
        [Fact]
        public void PresetAddedAgainWhileFadingOutGetsOneSoundPerImportedTrack()
        {
            LoadMainScene();
            string path = SavePreset("Storm", SaveSFX("Rain", 10f, "Rain 1"));
            Transform audio = AudioTab();
            AddToPlayer(audio, "Storm");
            RunUntil(() => PlayingSources().Length == 1, 3000);
            RightClick(Assert.Single(At(audio, "ActiveAmbiences/Holder").GetComponentsInChildren<AmbienceMixerButton>()).gameObject);
            // After Remove from mix the source still plays, so the preset is added again while its
            // old sound is fading out.
            Choose("Remove from mix");
            Assert.Single(PlayingSources());
            // The second add must give a single mixer row again.
            AddToPlayer(audio, "Storm");
            AmbienceMixerButton mix = Assert.Single(At(audio, "ActiveAmbiences/Holder").GetComponentsInChildren<AmbienceMixerButton>());
            Click(mix.arrow.gameObject);
            EngineHost.RunFrames(3);

            Crosstales.FB.FileBrowser.QueueResult(WavFile("Wind.wav", 1f));
            Click(At(audio, "ActiveAmbiences/Holder").GetComponentsInChildren<DrasavoTextImageButton>().Last(b => b.Text == "Add new SFX").gameObject);
            Choose("From File Import");
            RunUntil(() => ((AmbiencePreset)FilesManager.LoadFile(path)).AllTracks.Count == 2, 1500);
            EngineHost.RunFrames(3);

            // There must be exactly one AmbientSound per track, sorted by name: Rain and Wind. No
            // Rain is left over from the removed copy, and neither track is doubled.
            Assert.Equal(new[] { "Rain", "Wind" }, UnityEngine.Object.FindObjectsOfType<AmbientSound>().Select(s => s.MyTrack.As<AmbienceTrack>().Name).OrderBy(n => n).ToArray());
        }

        // A track that plays twice a second keeps both plays sounding: the first ending leaves the clip the second plays.
        [Fact]
        public void OverlappingPlaysOfAnAmbienceTrackEachKeepTheirClip()
        {
            LoadMainScene();
            AmbiencePreset preset = new AmbiencePreset("Cave");
            preset.AddTrack(SaveSFX("Drip", 1f, "Drip 1"));
            AmbienceTrack drip = preset.AllTracks[0].As<AmbienceTrack>();
            // Timing 1 with two plays makes plays of the 1 s drip overlap, so two sources must
            // play at once.
            drip.SetTiming(1);
            drip.SetNoOfTimes(2);
            // The preset is saved by hand, not with SavePreset, because SavePreset builds a new
            // preset from ContentItems and so would not carry the timing set on this track.
            string path = FilePathLocation.ReturnAmbiencePresetBasePath() + "Cave.rwamb";
            FilesManager.SaveFile(preset, path);
            FilesManager.SaveFile(new ArkenAmbiencePresetMeta(preset), Path.ChangeExtension(path, ".rwmeta"));
            Transform audio = AudioTab();

            AddToPlayer(audio, "Cave");
            RunUntil(() => PlayingSources().Length == 2, 3000);
            Assert.Equal(2, PlayingSources().Length);
            RunUntil(() => PlayingSources().Length < 2, 300);

            // When one play ends, the other must still hold a clip and then stop on its own within
            // 120 frames.
            AudioSource second = Assert.Single(PlayingSources());
            Assert.True(second.clip != null);
            RunUntil(() => !second.isPlaying, 120);
            Assert.False(second.isPlaying);
        }

        // Played back to back, an ambience pauses for the long variant its timer picked while that was still loading, not for the short one.
        [Fact]
        public void BackToBackAmbiencePausesForTheVariantPickedWhileItLoaded()
        {
            LoadMainScene();
            DrasavoAudio rain = new DrasavoAudio("Rain", "", "", false);
            // The effect has two variants, 0.5 s and 4 s, in one track of the preset.
            rain.AddTrack("Drizzle", "Drizzle.wav", Wav(0.5f));
            rain.AddTrack("Downpour", "Downpour.wav", Wav(4f));
            SavePreset("Storm", SaveSFX(rain));
            AddToPlayer(AudioTab(), "Storm");
            RunUntil(() => PlayingSources().Length > 0, 3000);

            // Every source seen playing is collected from the first one onward, over 120 more
            // frames.
            System.Collections.Generic.HashSet<AudioSource> heard = new System.Collections.Generic.HashSet<AudioSource>(PlayingSources());
            for (int i = 0; i < 120; i++) { EngineHost.RunFrame(); heard.UnionWith(PlayingSources()); }

            // A single source across the whole run means no second play started during those
            // frames.
            Assert.Single(heard);
        }

        // A track's timing set in its timing window while its variants still load one a frame: every variant still loads.
        [Fact]
        public void TimingSetWhileVariantsLoadStillLoadsEveryVariant()
        {
            LoadMainScene();
            // Forty variants of 0.05 s each, named Rain 1 to Rain 40, so loading all of them spans
            // many frames.
            ContentItem rain = SaveSFX("Rain", 0.05f, Enumerable.Range(1, 40).Select(i => "Rain " + i).ToArray());
            AmbiencePreset preset = new AmbiencePreset("Storm");
            preset.AddTrack(rain);
            // Timing 30 is set on the in-memory track, and the preset is saved by hand so that it
            // is written.
            preset.AllTracks[0].As<AmbienceTrack>().SetTiming(30);
            string path = FilePathLocation.ReturnAmbiencePresetBasePath() + "Storm.rwamb";
            FilesManager.SaveFile(preset, path);
            FilesManager.SaveFile(new ArkenAmbiencePresetMeta(preset), Path.ChangeExtension(path, ".rwmeta"));
            Transform audio = AudioTab();
            Click(OpenTracks(audio, "Storm")[0].arrow.gameObject);
            AmbientSound sound = Assert.Single(UnityEngine.Object.FindObjectsOfType<AmbientSound>());
            // The audio object is fetched from the library by the .rwfile path beside the track's
            // meta. Its per-variant clips show how far loading has got.
            DrasavoAudio file = DrasavoLibraryUpgrade.GetContentForFilepath(Path.ChangeExtension(sound.MyTrack.FullFilePath, ".rwfile")).As<DrasavoAudio>();
            // At least one of the 40 clips, indexed 0 to 39, is still unloaded here, so the timing
            // edit below lands in the middle of loading.
            Assert.Contains(Enumerable.Range(0, 40), i => file.GetTrackForNumber(i).Clip == null);

            // The Timing option's edit button opens the timing window, and 60 is typed into its
            // input.
            Click(Array.Find(At(audio, "ActiveAmbiences/Holder").GetComponentsInChildren<AmbienceOptionButton>(), o => o.optionText.Text == "Timing").editButton);
            Type(UnityEngine.Object.FindObjectOfType<AmbienceTimingWindow>().timingInput, "60");
            // Every variant must have a clip within 300 frames, despite the edit made during
            // loading.
            RunUntil(() => Enumerable.Range(0, 40).All(i => file.GetTrackForNumber(i).Clip != null), 300);

            Assert.All(Enumerable.Range(0, 40), i => Assert.True(file.GetTrackForNumber(i).Clip != null, "variant " + i));
        }

        [Fact]
        public void OptionAddedToASelectedTrackShowsInItsDropdownAndIsSaved()
        {
            LoadMainScene();
            string path = SavePreset("Storm", SaveSFX("Rain", 1f, "Rain 1"));
            Transform audio = AudioTab();
            AmbienceTrackButton row = OpenTracks(audio, "Storm")[0];

            RightClick(row.gameObject);
            // Choose goes through Add effect, then Panning, then the -50% entry.
            Choose("Add effect", "Panning", "-50%");

            AmbienceOptionButton panning = Array.Find(At(audio, "ActiveAmbiences/Holder").GetComponentsInChildren<AmbienceOptionButton>(), o => o.optionText.Text == "Panning");
            // -50% appears on the option's slider as -0.5 and is written to the preset file as
            // -0.5.
            Assert.Equal(-0.5f, panning.valueSlider.value);
            Assert.Equal(-0.5f, ((AmbiencePreset)FilesManager.LoadFile(path)).AllTracks[0].As<AmbienceTrack>().GetValueForOption("Panning", 0f));
            // Moving the slider to 0.5 is saved to the preset file right away.
            Slide(panning.valueSlider, 0.5f);
            Assert.Equal(0.5f, ((AmbiencePreset)FilesManager.LoadFile(path)).AllTracks[0].As<AmbienceTrack>().GetValueForOption("Panning", 0f));
        }

        // A track row's "Add to Ambience" saves the track into the other preset's .rwamb and leaves its meta a meta.
        [Fact]
        public void TrackRowAddedToAnotherPresetIsSavedInThatPresetAndNotOverItsMeta()
        {
            LoadMainScene();
            SavePreset("Storm", SaveSFX("Rain", 1f, "Rain 1"));
            string woods = SavePreset("Woods", SaveSFX("Wind", 1f, "Gust"));
            Transform audio = AudioTab();
            AmbienceTrackButton row = OpenTracks(audio, "Storm")[0];

            RightClick(row.gameObject);
            // The Rain row's Add to Ambience entry targets the Woods preset.
            Choose("Add to Ambience", "Woods");

            // Rain is appended after Woods' own Wind.
            Assert.Equal(new[] { "Wind", "Rain" }, ((AmbiencePreset)FilesManager.LoadFile(woods)).AllTracks.ConvertAll(t => t.As<AmbienceTrack>().Name));
            // The .rwmeta beside Woods must still load as a preset meta, so the track went into
            // the .rwamb only.
            Assert.IsType<ArkenAmbiencePresetMeta>(FilesManager.LoadFile(Path.ChangeExtension(woods, ".rwmeta")));
        }

        // Ogg Vorbis and MP3 (half a second of tone each, made by oggenc and lame at 32 kHz) decode through the audio stand-in
        [Fact]
        public void OggAndMp3EffectsPlayDecodedFromTheirFiles()
        {
            LoadMainScene();
            foreach (string file in new[] { "tone.mp3", "tone.ogg" })
            {
                // Each effect is named by its file extension without the dot, mp3 then ogg, so the
                // two saved files do not collide.
                DrasavoAudio audio = new DrasavoAudio(Path.GetExtension(file).Substring(1), "", "", false);
                // The encoded bytes are read from Arken/Audio/Data under the test's base directory
                // and stored as the track's data.
                audio.AddTrack("Tone", file, File.ReadAllBytes(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Arken", "Audio", "Data", file)));
                SFXPlayer.PlaySFX(SaveSFX(audio));
                RunUntil(() => PlayingSources().Length > 0);

                AudioClip clip = Assert.Single(PlayingSources()).clip;
                // The length is accepted anywhere from 0.45 to 0.75 s, leaving slack around the
                // half second of tone.
                Assert.InRange(clip.length, 0.45f, 0.75f);
                // GetData fills the samples of all channels. At least one must exceed 0.1 in
                // magnitude, so the decoded clip is not silence.
                float[] samples = new float[clip.samples * clip.channels];
                clip.GetData(samples, 0);
                Assert.Contains(samples, v => Math.Abs(v) > 0.1f);
                // The source's object is destroyed and a frame run, so the destroy takes effect
                // before the next format's single source is looked for.
                UnityEngine.Object.Destroy(PlayingSources()[0].gameObject);
                EngineHost.RunFrame();
            }
        }

        [Fact]
        public void MainSceneWarmsTheIndexWithPlaylistsPresetsAndPalettes()
        {
            // One playlist and one preset are saved before the start, without metas.
            FilesManager.SaveFile(new ArkenPlaylist("Tavern"), FilePathLocation.ReturnPlaylistBasePath() + "Tavern.rwpl");
            FilesManager.SaveFile(new AmbiencePreset("Storm"), FilePathLocation.ReturnAmbiencePresetBasePath() + "Storm.rwamb");

            LoadMainScene();
            // names lists the file names the library holds for a type key, here arkenplaylist and
            // ambiencepreset.
            Func<string, string[]> names = type => DrasavoLibraryUpgrade.GetContentForType(type, "").ConvertAll(c => Path.GetFileName(c.FilePath)).ToArray();
            // The index is polled for up to 1500 frames after the scene is up, until both types
            // list an entry.
            RunUntil(() => names("arkenplaylist").Length > 0 && names("ambiencepreset").Length > 0, 1500);

            Assert.Equal(new[] { "Tavern.rwpl" }, names("arkenplaylist"));
            Assert.Equal(new[] { "Storm.rwamb" }, names("ambiencepreset"));
        }

        [Fact]
        public void SpaceLogsTheEmptyOfficialAmbiencePresets()
        {
            // The pack's folder with its meta (not marked official: no licence is at hand, and none is faked).
            FilesManager.SaveFile(new ArkenPackMeta("Belveto", "Quavobex"), FilePathLocation.ReturnPackPath("Quavobex", "Belveto") + "Belveto.rwmeta");
            // The library is initialized again after the pack's meta is written, before its folder
            // is looked up.
            DrasavoLibraryUpgrade.Initialize();
            // The pack's ambience preset folder comes from FilesManager, given the pack and
            // creator names.
            string folder = FilesManager.GetBasePathForType("Belveto", "Quavobex", "ambience preset");
            AmbiencePreset full = new AmbiencePreset("Rainy");
            full.AddTrack(SaveSFX("Rain", 0.1f, "Rain 1"));
            // One preset with a track and one without. Only the empty one may be reported.
            FilesManager.SaveFile(full, folder + "Rainy.rwamb");
            FilesManager.SaveFile(new AmbiencePreset("Quiet"), folder + "Quiet.rwamb");
            LoadMainScene();
            System.Collections.Generic.List<string> log = new System.Collections.Generic.List<string>();
            // Every log message is collected from here until the handler is removed.
            Application.LogCallback keep = (text, trace, type) => log.Add(text);
            Application.logMessageReceived += keep;

            // Space is held for one frame. The report is then awaited, for up to 30 frames, until
            // a Complete! line is logged.
            Input.SetKey(KeyCode.Space, true);
            EngineHost.RunFrame();
            Input.SetKey(KeyCode.Space, false);
            RunUntil(() => log.Contains("Complete!"), 30);
            Application.logMessageReceived -= keep;

            // Exactly one line reports the empty preset, and no line names the preset that has a
            // track.
            Assert.Single(log, l => l.StartsWith("Empty preset: Quiet"));
            Assert.DoesNotContain(log, l => l.Contains("Rainy"));
        }

        [Fact]
        public void MainScenePlaylistMenuCreatesAPlaylistAndOpensIt()
        {
            LoadMainScene();
            Transform audio = AudioTab();

            // Naming the new playlist writes its .rwpl and .rwmeta and opens it in the playlist
            // panel.
            Click(At(audio, "PlaylistMenu/NewPlaylist"));
            Answer("Tavern");

            string path = FilePathLocation.ReturnPlaylistBasePath() + "Tavern.rwpl";
            Assert.Equal("Tavern", ((ArkenPlaylist)FilesManager.LoadFile(path)).Name);
            Assert.True(File.Exists(Path.ChangeExtension(path, ".rwmeta")));
            Assert.Equal("Tavern", PlaylistPanel.instance.playlistNameText.Text);
        }

        [Fact]
        public void StemSliderOfAPlaylistSongSetsItsVolumeSavedWhenReleasedAndItsMuteSilencesIt()
        {
            LoadMainScene();
            SavePlaylist("Tavern", SaveSong("Alpha", 0.5f, "Drums", "Strings"));
            Transform audio = AudioTab();
            OpenPlaylist(audio, "Tavern");
            PlaylistSongButton song = Assert.Single(At(audio, "PlaylistPanel/Holder").GetComponentsInChildren<PlaylistSongButton>());

            // The song row's arrow shows one slider row per stem, and the Drums row is picked by
            // its name.
            Click(song.arrow.gameObject);
            MusicTrackSliderButton drums = Array.Find(At(audio, "PlaylistPanel/Holder").GetComponentsInChildren<MusicTrackSliderButton>(), t => t.nameText.Text == "Drums");
            // Releasing the slider at 0.3 saves it, as reloading the playlist file shows.
            Slide(drums.volumeSlider, 0.3f);
            Func<MusicTrackInfo> saved = () => ((ArkenPlaylist)FilesManager.LoadFile(FilePathLocation.ReturnPlaylistBasePath() + "Tavern.rwpl")).Songs[0].As<MusicTrackInfo>();
            Assert.Equal(0.3f, saved().GetTrackVolume("Drums"));

            // Mute sets the in-memory stem volume to 0, and unmuting brings back 0.3 rather than a
            // default.
            Click(drums.muteBtn.gameObject);
            Assert.Equal(0f, song.MyContent.As<MusicTrackInfo>().GetTrackVolume("Drums"));
            Click(drums.muteBtn.gameObject);
            Assert.Equal(0.3f, song.MyContent.As<MusicTrackInfo>().GetTrackVolume("Drums"));
        }

        [Fact]
        public void ReverbWindowSavesANamedPresetTheTrackKeepsAndItsSourcesPlayWith()
        {
            LoadMainScene();
            string path = SavePreset("Cave", SaveSFX("Drip", 1f, "Drip 1"));
            Transform audio = AudioTab();
            AmbienceTrackButton row = OpenTracks(audio, "Cave")[0];
            RightClick(row.gameObject);
            // Choose adds the Reverb option, with its Default preset, to the track.
            Choose("Add effect", "Reverb", "Default");

            AmbienceOptionButton reverb = Array.Find(At(audio, "ActiveAmbiences/Holder").GetComponentsInChildren<AmbienceOptionButton>(), o => o.optionText.Text == "Reverb");
            // Opening the window, moving a slider and closing it log no exception (the frame loop logs them).
            string errors = "";
            // Only exceptions are collected, each with its stack trace, and they become the
            // message of the later assertion.
            Application.LogCallback logged = (c, st, t) => { if (t == LogType.Exception) errors += c + "\n" + st; };
            Application.logMessageReceived += logged;
            Click(reverb.editButton);
            // The reverb window is found through WindowManager by its title and key, after the
            // edit button opened it.
            ReverbWindowUI window = WindowManager.WindowObjectForName("Reverb Settings", "reverb settings").GetComponent<ReverbWindowUI>();
            // A new custom preset named Hall is made, then selected by clicking its button in the
            // window's file list.
            Click(window.transform.Find("NewPreset").gameObject);
            Answer("Hall");
            Click(window.fileHolder.GetComponentInChildren<ReverbCustomPresetButton>().gameObject);
            // The dry level's bar pressed at its left end and dragged to its middle: -10000 to -5000.
            Rect bar = ((RectTransform)window.dryLevelSlider.transform).rect;
            // The bar's rect is in the slider's local space. TransformPoint turns its left end, at
            // local x = xMin, and then the local origin into the positions the pointer events
            // carry.
            PointerEventData pointer = new PointerEventData(EventSystem.current) { button = PointerEventData.InputButton.Left, position = window.dryLevelSlider.transform.TransformPoint(new Vector2(bar.xMin, 0)) };
            ExecuteEvents.Execute(window.dryLevelSlider.gameObject, pointer, ExecuteEvents.pointerDownHandler);
            pointer.position = window.dryLevelSlider.transform.TransformPoint(Vector2.zero);
            ExecuteEvents.Execute(window.dryLevelSlider.gameObject, pointer, ExecuteEvents.dragHandler);
            // Pointer up ends the drag. Closing the window afterwards must also log no exception.
            ExecuteEvents.Execute(window.dryLevelSlider.gameObject, pointer, PointerUp);
            Click(window.transform.Find("Header/Close").gameObject);
            Application.logMessageReceived -= logged;
            Assert.True(errors == "", errors);

            // Custom reverb presets are saved together as one list in the pack path's Audio
            // folder. It must hold only Hall, at the dry level from the drag.
            DrasavoReverbPreset saved = Assert.Single((System.Collections.Generic.List<DrasavoReverbPreset>)FilesManager.LoadFile(FilePathLocation.ReturnPackPath() + "Audio/ReverbPresets.rwreverb"));
            Assert.Equal(("Hall", -5000f), (saved.Name, saved._dryLevel));
            // The track in the preset file also holds Hall with the -5000 dry level.
            DrasavoReverbPreset kept = ((AmbiencePreset)FilesManager.LoadFile(path)).AllTracks[0].As<AmbienceTrack>().Reverb;
            Assert.Equal(("Hall", -5000f), (kept.Name, kept._dryLevel));
            // Clearing the player and adding the preset again starts a new source, whose reverb
            // filter must carry the saved dry level.
            Click(At(audio, "ActiveAmbiences/ClearAll"));
            AddToPlayer(audio, "Cave");
            RunUntil(() => PlayingSources().Length > 0);
            Assert.Equal(-5000f, Assert.Single(PlayingSources()).GetComponent<AudioReverbFilter>().dryLevel);
        }

        /// <summary>
        /// The sound service's stand-in on a free loopback port, with one accepted token and one soundset ("Tavern": a mood,
        /// an ambience element and a global one-shot); returns its data folder. The caller stops it with StopSoundService.
        /// </summary>
        System.Net.HttpListener StartSoundService(out string data)
        {
            // The service's data lives under the test's folder, so each test's files are its own.
            data = Path.Combine(folder, "ServerData");
            // The soundsets a former run fetched are static: each run waits for its own, as a fresh process would.
            typeof(SyrinscapeManager).GetField("_soundsets", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Static).SetValue(null, null);
            // Each listing entry's url is built from this base and ends with the entry's pk.
            string api = "https://www.syrinscape.com/online/frontend-api/";
            Directory.CreateDirectory(Path.Combine(data, "syrinscape", "moods"));
            Directory.CreateDirectory(Path.Combine(data, "syrinscape", "elements"));
            // The tokens file lists accepted tokens, one per line. Only one is accepted here.
            File.WriteAllText(Path.Combine(data, "syrinscape-tokens.txt"), "good-token\n");
            // One soundset, whose uuid names the mood and element files. It has one mood and one
            // ambience element, plus a global one-shot tied back to it by the soundset's url.
            File.WriteAllText(Path.Combine(data, "syrinscape", "soundsets.json"), "[{\"name\":\"Tavern\",\"uuid\":\"u1\",\"url\":\"" + api + "soundsets/1/\",\"pk\":\"1\"}]");
            File.WriteAllText(Path.Combine(data, "syrinscape", "moods", "u1.json"), "[{\"name\":\"Bustling\",\"url\":\"" + api + "moods/5/\",\"pk\":\"5\"}]");
            File.WriteAllText(Path.Combine(data, "syrinscape", "elements", "u1.json"), "[{\"name\":\"Crowd\",\"url\":\"" + api + "elements/12/\",\"icon\":\"null\",\"element_type\":\"sfx\",\"pk\":\"12\"}]");
            File.WriteAllText(Path.Combine(data, "syrinscape", "global-elements.json"), "[{\"name\":\"Thunder\",\"url\":\"" + api + "global-elements/3/\",\"icon\":\"null\",\"element_type\":\"oneshot\",\"pk\":\"3\",\"soundset\":\"" + api + "soundsets/1/\"}]");
            // Binding a TcpListener to port 0 lets the system choose a free loopback port. The
            // listener is then stopped, so the server can bind that port.
            System.Net.Sockets.TcpListener free = new System.Net.Sockets.TcpListener(System.Net.IPAddress.Loopback, 0);
            free.Start();
            int port = ((System.Net.IPEndPoint)free.LocalEndpoint).Port;
            free.Stop();
            // The variable is set before the test calls LoadMainScene, so the start sees the local
            // server's address.
            Environment.SetEnvironmentVariable("ARKEN_WEB_BASE", "http://127.0.0.1:" + port);
            // Serve starts the listener on that port over the data folder and returns it, so the
            // caller can stop it.
            return Servers.Program.Serve(port, data);
        }

        /// <summary>
        /// Stops the listener, resets the web base variable to WebBase.None, and clears the stored
        /// token and its validity.
        /// </summary>
        static void StopSoundService(System.Net.HttpListener server)
        {
            server.Stop();
            Environment.SetEnvironmentVariable("ARKEN_WEB_BASE", Tests.WebBase.None);
            // The token is cleared and marked invalid, so the next test starts without a token
            // that is already marked valid.
            AccountManager.SetSyrinscapeToken("");
            AccountManager.SetSyrinscapeTokenValid(false);
        }

        [Fact]
        public void SyrinscapeTokenIsCheckedWithTheServiceAndItsStatusShown()
        {
            System.Net.HttpListener server = StartSoundService(out string data);
            try
            {
                LoadMainScene();
                Transform settings = OpenMenu("Menu - Settings - Audio", m => m.t2SettingsAudio);
                SyrinscapePanel panel = At(settings, "Syrinscape").GetComponent<SyrinscapePanel>();
                TMPro.TMP_InputField token = At(settings, "Syrinscape/Token").GetComponent<TMPro.TMP_InputField>();

                // Each Type ends the edit, which starts a check. The panel shows the checking text
                // at once and the result later.
                Type(token, "wrong-token");
                Assert.Contains("CHECKING TOKEN", panel.syrinscapeTokenStatus.text);
                RunUntil(() => panel.syrinscapeTokenStatus.text == "Token Invalid", 1500);
                Assert.Equal("Token Invalid", panel.syrinscapeTokenStatus.text);
                // A second wrong token is checked again and also ends up invalid.
                Type(token, "other-token");
                RunUntil(() => panel.syrinscapeTokenStatus.text == "Token Invalid", 1500);
                Assert.Equal("Token Invalid", panel.syrinscapeTokenStatus.text);

                // The accepted token makes ValidSyrinscapeToken true, shows Token valid and is
                // saved to config.
                Type(token, "good-token");
                RunUntil(() => AccountManager.ValidSyrinscapeToken, 1500);
                Assert.Equal("Token valid", panel.syrinscapeTokenStatus.text);
                Assert.Equal("good-token", ConfigFileManager.GetVariable("SyrinscapeToken", ""));
                // With a valid token, the online player is reported as not running, and the ready
                // text stays hidden.
                Assert.Equal("Online Player not running", panel.syrinscapePlayerStatus.text);
                Assert.False(panel.readyTextObj.activeSelf);
            }
            finally { StopSoundService(server); }
        }

        [Fact]
        public void SyrinscapeSoundsetsComeFromTheServiceAndAnElementPlaysAndSetsItsVolumeThere()
        {
            System.Net.HttpListener server = StartSoundService(out string data);
            try
            {
                LoadMainScene();
                Transform settings = OpenMenu("Menu - Settings - Audio", m => m.t2SettingsAudio);
                Type(At(settings, "Syrinscape/Token").GetComponent<TMPro.TMP_InputField>(), "good-token");
                // Waits until the soundset list is fetched with one mood, one element and one
                // global element, matching the listing files that StartSoundService wrote.
                RunUntil(() => SyrinscapeManager.AllSoundsets?.Count == 1 && SyrinscapeManager.AllSoundsets[0].Moods.Count == 1
                    && SyrinscapeManager.AllSoundsets[0].Elements.Count == 1 && SyrinscapeManager.AllSoundsets[0].GlobalElements.Count == 1, 1500);
                Transform audio = AudioTab();
                Transform content = At(audio, "Syrinscape").transform;

                // The service's button opens the soundset list. Clicking the one soundset row
                // shows its moods, its one-shots under Elements and its ambience elements under
                // Ambient.
                Click(At(audio, "Syrinscape/SyrinscapeButton"));
                SyrinscapeSoundsetButton soundset = Assert.Single(content.GetComponentsInChildren<SyrinscapeSoundsetButton>());
                Assert.Equal("Tavern", soundset.myText.text);
                Click(soundset.gameObject);

                Assert.Equal("Bustling", Assert.Single(content.GetComponentsInChildren<SyrinscapeMoodButton>()).myText.text);
                Assert.Equal("Thunder", Assert.Single(At(audio, "Syrinscape/Elements").GetComponentsInChildren<SyrinscapeElementButton>()).myText.text);
                SyrinscapeAmbienceButton crowd = Assert.Single(At(audio, "Syrinscape/Ambient").GetComponentsInChildren<SyrinscapeAmbienceButton>());
                // Clicking the ambience element plays it, and sliding its volume to 0.5 sends a
                // volume request.
                Click(crowd.gameObject);
                Slide(crowd.volumeSlider, 0.5f);
                // The server writes each request it receives as a line of this log. The test waits
                // until both lines are there.
                string log = Path.Combine(data, "posted", "syrinscape.log");
                RunUntil(() => File.Exists(log) && File.ReadAllLines(log).Length == 2, 1500);

                string[] requests = File.ReadAllLines(log);
                // Exactly one line must be the element's play request, and exactly one its volume
                // request carrying 0.5.
                Assert.Single(requests, l => l.EndsWith("request=GET%20elements%2F12%2Fplay"));
                Assert.Single(requests, l => l.EndsWith("current_volume=0.5&request=POST%20elements%2F12%2Fset_current_volume"));
            }
            finally { StopSoundService(server); }
        }

        [Fact]
        public void AmbiencePresetRowCopiesItsTurnOnLinkAndRenamesThePreset()
        {
            LoadMainScene();
            Transform audio = AudioTab();
            Click(At(audio, "AmbienceMenu/NewPreset"));
            Answer("Storm");
            // choose right-clicks the single row of the ambience menu and picks an entry. Each
            // entry needs a fresh right-click.
            Action<string> choose = label =>
            {
                RightClick(Assert.Single(At(audio, "AmbienceMenu/Files").GetComponentsInChildren<DrasavoFileButton>()).gameObject);
                Choose(label);
            };

            // The copied link turns the preset on by the path of its .rwmeta, relative to the data
            // folder.
            choose("Copy URI string (Turn on)");
            Assert.Equal("QuavobexMT:AMBON|MyAssets/AmbiencePresets/Storm.rwmeta", GUIUtility.systemCopyBuffer);
            // Rename opens a text prompt, which Answer fills with the new name.
            choose("Rename");
            Answer("Downpour");

            // After the rename, the presets folder holds only Downpour's .rwamb and .rwmeta,
            // sorted by name. No Storm file is left.
            string folder = FilePathLocation.ReturnAmbiencePresetBasePath();
            Assert.Equal(new[] { "Downpour.rwamb", "Downpour.rwmeta" }, Array.ConvertAll(Directory.GetFiles(folder), Path.GetFileName).OrderBy(f => f).ToArray());
        }

        [Fact]
        public void LegacySongsAndEffectsAreUpgradedIntoTheAudioFolderWithTheirMetas()
        {
            LoadMainScene();
            // A legacy song and a legacy sound effect are saved under the old paths after the
            // start, so only the upgrade button can move them.
            Song song = new Song("", "Old Tune", "");
            song.AddTrack("Main", "Main.wav", Wav(0.1f));
            FilesManager.SaveFile(song, FilePathLocation.ReturnSongPath("", "") + "Old Tune.rwfile");
            SoundEffect door = new SoundEffect("Door", "", "");
            door.AddTrack("Creak", "Creak.wav", Wav(0.1f));
            FilesManager.SaveFile(door, FilePathLocation.ReturnSFXPath("", "") + "Door.rwfile");

            // The upgrade is started from the audio settings, and its end is waited for through
            // the alert prompt it shows.
            Click(At(OpenMenu("Menu - Settings - Audio", m => m.t2SettingsAudio), "SoundscapesSettings/UpgradeAllAudio"));
            RunUntil(() => UnityEngine.Object.FindObjectOfType<AlertPrompt>() != null);

            // The upgraded items load as DrasavoAudio from the new paths, keeping the song flag
            // and the track names. The song also gets a meta carrying its name.
            DrasavoAudio tune = (DrasavoAudio)FilesManager.LoadFile(FilePathLocation.ReturnNewSongPath("", "") + "Old Tune.rwfile");
            DrasavoAudio creak = (DrasavoAudio)FilesManager.LoadFile(FilePathLocation.ReturnNewSFXPath("", "") + "Door.rwfile");
            Assert.Equal((true, "Main"), (tune.IsSong, Assert.Single(tune.GetTrackNames())));
            Assert.Equal((false, "Creak"), (creak.IsSong, Assert.Single(creak.GetTrackNames())));
            Assert.Equal("Old Tune", ((ArkenAudioMeta)FilesManager.LoadFile(FilePathLocation.ReturnNewSongPath("", "") + "Old Tune.rwmeta")).Name);
            // The legacy file stays where it was after the upgrade.
            Assert.True(File.Exists(FilePathLocation.ReturnSongPath("", "") + "Old Tune.rwfile"));
        }

        /// <summary>A preset with its meta in the presets folder, as the ambience menu lists them.</summary>
        internal static string SavePreset(string name, params ContentItem[] tracks)
        {
            // Tracks are added in the order given. The .rwamb path is returned for tests that
            // reload the preset.
            AmbiencePreset preset = new AmbiencePreset(name);
            foreach (ContentItem t in tracks) preset.AddTrack(t);
            string path = FilePathLocation.ReturnAmbiencePresetBasePath() + name + ".rwamb";
            FilesManager.SaveFile(preset, path);
            FilesManager.SaveFile(new ArkenAmbiencePresetMeta(preset), Path.ChangeExtension(path, ".rwmeta"));
            return path;
        }

        /// <summary>A WAV file of the user's, outside the data folder, for the importers to bring in.</summary>
        string WavFile(string name, float seconds)
        {
            // The file is written to an import directory under the test's folder, created if
            // needed, outside the data folder.
            string path = Path.Combine(folder, "import", name);
            Directory.CreateDirectory(Path.GetDirectoryName(path));
            File.WriteAllBytes(path, Wav(seconds));
            return path;
        }

        static void Press(GameObject target, PointerEventData.InputButton button)
        {
            // A full press: pointer down, up and click events are sent straight to the target,
            // with no raycast. Two frames then run before the caller goes on.
            PointerEventData data = new PointerEventData(EventSystem.current) { button = button };
            ExecuteEvents.Execute(target, data, ExecuteEvents.pointerDownHandler);
            ExecuteEvents.Execute(target, data, PointerUp);
            ExecuteEvents.Execute(target, data, ExecuteEvents.pointerClickHandler);
            EngineHost.RunFrames(2);
        }

        /// <summary>
        /// Calls OnPointerUp on each handler of the target. Press, Slide and the reverb drag use it
        /// for the release.
        /// </summary>
        static readonly ExecuteEvents.EventFunction<IPointerUpHandler> PointerUp = (h, d) => h.OnPointerUp((PointerEventData)d);

        static void Click(GameObject target) { Press(target, PointerEventData.InputButton.Left); }

        /// <summary>
        /// A right press opens the object's context menu, which Choose then uses.
        /// </summary>
        static void RightClick(GameObject target) { Press(target, PointerEventData.InputButton.Right); }

        /// <summary>A slider pressed, moved to the value and released.</summary>
        static void Slide(Slider slider, float value)
        {
            // The value is set between pointer down and up, so handlers that act on release see
            // the new value. One frame follows.
            PointerEventData data = new PointerEventData(EventSystem.current) { button = PointerEventData.InputButton.Left };
            ExecuteEvents.Execute(slider.gameObject, data, ExecuteEvents.pointerDownHandler);
            slider.value = value;
            ExecuteEvents.Execute(slider.gameObject, data, PointerUp);
            EngineHost.RunFrame();
        }

        /// <summary>Text typed into a field and the edit ended.</summary>
        static void Type(TMPro.TMP_InputField field, string text)
        {
            // The field is activated, given its whole text at once and deactivated, so the
            // end-of-edit handlers run on the complete text.
            field.ActivateInputField();
            field.text = text;
            field.DeactivateInputField();
        }

        /// <summary>The map menu's Audio tab, opened by its button; returns its panel.</summary>
        static Transform AudioTab()
        {
            // The Audio tab's button is clicked, and the tab's first object is its panel.
            CartographerTierMenuActivation menu = UnityEngine.Object.FindObjectOfType<CartographerTierMenuActivation>();
            Click(menu.t1Audio.gameObject);
            EngineHost.RunFrames(3);
            return menu.t1Audio.objs[0].transform;
        }

        /// <summary>A side-menu entry opened by name, as its quick-access shortcut opens it; returns the tab's panel.</summary>
        static Transform OpenMenu(string entry, Func<CartographerTierMenuActivation, SwapTabsWithGroup> tab)
        {
            CartographerTierMenuActivation menu = UnityEngine.Object.FindObjectOfType<CartographerTierMenuActivation>();
            // ExternalMenuOpen opens the entry by name. The tab selector picks which tab's first
            // object is returned.
            menu.ExternalMenuOpen(entry);
            EngineHost.RunFrames(3);
            return tab(menu).objs[0].transform;
        }

        static GameObject At(Transform root, string path)
        {
            // Find follows a slash-separated child path. A missing child fails with the path as
            // the message, rather than with a null reference later.
            Transform found = root.Find(path);
            Assert.True(found != null, path);
            return found.gameObject;
        }

        /// <summary>Chooses an entry of the open right-click menu; earlier labels open the sub-menus on the way.</summary>
        static void Choose(params string[] labels)
        {
            for (int i = 0; i < labels.Length; i++)
            {
                string label = labels[i];
                // FindLast takes the last matching button FindObjectsOfType returns. A button
                // matches by its whole text, or by text ending in a '|' followed by the label.
                RightClickButton2 button = Array.FindLast(UnityEngine.Object.FindObjectsOfType<RightClickButton2>(), b => b.GetComponent<TextButton>().Text == label || b.GetComponent<TextButton>().Text.EndsWith("|" + label));
                Assert.True(button != null, label);
                // Labels before the last are hovered, not clicked, which opens their sub-menus.
                // Two frames let each one appear before the next label is searched.
                if (i < labels.Length - 1)
                {
                    ExecuteEvents.Execute(button.gameObject, new PointerEventData(EventSystem.current), ExecuteEvents.pointerEnterHandler);
                    EngineHost.RunFrames(2);
                }
                else
                    Click(button.gameObject);
            }
        }

        /// <summary>The preset's row of the ambience menu clicked, and "Add to player" chosen.</summary>
        static void AddToPlayer(Transform audio, string name)
        {
            // The menu's rows appear over frames, so the row is waited for up to 30 frames. If it
            // never comes, Array.Find returns null and the click throws.
            RunUntil(() => Array.Exists(At(audio, "AmbienceMenu/Files").GetComponentsInChildren<TextButton>(), b => b.Text == name), 30);
            Click(Array.Find(At(audio, "AmbienceMenu/Files").GetComponentsInChildren<TextButton>(), b => b.Text == name).gameObject);
            Choose("Add to player");
            EngineHost.RunFrames(3);
        }

        /// <summary>The preset added to the player and its mix row's tracks opened; returns the track rows.</summary>
        static AmbienceTrackButton[] OpenTracks(Transform audio, string name)
        {
            AddToPlayer(audio, name);
            // The mixer row is matched by its name, and its arrow unfolds the track rows in the
            // same holder.
            AmbienceMixerButton mix = Array.Find(At(audio, "ActiveAmbiences/Holder").GetComponentsInChildren<AmbienceMixerButton>(), m => m.nameText.Text == name);
            Click(mix.arrow.gameObject);
            EngineHost.RunFrames(3);
            // Every track row in the holder is returned, including those of other presets already
            // in the player.
            return At(audio, "ActiveAmbiences/Holder").GetComponentsInChildren<AmbienceTrackButton>();
        }

        /// <summary>A palette with its meta in the palettes folder, as the palette menu lists them.</summary>
        static void SavePalette(SFXPalette palette)
        {
            // The file name comes from the palette's Name, and the meta sits beside it with the
            // .rwmeta extension.
            string path = FilePathLocation.ReturnSFXPaletteBasePath() + palette.Name + ".rwsfx";
            FilesManager.SaveFile(palette, path);
            FilesManager.SaveFile(new ArkenSFXPaletteMeta(palette), Path.ChangeExtension(path, ".rwmeta"));
        }

        /// <summary>The palette's row of the palette menu clicked; returns its first effect's row once listed.</summary>
        static UnassignedSFXButton OpenPalette(Transform audio, SFXPalette palette)
        {
            // Waits up to 30 frames for the palette's row, then clicks it to open the palette in
            // its panel.
            RunUntil(() => Array.Exists(At(audio, "SFXPaletteMenu/Files").GetComponentsInChildren<TextButton>(), b => b.Text == palette.Name), 30);
            Click(Array.Find(At(audio, "SFXPaletteMenu/Files").GetComponentsInChildren<TextButton>(), b => b.Text == palette.Name).gameObject);
            // Waits up to 30 frames for the first unassigned effect row. If none came, the result
            // is null.
            RunUntil(() => At(audio, "SFXPalettePanel/Unassigned").GetComponentInChildren<UnassignedSFXButton>() != null, 30);
            return At(audio, "SFXPalettePanel/Unassigned").GetComponentInChildren<UnassignedSFXButton>();
        }

        /// <summary>A playlist of the songs, with its meta, in the playlists folder the playlist menu lists.</summary>
        static void SavePlaylist(string name, params ContentItem[] songs)
        {
            // Songs are added in the order given, and the meta is built from the filled playlist.
            ArkenPlaylist playlist = new ArkenPlaylist(name);
            foreach (ContentItem song in songs) playlist.AddSong(song);
            string path = FilePathLocation.ReturnPlaylistBasePath() + name + ".rwpl";
            FilesManager.SaveFile(playlist, path);
            FilesManager.SaveFile(new ArkenPlaylistMeta(playlist), Path.ChangeExtension(path, ".rwmeta"));
        }

        /// <summary>The playlist's row of the playlist menu clicked: it opens in the playlist panel.</summary>
        static void OpenPlaylist(Transform audio, string name)
        {
            // Waits for the playlist's row, clicks it, and runs five frames so the panel fills.
            RunUntil(() => Array.Exists(At(audio, "PlaylistMenu/Files").GetComponentsInChildren<TextButton>(), b => b.Text == name), 30);
            Click(Array.Find(At(audio, "PlaylistMenu/Files").GetComponentsInChildren<TextButton>(), b => b.Text == name).gameObject);
            EngineHost.RunFrames(5);
        }
    }
}
