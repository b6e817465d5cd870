/*
 * End-to-end checks of two audio panels, driven by synthetic pointer events, forced hotkeys and
 * counted engine frames. AudioPanelTests loads the Toolkit's main scene on its own, in a temp
 * folder it deletes afterwards, and checks the speaker's hover-and-leave timing and the Launcher's
 * volume sliders. AmbienceWindowTests starts from the shared Toolkit fixture and opens the
 * Ambience window with Ctrl+Alt+2, after ambience presets are switched on through the same
 * "AMBON|path" hotkey strings that links send. It then checks the window's mix rows and the
 * prompts that the links show. Every assertion follows a fixed number of frames, so the timings
 * here are counted in frames, not seconds.
 */
using System;
using System.IO;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using Xunit;

namespace Tests.Arken.Audio
{
    /// <summary>
    /// Audio panels reached from their program's start: the Toolkit's volume panel (the mixer the speaker opens) and the
    /// Launcher's audio settings page.
    /// </summary>
    [Collection("Engine")]
    public class AudioPanelTests : IDisposable
    {
        /// <summary>
        /// A new GUID per test instance gives each test its own data folder, so files saved by one
        /// test are never seen by another.
        /// </summary>
        readonly string folder = Path.Combine(Path.GetTempPath(), "arken-audio-panels-" + Guid.NewGuid().ToString("N"));

        public void Dispose()
        {
            // The engine is reset before the folder goes. A delete that fails with IOException is
            // swallowed, so teardown never fails a test that otherwise passed.
            EngineHost.Reset();
            try { Directory.Delete(folder, true); } catch (IOException) { }
        }

        /// <summary>The Toolkit's main scene in a fresh data folder, past the first-run accessibility offer.</summary>
        void LoadMainScene()
        {
            // The engine host is reset before the paths are set, and the paths are set before the
            // config starts. The config and library therefore live in this test's folder, not in
            // whatever an earlier test left.
            EngineHost.Reset();
            Directory.CreateDirectory(folder);
            FilePathLocation.SetPaths(folder);
            ConfigFileManager.Initialize();
            // With the first-run flag already false, the main scene opens straight to its menus,
            // with no prompt in front of the speaker.
            ConfigFileManager.SetConfigVariable("FirstTimeAccessibilityNew", false);
            DrasavoLibraryUpgrade.Initialize();
            DrasavoIndex.Initialize();
            ToolkitScenes.Register();
            UnityEngine.SceneManagement.SceneManager.LoadScene("MainMenu2");
            // Three frames let the scene's objects start before the test looks them up.
            EngineHost.RunFrames(3);
        }

        [Fact]
        public void SpeakerOpensTheVolumePanelOnHoverAndOnItsHotkey()
        {
            LoadMainScene();
            CartographerTierMenuActivation menu = UnityEngine.Object.FindObjectOfType<CartographerTierMenuActivation>();
            // A left click on the audio tier button opens the Audio tab. The speaker and the mixer
            // are then looked up under the tab's first panel object.
            ExecuteEvents.Execute(menu.t1Audio.gameObject, new PointerEventData(EventSystem.current) { button = PointerEventData.InputButton.Left }, ExecuteEvents.pointerClickHandler);
            EngineHost.RunFrames(3);
            Transform audio = menu.t1Audio.objs[0].transform;
            GameObject speaker = audio.Find("GlobalMute").gameObject;
            GameObject volume = audio.Find("Mixer").gameObject;
            Assert.NotNull(volume.transform.Find("MasterVolume").GetComponent<MusicMasterSlider>());

            // The pointer leaves the speaker: the panel closes once the leave time has passed, not before.
            PointerEventData pointer = new PointerEventData(EventSystem.current);
            ExecuteEvents.Execute(speaker, pointer, ExecuteEvents.pointerExitHandler);
            EngineHost.RunFrames(10);
            // Ten frames after the exit, the panel is still shown, so the leave time is longer
            // than ten frames.
            Assert.True(volume.activeSelf);
            EngineHost.RunFrames(60);
            // After seventy frames in all, the panel has closed, so the leave time ends somewhere
            // between frame 10 and frame 70.
            Assert.False(volume.activeSelf);
            ExecuteEvents.Execute(speaker, pointer, ExecuteEvents.pointerEnterHandler);
            // No frame is run here: entering the speaker must show the panel at once, inside the
            // event handler.
            Assert.True(volume.activeSelf);
            // Back within the leave time, the panel stays.
            ExecuteEvents.Execute(speaker, pointer, ExecuteEvents.pointerExitHandler);
            EngineHost.RunFrames(10);
            ExecuteEvents.Execute(speaker, pointer, ExecuteEvents.pointerEnterHandler);
            EngineHost.RunFrames(60);
            // The pointer came back after only ten frames, so the pending close is dropped, and
            // sixty more frames do not close the panel.
            Assert.True(volume.activeSelf);

            // The hotkey closes and opens it.
            InputManager.ExternalHotkeyPress("Open volume panel");
            // The hotkey is fired by its action name and toggles the panel: first off from shown,
            // then on again.
            Assert.False(volume.activeSelf);
            InputManager.ExternalHotkeyPress("Open volume panel");
            Assert.True(volume.activeSelf);
        }

