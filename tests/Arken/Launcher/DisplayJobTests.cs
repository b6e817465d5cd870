using System.IO;
using System.Linq;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using Xunit;

namespace Tests.Arken.Launcher
{
    /// <summary>The main display, extra screens, screen profiles and the player screen in the running Toolkit.</summary>
    public class DisplayJobTests : Tests.Arken.Core.ToolkitFolder
    {
        public DisplayJobTests()
        {
            Display.Connect(1280, 720);
            try { StartMainScene(); }
            catch { Dispose(); throw; }
        }

        /// <summary>The display settings, opened with their menu hotkey.</summary>
        static GMScreenDisplay OpenDisplaySettings()
        {
            InputManager.ExternalHotkeyPress("Menu - Settings - Display");
            EngineHost.RunFrame();
            var panel = Object.FindObjectOfType<GMScreenDisplay>();
            Assert.NotNull(panel);
            return panel;
        }

        static T Field<T>(object o, string name)
        {
            return (T)o.GetType().GetField(name, System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance).GetValue(o);
        }

        static void Click(Component c)
        {
            ExecuteEvents.Execute(c.gameObject, new PointerEventData(EventSystem.current) { button = PointerEventData.InputButton.Left }, ExecuteEvents.pointerClickHandler);
        }

        [Fact] // A resolution and windowed mode picked in the display settings are applied and kept; the UI size follows its dropdown
        public void PickedResolutionIsAppliedAndSaved()
        {
            var panel = OpenDisplaySettings();
            var resolutions = Field<TMP_Dropdown>(panel, "resolutions");
            Field<TMP_Dropdown>(panel, "fullscreenDropdown").value = 1;
            resolutions.value = resolutions.options.FindIndex(o => o.text == "1600 x 900");
            Assert.Equal(1600, Screen.width);
            Assert.Equal(900, Screen.height);
            Assert.False(Screen.fullScreen);
            Assert.Equal(1600, ConfigFileManager.GetVariable("MainScreenX", 0));
            Assert.Equal(1, ConfigFileManager.GetVariable("MainScreenFullscreen", 0));

            resolutions.value = resolutions.options.FindIndex(o => o.text == "1280 x 720");
            Assert.Equal(1366, Screen.width); // never below 1366 x 768
            Assert.Equal(768, Screen.height);

            Field<ArkenDropdown>(panel, "uiSizeOption").value = 2;
            Assert.Equal(2, UISettings.UISize);

            // The next start applies the saved size.
            Screen.SetResolution(1920, 1080, true);
            new GameObject("SetSavedResolution", typeof(SetSavedResolution));
            EngineHost.RunFrame();
            Assert.Equal(1366, Screen.width);
            Assert.False(Screen.fullScreen);
        }

        /// <summary>The player screen widget's chooser makes the second screen the player screen, 40 x 22.5 in the units given (0 centimetres, 1 inches), a square 1.</summary>
        internal static void ActivatePlayerScreen(int units)
        {
            Click(Object.FindObjectOfType<PlayerScreenWidget>().activateDisplayBtn);
            EngineHost.RunFrame();
            var chooser = Object.FindObjectOfType<AddNewScreenPanel>();
            Click(chooser.screenHolder.GetComponentsInChildren<ScreenSelectionButton>().Single(b => b.screenNumber.Text == "2").btn);
            Click(chooser.playerScreenFunctionBtn);
            var second = chooser.secondScreenPanel;
            Field<TMP_InputField>(second, "widthField").text = "40";
            Field<TMP_InputField>(second, "heightField").text = "22.5";
            Field<TMP_Dropdown>(second, "unitTypeDropdown").value = units;
            Field<TMP_InputField>(second, "squareSizeField").text = "1";
            Click(chooser.activateScreenBtn.GetComponent<UnityEngine.UI.Button>());
            EngineHost.RunFrame();
        }

        static ActiveDisplayUI PlayerScreenRow()
        {
            return OpenDisplaySettings().activeScreensHolder.GetComponentsInChildren<ActiveDisplayUI>().Single(r => r.displayNoText.Text == "1");
        }

        [Fact] // The player screen widget's chooser puts the player view on the second screen, sized so a square is an inch; its row's Apply keeps that size
        public void SecondScreenBecomesThePlayerScreen()
        {
            ActivatePlayerScreen(1);

            Assert.True(Display.displays[1].active);
            Assert.True(DisplayManager.PlayerScreenActivated);
            Assert.Equal(1, DisplayManager.PlayerScreenNumber);
            Assert.Equal(DisplayManager.DisplayType.PlayerScreen, DisplayManager.ActiveDisplayForDisplayNo(1).DisplayType);
            Camera player = CameraManagement.GetCamera(CameraManagement.Cameras.Player);
            Assert.Equal(28.8f, player.orthographicSize, 3); // 22.5 squares high: half of it, 2.56 units a square
            Assert.Equal(1, player.targetDisplay);
            Assert.Equal(1, GameObject.FindWithTag("PlayerCanvas").GetComponent<Canvas>().targetDisplay);
            Assert.Equal("40", ConfigFileManager.GetVariable("SecondScreenX", ""));
            Assert.False(Object.FindObjectOfType<PlayerScreenWidget>().activateDisplayBtn.interactable); // OnPlayerScreenActivated
            Assert.Null(Object.FindObjectOfType<AddNewScreenPanel>());

            // Its row in the display settings shows inches; Apply with its values unchanged keeps the camera size.
            var row = PlayerScreenRow();
            Assert.Equal("Inches", row.unitsDropdown.options[row.unitsDropdown.value].text);
            Click(row.transform.Find("Apply").GetComponent<TextButton>());
            EngineHost.RunFrame();
            Assert.Equal(28.8f, player.orthographicSize, 3);
        }

        [Theory] // The player screen's row in the display settings shows the unit it holds
        [InlineData(0, "Centimetres")]
        [InlineData(1, "Inches")]
        public void PlayerScreenRowShowsItsUnit(int units, string shown)
        {
            ActivatePlayerScreen(units);
            var row = PlayerScreenRow();
            EngineHost.RunFrame();
            Assert.Equal(shown, row.unitsDropdown.captionText.text);
        }

        [Fact] // The chooser's mode buttons are hidden until a screen is picked; "Player screen" then opens its properties with no error
        public void ChooserModesShowOnceAScreenIsPicked()
        {
            Click(Object.FindObjectOfType<PlayerScreenWidget>().activateDisplayBtn);
            EngineHost.RunFrame();
            var chooser = Object.FindObjectOfType<AddNewScreenPanel>();
            Assert.False(chooser.playerScreenFunctionBtn.gameObject.activeInHierarchy);
            Assert.False(chooser.gmScreenFunctionBtn.gameObject.activeInHierarchy);
            var thrown = new System.Collections.Generic.List<string>();
            Application.LogCallback onLog = (message, stack, type) => { if (type == LogType.Exception) thrown.Add(message); };
            Application.logMessageReceived += onLog;
            try
            {
                Click(chooser.playerScreenFunctionBtn); // hidden: no click reaches it
                Click(chooser.screenHolder.GetComponentsInChildren<ScreenSelectionButton>().Single(b => b.screenNumber.Text == "2").btn);
                Assert.True(chooser.gmScreenFunctionBtn.gameObject.activeInHierarchy);
                Click(chooser.playerScreenFunctionBtn);
            }
            finally { Application.logMessageReceived -= onLog; }
            Assert.Empty(thrown);
            Assert.True(chooser.screenPropertiesPlayer.activeSelf);
            Assert.True(chooser.activateScreenBtn.activeSelf);
        }