        [Fact]
        public void LauncherAudioSettingsShowTheStoredVolumesAndSetTheUIVolume()
        {
            // The Launcher runs offline, and disposing the run tears it down even when an
            // assertion fails.
            using (var run = new Tests.Arken.Launcher.LauncherRun(online: false))
            {
                // The music level is stored before the audio page opens, so the page's sliders
                // read it when they are built.
                ConfigFileManager.SetConfigVariable("MusicVolume", 0.3f);
                run.OpenPage("t1Settings", "t2SettingsAudio");
                Slider ui = run.Find("UIVolume").GetComponent<Slider>();
                Assert.True(ui.gameObject.activeInHierarchy);
                // UIVolume was never stored, so the slider shows 1, the same default that
                // GetVariable is given below.
                Assert.Equal(1f, ui.value);
                Assert.Equal(0.3f, run.Find("MusicVolume").GetComponent<Slider>().value);

                PointerEventData data = new PointerEventData(EventSystem.current) { button = PointerEventData.InputButton.Left };
                ExecuteEvents.Execute(ui.gameObject, data, ExecuteEvents.pointerDownHandler);
                ui.value = 0.4f;
                // The value is changed between pointer down and pointer up, so the handler that
                // saves on release sees 0.4.
                ExecuteEvents.Execute<IPointerUpHandler>(ui.gameObject, data, (h, d) => h.OnPointerUp((PointerEventData)d));
                EngineHost.RunFrame();
                Assert.Equal(0.4f, ConfigFileManager.GetVariable("UIVolume", 1f));
                // The release must do two things: write the config and set the UI sound manager's
                // live volume.
                Assert.Equal(0.4f, UISoundManager.UIVolume);
            }
        }
    }

    /// <summary>The Ambience window in the Toolkit's running main scene, started behind the gate.</summary>
    public class AmbienceWindowTests : Tests.Arken.Core.ToolkitFolder
    {
        /// <summary>
        /// Each test gets a running Toolkit main scene, with the hotkey subscribers of earlier
        /// tests removed first.
        /// </summary>
        public AmbienceWindowTests()
        {
            // The static hotkey event's backing field is set to null through reflection, which
            // drops every subscriber left by earlier tests. This happens before StartMainScene, so
            // only this start's handlers answer the hotkeys.
            typeof(InputManager).GetField("OnHotkeyPressed", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Static).SetValue(null, null);
            StartMainScene();
        }

        static void Click(GameObject target)
        {
            // A left click with no press or release, followed by two frames for the UI to react.
            ExecuteEvents.Execute(target, new PointerEventData(EventSystem.current) { button = PointerEventData.InputButton.Left }, ExecuteEvents.pointerClickHandler);
            EngineHost.RunFrames(2);
        }