        [Fact] // The chooser's units dropdown shows the unit picked in words
        public void ChooserUnitsShowThePickedUnit()
        {
            Click(Object.FindObjectOfType<PlayerScreenWidget>().activateDisplayBtn);
            EngineHost.RunFrame();
            var chooser = Object.FindObjectOfType<AddNewScreenPanel>();
            Click(chooser.screenHolder.GetComponentsInChildren<ScreenSelectionButton>().Single(b => b.screenNumber.Text == "2").btn);
            Click(chooser.playerScreenFunctionBtn);
            var units = Field<TMP_Dropdown>(chooser.secondScreenPanel, "unitTypeDropdown");
            units.value = 1;
            Assert.Equal("Inches", units.captionText.text);
        }

        [Fact] // The chooser opened shows the stored unit in its units caption before any pick
        public void ChooserUnitsShowTheStoredUnitBeforeAPick()
        {
            Click(Object.FindObjectOfType<PlayerScreenWidget>().activateDisplayBtn);
            EngineHost.RunFrame();
            var chooser = Object.FindObjectOfType<AddNewScreenPanel>();
            Assert.Equal("Centimetres", Field<TMP_Dropdown>(chooser.secondScreenPanel, "unitTypeDropdown").captionText.text);
        }

        [Fact] // The chooser's stream entry is labelled with the stream's name
        public void ChooserStreamEntryNamesTheStream()
        {
            Click(Object.FindObjectOfType<PlayerScreenWidget>().activateDisplayBtn);
            EngineHost.RunFrame();
            var chooser = Object.FindObjectOfType<AddNewScreenPanel>();
            Assert.Equal("Local Streaming", chooser.screenHolder.GetComponentsInChildren<ScreenSelectionButton>().Last().screenNumber.Text);
        }

        [Fact] // Choosing local streaming starts the bundled web server and the signaling, shows this machine's address and sizes the stream
        public void LocalStreamingStartsTheWebServer()
        {
            string server = Application.streamingAssetsPath + "/StreamingWebserver/Windows/DrasavoWebServer.exe";
            Directory.CreateDirectory(Path.GetDirectoryName(server));
            File.Copy("/bin/true", server);
            var log = new System.Collections.Generic.List<string>();
            Application.LogCallback onLog = (message, stack, type) => log.Add(message);
            Application.logMessageReceived += onLog;
            try
            {
                Click(Object.FindObjectOfType<PlayerScreenWidget>().activateDisplayBtn);
                EngineHost.RunFrame();
                var chooser = Object.FindObjectOfType<AddNewScreenPanel>();
                Click(chooser.screenHolder.GetComponentsInChildren<ScreenSelectionButton>().Last().btn);
                Click(chooser.playerScreenFunctionBtn);
                var second = chooser.secondScreenPanel;
                Assert.Equal(NetworkUtilities.GetLocalIPAddress(), second.localIPAddress.Text);
                Field<TMP_InputField>(second, "squareSizeField").text = "1";
                Field<ArkenDropdown>(second, "streamSizeDropdown").value = 2;
                Field<TMP_InputField>(second, "streamFramerateField").text = "25";
                Click(chooser.activateScreenBtn.GetComponent<UnityEngine.UI.Button>());
            }
            finally { Application.logMessageReceived -= onLog; }

            Assert.Contains("Process Started: " + server, log);
            Assert.True(PlayerScreenStreaming.instance.isStreaming);
            Assert.Equal(new Vector2Int(1280, 720), PlayerScreenStreaming.instance.videoStream.textureSize);
            Assert.Equal(25, PlayerScreenStreaming.instance.framerate);
            Assert.Equal(-1, DisplayManager.PlayerScreenNumber);

            // The stream's row in the display settings stops it.
            var row = OpenDisplaySettings().activeScreensHolder.GetComponentsInChildren<ActiveDisplayUI>().Single(r => r.displayNoText.Text == "-1");
            Assert.True(row.streamHolderGameobject.activeSelf);
            Click(row.streamHolderGameobject.transform.Find("StopStream"));
            Assert.False(PlayerScreenStreaming.instance.isStreaming);
            Assert.False(DisplayManager.PlayerScreenActivated);
        }

        [Fact] // A saved screen profile is listed, selecting it (confirmed) brings its screens back, and its delete button removes it
        public void SavedScreenProfileIsRestored()
        {
            var panel = OpenDisplaySettings();
            DisplayManager.SetMainDisplayProperties(0, 1600, 900, false);
            DisplayManager.ActivateDisplay(1, "Table");
            Click(panel.transform.Find("SaveScreenProfile"));
            EngineHost.RunFrame();
            Object.FindObjectOfType<TextEntryPrompt>().textInput.text = "Game Night";
            Input.SetKey(KeyCode.Return, true);
            EngineHost.RunFrame();
            Input.SetKey(KeyCode.Return, false);
            EngineHost.RunFrames(2);
            Assert.True(File.Exists(FilePathLocation.miscPath + Utilities.AllowableFilenameString("Game Night") + ".rwsp"));
            var button = panel.screenProfilesHolder.GetComponentInChildren<ScreenProfileButton>();
            Assert.Equal("Game Night", button.myBtn.Text);

            DisplayManager.SetMainDisplayProperties(0, 1920, 1080, true);
            DisplayManager.DeactivateDisplay(1);
            Click(button.myBtn);
            EngineHost.RunFrame();
            LauncherRun.Answer();
            Assert.Equal(1600, Screen.width);
            Assert.False(Screen.fullScreen);
            Assert.Equal("Table", DisplayManager.ActiveDisplayForDisplayNo(1).Name);
            Assert.True(DisplayManager.DisplayActivated(1));

            // Its row's delete button, confirmed, removes the file and the row.
            Click(button.transform.Find("Delete"));
            EngineHost.RunFrame();
            LauncherRun.Answer();
            EngineHost.RunFrame();
            Assert.False(File.Exists(FilePathLocation.miscPath + Utilities.AllowableFilenameString("Game Night") + ".rwsp"));
            Assert.Null(panel.screenProfilesHolder.GetComponentInChildren<ScreenProfileButton>());
        }

        [Fact] // The player screen's hotkeys set its filter on the shader and its overlay; the widget's buttons; an image's link shows it to the players
        public void PlayerScreenHotkeysSetFilterAndOverlay()
        {
            var screen = GameObject.FindWithTag("PlayerCanvas").GetComponent<PlayerScreen>();
            InputManager.ExternalHotkeyPress("Player Map Filter: Sepia");
            EngineHost.RunFrame();
            Assert.Equal(2, MapOptions.playerMapFilter);
            Assert.Equal(2f, screen.filterImage.material.GetFloat("_FilterMode"));
            InputManager.ExternalHotkeyPress("Enable Player Map Overlay");
            EngineHost.RunFrame();
            Assert.True(MapOptions.playerMapOverlayActive);

            // The widget's buttons: the view box and hiding the view from the players.
            var widget = Object.FindObjectOfType<PlayerScreenWidget>();
            bool boxShown = widget.playerViewBox.activeSelf, hidden = MapOptions.playerMapHidden;
            Click(widget.playerScreenBtn);
            Assert.Equal(!boxShown, widget.playerViewBox.activeSelf);
            Assert.Equal(!boxShown, widget.playerScreenBtn.toggledOn);
            Click(widget.transform.Find("HideView"));
            Assert.Equal(!hidden, MapOptions.playerMapHidden);
            Click(widget.transform.Find("HideView"));
            InputManager.ExternalHotkeyPress("Player Map Filter: None");
            InputManager.ExternalHotkeyPress("Disable Player Map Overlay");
            EngineHost.RunFrame();

            // An image shown to the players through its link: framed and scaled up to at least 1920 wide.
            DisplayManager.ActivateDisplay(1, "PlayerScreen");
            string folder = FilePathLocation.ReturnCartographerMediaPath("", "");
            var tile = new DrasavoTileUpgrade("Poster", "", "", DrasavoTileUpgrade.TileCategory.Image);
            var media = new DrasavoImage();
            media.SetTexRAW(new byte[1000 * 800 * 4], 1000, 800);
            tile.SetObjectContent(media);
            FilesManager.SaveFile(tile, folder + "Poster.rwfile");
            FilesManager.SaveFile(new ArkenTileMeta(tile), folder + "Poster.rwmeta");
            InputManager.ExternalHotkeyPress("SHOW|" + (folder + "Poster.rwmeta").Substring(FilePathLocation.dataPath.Length));
            EngineHost.RunFrames(2);
            var window = CanvasManager.ExtendedCanvasForDisplay(1).popupCanvas.GetComponentInChildren<PlayerScreenImageWindow>();
            Assert.Equal(NoteDefaultValues._mediaFrameDefaultColor, window.frame.color);
            Assert.Equal(new Vector2(2020, 1636), window.t.sizeDelta);
        }