        /// <summary>Ctrl+Alt+2 opens the Ambience window with a row per playing preset; its clear-all empties the mix.</summary>
        [Fact]
        public void HotkeyOpensTheAmbienceWindowWhoseMixClears()
        {
            AudioTests.SavePreset("Storm", AudioTests.SaveSFX("Rain", 1f, "Rain 1"));
            // The hotkey string joins the action AMBON and the preset's path under the data folder
            // with a bar, which is the same form that a copied turn-on link carries.
            InputManager.ExternalHotkeyPress("AMBON|MyAssets/AmbiencePresets/Storm.rwamb");
            EngineHost.RunFrames(5);
            Assert.Single(AmbiencePlayer.ActiveAmbiences);

            // The three keys are held for one frame and then released, so the frames after it see
            // them up again.
            foreach (KeyCode k in new[] { KeyCode.LeftControl, KeyCode.LeftAlt, KeyCode.Alpha2 }) Input.SetKey(k, true);
            EngineHost.RunFrame();
            foreach (KeyCode k in new[] { KeyCode.LeftControl, KeyCode.LeftAlt, KeyCode.Alpha2 }) Input.SetKey(k, false);
            EngineHost.RunFrames(3);

            Assert.True(WindowManager.WindowOpened("Ambience", "ambience"));
            ArkenWindowUI window = Array.Find(UnityEngine.Object.FindObjectsOfType<ArkenWindowUI>(), w => w.windowName == "Ambience");
            Transform mix = window.transform.Find("ActiveAmbiences");
            // Exactly one mix row is expected, for the one preset that is playing.
            AmbienceMixerButton row = Assert.Single(mix.Find("Holder").GetComponentsInChildren<AmbienceMixerButton>());
            Assert.Equal("Storm", row.nameText.Text);

            // Clear-all must empty both the player's list and the window's rows.
            Click(mix.Find("ClearAll").gameObject);
            EngineHost.RunFrames(3);
            Assert.Empty(AmbiencePlayer.ActiveAmbiences);
            Assert.Empty(mix.Find("Holder").GetComponentsInChildren<AmbienceMixerButton>());

            // A preset played while it is open gets its row; the header's close button closes it.
            InputManager.ExternalHotkeyPress("AMBON|MyAssets/AmbiencePresets/Storm.rwamb");
            EngineHost.RunFrames(3);
            Assert.Single(mix.Find("Holder").GetComponentsInChildren<AmbienceMixerButton>());
            Click(window.transform.Find("Header/Close").gameObject);
            EngineHost.RunFrames(3);
            Assert.False(WindowManager.WindowOpened("Ambience", "ambience"));
            // Closing the window stops no sound: the preset added again is still active.
            Assert.Single(AmbiencePlayer.ActiveAmbiences);
        }

        /// <summary>Once the Ambience window has been opened and closed, the links still switch the preset, with its prompt.</summary>
        [Fact]
        public void AmbienceLinksAfterTheAmbienceWindowClosedSwitchThePresetWithItsPrompt()
        {
            AudioTests.SavePreset("Storm", AudioTests.SaveSFX("Rain", 1f, "Rain 1"));
            foreach (KeyCode k in new[] { KeyCode.LeftControl, KeyCode.LeftAlt, KeyCode.Alpha2 }) Input.SetKey(k, true);
            EngineHost.RunFrame();
            foreach (KeyCode k in new[] { KeyCode.LeftControl, KeyCode.LeftAlt, KeyCode.Alpha2 }) Input.SetKey(k, false);
            EngineHost.RunFrames(3);
            // The window is opened by the key chord and closed at once with its header button. The
            // links are tried only after that.
            Click(Array.Find(UnityEngine.Object.FindObjectsOfType<ArkenWindowUI>(), w => w.windowName == "Ambience").transform.Find("Header/Close").gameObject);
            EngineHost.RunFrames(3);
            // The check is true when any TempPromptObject on screen shows exactly this text.
            Func<string, bool> prompted = text => Array.Exists(UnityEngine.Object.FindObjectsOfType<TempPromptObject>(), p => p.promptText.Text == text);

            InputManager.ExternalHotkeyPress("AMBON|MyAssets/AmbiencePresets/Storm.rwamb");
            EngineHost.RunFrames(3);
            Assert.Single(AmbiencePlayer.ActiveAmbiences);
            // Switching a preset on through the link shows "Ambience added: " followed by the
            // preset's name.
            Assert.True(prompted("Ambience added: Storm"));
            InputManager.ExternalHotkeyPress("AMBOFF|MyAssets/AmbiencePresets/Storm.rwamb");
            EngineHost.RunFrames(3);
            Assert.Empty(AmbiencePlayer.ActiveAmbiences);
            Assert.True(prompted("Ambience removed: Storm"));
        }
    }
}