        [Fact] // The map settings' staff switches stay for a staff account, also while it simulates a player, and go for others
        public void StaffOnlyElementsFollowTheAccount()
        {
            try
            {
                AccountManager.SetUser("StaffOne");
                InputManager.ExternalHotkeyPress("Menu - Settings - Map");
                EngineHost.RunFrame();
                var admin = Object.FindObjectOfType<AdminSettingsPanel>();
                Assert.NotNull(admin);
                Assert.False(admin.playerSimulateToggle.isOn);
                Click(admin.playerSimulateToggle);
                EngineHost.RunFrame();
                Assert.True(AdminSettings.simulatePlayer);
                Assert.False(AccountManager.AdminUser);
                Assert.True(admin.gameObject.activeSelf);

                AccountManager.SetUser("tester");
                EngineHost.RunFrame();
                Assert.False(admin.gameObject.activeSelf);
            }
            finally { AdminSettings.simulatePlayer = false; AccountManager.SetUser("tester"); }
        }
    }
}

namespace Tests.Arken.Launcher
{
    public class StartupScreenProfileTests : Tests.Arken.Core.ToolkitFolder
    {
        [Fact] // The Toolkit shows its installed version, decrypted from the version file beside it
        public void ToolkitShowsItsVersion()
        {
            LauncherRun.WriteVersion(App, "5.6.7");
            StartMainScene();
            Assert.Equal("v.5.6.7", Object.FindObjectOfType<UpdateVersionText>().GetComponent<TextMeshProUGUI>().text);
        }

        [Fact] // At start a saved profile is offered; the chosen one is activated and the offer turned off
        public void StartOffersTheSavedProfiles()
        {
            DisplayManager.Initialize();
            DisplayManager.ActiveDisplayForDisplayName("GMScreen").SetGMScreenProperties(1600, 900, false);
            string misc = Path.Combine(folder, "data", "MyAssets", "Misc");
            Directory.CreateDirectory(misc);
            // As a former run saved it (FilesManager.SaveFile writes the binary form).
            using (var file = File.Create(Path.Combine(misc, Utilities.AllowableFilenameString("Game Night") + ".rwsp")))
                new System.Runtime.Serialization.Formatters.Binary.BinaryFormatter().Serialize(file, new ScreenProfile("Game Night"));
            StartMainScene();

            var offer = Object.FindObjectOfType<StartupScreenProfilePanel>();
            Assert.Equal("Game Night", offer.screenProfileDropdown.options[1].text);
            offer.screenProfileDropdown.value = 1;
            LauncherRun.Click(offer.dontshowAgainCheckbox.gameObject);
            LauncherRun.Click(offer.activateButton.gameObject);
            EngineHost.RunFrame();
            Assert.Equal(1600, Screen.width);
            Assert.False(Screen.fullScreen);
            Assert.False(ConfigFileManager.GetVariable("ShowStartupScreenProfile", true));
            Assert.Null(Object.FindObjectOfType<StartupScreenProfilePanel>());
        }
    }
}
