using System;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using extOSC;
using UnityEngine;
using UnityEngine.EventSystems;
using Xunit;

namespace Tests.Arken.Launcher
{
    /// <summary>
    /// The Toolkit's main scene with its LAN ends on loopback ports of this test: the OSC receiver,
    /// the discovery listener, the broadcast target, and a touch client (or hotkey app) played by
    /// the test on its own UDP socket.
    /// </summary>
    public class TouchClientJobTests : Tests.Arken.Core.ToolkitFolder, IDisposable
    {
        readonly int oscPort = FreePort(), discoveryPort = FreePort(), broadcastPort = FreePort();
        readonly UdpClient device = new UdpClient(new IPEndPoint(IPAddress.Loopback, 0));

        public TouchClientJobTests()
        {
            Environment.SetEnvironmentVariable("ARKEN_OSC_PORT", oscPort.ToString());
            Environment.SetEnvironmentVariable("ARKEN_DISCOVERY_PORT", discoveryPort.ToString());
            Environment.SetEnvironmentVariable("ARKEN_BROADCAST_PORT", broadcastPort.ToString());
            Environment.SetEnvironmentVariable("ARKEN_OSC_REMOTE_PORT", ((IPEndPoint)device.Client.LocalEndPoint).Port.ToString());
            try { StartMainScene(); }
            catch { Dispose(); throw; }
        }

        public new void Dispose()
        {
            foreach (string s in new[] { "ARKEN_OSC_PORT", "ARKEN_DISCOVERY_PORT", "ARKEN_BROADCAST_PORT", "ARKEN_OSC_REMOTE_PORT" })
                Environment.SetEnvironmentVariable(s, null);
            device.Close();
            base.Dispose();
        }

        [Fact] // The hotkey app announces itself; a hotkey prompt takes an app button; the app renames an ID and the hotkey follows, saved
        public void HotkeyAppBindsAndRenamesItsButton()
        {
            // The hotkey settings' row for Undo, found by the search field, opens the prompt.
            InputManager.ExternalHotkeyPress("Menu - Settings - Hotkeys");
            EngineHost.RunFrame();
            var panel = UnityEngine.Object.FindObjectOfType<HotkeysPanel>();
            panel.GetComponentsInChildren<TMPro.TMP_InputField>().Single(f => f.name == "Search").text = "Undo";
            Assert.True(RunUntil(() => panel.hotkeyHolder.GetComponentsInChildren<HotkeySettingsButton>().Any(r => r.functionText.Text == "Undo")));
            Click("AddHotkey", panel.hotkeyHolder.GetComponentsInChildren<HotkeySettingsButton>().First(r => r.functionText.Text == "Undo").transform);
            EngineHost.RunFrame();
            Osc("/HKEYAPP", "deck-7");
            var prompt = UnityEngine.Object.FindObjectOfType<HotkeyPrompt>();
            Assert.True(RunUntil(() => prompt.keyText.text == "App: deck-7"));
            LauncherRun.Click(prompt.confirmButton.gameObject);
            Assert.Contains("Undo", HotkeyManager.FunctionForHotkey(new HotkeyManager.Hotkey("deck-7", false, false)));
            Announce("HotkeyApp");
            Assert.True(RunUntil(() => OSCTransmitter.instance.RemoteHost == "127.0.0.1"));
            Osc("/HKEYAPPRENAME", "deck-7|deck-9");
            Assert.True(RunUntil(() => HotkeyManager.FunctionForHotkey(new HotkeyManager.Hotkey("deck-9", false, false)).Contains("Undo")));
            HotkeyManager.ChangeProfile(FilesManager.LoadFile(FilePathLocation.miscPath + HotkeyManager.SelectedProfile + ".rwhk") as HotkeyManager.HotkeyProfile);
            Assert.Equal(new[] { "Undo" }, HotkeyManager.FunctionForHotkey(new HotkeyManager.Hotkey("deck-9", false, false)).ToArray());
            Assert.Empty(HotkeyManager.FunctionForHotkey(new HotkeyManager.Hotkey("deck-7", false, false)));
            // Undo's keyboard binding beside the app button keeps its keys (Ctrl + Z), not the app's ID.
            Assert.Contains("Undo", HotkeyManager.FunctionForHotkey(new HotkeyManager.Hotkey((int)KeyCode.Z, true, false, false, false, false)));
        }

        [Fact] // A touch client's announcement lists it in the touch panel with the widget's notice; the Toolkit announces itself
        public void AnnouncedTouchClientIsListed()
        {
            using (var listener = new UdpClient(new IPEndPoint(IPAddress.Loopback, broadcastPort)))
            {
                var panel = OpenTouchPanel();
                Announce("TouchClient-Table");
                Assert.True(RunUntil(() => TouchClientConnectionManager.DiscoveredTouchClients.Count == 1));
                EngineHost.RunFrame();
                Assert.Equal("Table\n127.0.0.1", panel.touchClientList.GetComponentInChildren<DetectedTouchClientBtn>().clientNameText.Text);
                Assert.True(TouchScreenManager.instance.touchScreenWidget.GetComponent<TouchScreenWidget>().touchNotification.activeSelf);

                EngineHost.FrameDeltaTime = 0.5f;
                EngineHost.RunFrames(8);
                EngineHost.FrameDeltaTime = 1f / 60f;
                var from = new IPEndPoint(IPAddress.Any, 0);
                listener.Client.ReceiveTimeout = 2000;
                Assert.Equal("Toolkit", Encoding.ASCII.GetString(listener.Receive(ref from)));
            }
        }

        /// <summary>Announces a client "Table", clicks its entry in the touch panel and answers the handshake as the client.</summary>
        TouchFogSettingsPanel ConnectListedClient()
        {
            var panel = OpenTouchPanel();
            Announce("TouchClient-Table");
            Assert.True(RunUntil(() => panel.touchClientList.GetComponentInChildren<DetectedTouchClientBtn>() != null));
            ExecuteEvents.Execute(panel.touchClientList.GetComponentInChildren<DetectedTouchClientBtn>().connectBtn.gameObject,
                new PointerEventData(EventSystem.current) { button = PointerEventData.InputButton.Left }, ExecuteEvents.pointerClickHandler);
            Assert.Equal("/TouchClient ToolkitConnection", Received());
            Osc("/TouchClient", "TouchConnected");
            Assert.Equal("/TouchClient ToolkitVerified", Received());
            Osc("/TouchClient", "TouchVerified");
            Assert.True(RunUntil(() => TouchClientConnectionManager.ConnectedTouchClient != null));
            return panel;
        }

        [Fact] // The listed client's button connects through the /TouchClient handshake; the panel renames it and disconnects, telling the client
        public void ListedClientConnectsAndDisconnects()
        {
            var panel = ConnectListedClient();
            Assert.Equal("Table", TouchClientConnectionManager.ConnectedTouchClient.Name);
            Assert.True(panel.touchClientPropertiesHolder.activeSelf);
            Assert.False(panel.detectedTouchClientsHolder.activeSelf);

            Click("Rename", panel.transform);
            EngineHost.RunFrame();
            UnityEngine.Object.FindObjectOfType<TextEntryPrompt>().textInput.text = "Board";
            Input.SetKey(KeyCode.Return, true);
            EngineHost.RunFrame();
            Input.SetKey(KeyCode.Return, false);
            Assert.Equal("/TouchClient Rename:Board", Received());
            Assert.Equal("Board", TouchClientConnectionManager.ConnectedTouchClient.Name);

            Click("Disconnect", panel.transform);
            EngineHost.RunFrame();
            LauncherRun.Answer();
            Assert.Equal("/TouchClient ToolkitDisconnect", Received());
            Assert.Null(TouchClientConnectionManager.ConnectedTouchClient);
            Assert.True(panel.detectedTouchClientsHolder.activeSelf);
        }

        [Fact] // A touch on the client shows a fog-revealing point where the player camera sees it (flipped as set); it goes when touches stop
        public void TouchShowsARevealingPointUntilReleased()
        {
            var panel = ConnectListedClient();
            LauncherRun.Click(panel.flipX.gameObject);
            panel.visionRadius.text = "3";
            Assert.True(ConfigFileManager.GetVariable("TouchFlipX", false));
            EngineHost.RunFrames(6); // input waits five frames after the player view moved
            Osc("/FogOfWarPosition", "2|0.25|0.5");
            GameObject point = TouchScreenManager.instance.touchObjects[2];
            Assert.True(RunUntil(() => point.activeSelf));
            Vector3 expected = CameraManagement.GetCamera(CameraManagement.Cameras.Player).ViewportToWorldPoint(new Vector3(0.75f, 0.5f, 0f));
            Assert.Equal(expected.x, point.transform.position.x, 3);
            Assert.Equal(7.68f, point.GetComponent<FoW.FogOfWarUnit>().radius, 3);
            Assert.True(point.GetComponent<FoW.FogOfWarUnit>().enabled);
            EngineHost.RunFrames(TouchScreenManager.instance.framesBeforeRemoval + 2);
            Assert.False(point.activeSelf);
        }

        [Fact] // A touch on a touch-controlled token drags it after the touch; a barrier between the touch and the token stops it
        public void TouchDragsATokenUntilABarrierIsInTheWay()
        {
            ConnectListedClient();
            MapManagerUpgrade.UnloadMap();
            MapManagerUpgrade.instance.NewMapPublic();
            EngineHost.RunFrames(6); // input waits five frames after the player view moved
            Camera player = CameraManagement.GetCamera(CameraManagement.Cameras.Player);
            Vector2 start = player.ViewportToWorldPoint(new Vector3(0.3f, 0.5f, 0f)), near = player.ViewportToWorldPoint(new Vector3(0.35f, 0.5f, 0f)), beyond = player.ViewportToWorldPoint(new Vector3(0.7f, 0.5f, 0f));

            // The token: a map note whose controllable field takes touch, on the map as the map's loader builds it.
            var fields = new ArkenNoteFieldCategory("Scout");
            fields.AddIconField(-1);
            fields.AddControllableField().SetTouchControl(true);
            var note = new ArkenNoteUpgrade("Scout", fields);
            var meta = new ArkenNoteUpgradeMeta(note);
            string path = FilePathLocation.ReturnNotesPath() + "Map Notes/New Map/Scout";
            FilesManager.SaveFile(note, path + ".rwnote");
            FilesManager.SaveFile(meta, path + ".rwmeta");
            var token = new DrasavoMapTileUpgradeBase(new DrasavoTilePresetContentLink(new ContentItem(path + ".rwmeta", meta)), MapOptions.ObjectPlacementType.ContentLink, MapOptions.PlacementType.Single);
            token.TileInfo.SetPosition(start);
            token.TileInfo.SetMapLevel(MapOptions.mapLevel);
            MapManagerUpgrade.CurrentMap.AddTile(token);
            Assert.True(token.CreateMapTile());

            // The barrier: drawn with the barrier tool across the player view, halfway to the far touch.
            Camera main = CameraManagement.GetCamera(CameraManagement.Cameras.Main);
            Vector2 wall = (near + beyond) / 2f;
            InputManager.ExternalHotkeyPress("Placement: Barrier - Wall");
            Assert.True(MapPlacementOptions.blockMovement);
            foreach (float dy in new[] { -20f, 20f })
            {
                Input.SetMousePosition(main.WorldToScreenPoint(new Vector3(wall.x, wall.y + dy, 0f)));
                EngineHost.RunFrame();
                Input.SetMouseButton(0, true);
                EngineHost.RunFrame();
                Input.SetMouseButton(0, false);
                EngineHost.RunFrame();
            }
            Input.SetKey(KeyCode.Escape, true);
            EngineHost.RunFrame();
            Input.SetKey(KeyCode.Escape, false);

            Touch(0.3f, 10);
            Touch(0.35f, 20);
            Assert.InRange(token.TileInfo.Position.ToVector2().x, near.x - 0.33f, near.x + 0.33f);
            Touch(0.7f, 20);
            Assert.InRange(token.TileInfo.Position.ToVector2().x, near.x - 0.33f, near.x + 0.33f);
        }

        /// <summary>Holds touch 0 at (x, 0.5) of the client's view for some frames.</summary>
        void Touch(float x, int frames)
        {
            for (int i = 0; i < frames; i++)
            {
                Osc("/FogOfWarPosition", "0|" + x + "|0.5");
                Thread.Sleep(5);
                EngineHost.RunFrame();
            }
        }

        [Fact] // With local streaming on, the panel streams the player screen to the client at the client's resolution
        public void PlayerScreenStreamsToTheClient()
        {
            var panel = ConnectListedClient();
            Osc("/TouchClient", "ScreenRes|2048|1536");
            Assert.True(RunUntil(() => TouchClientConnectionManager.ConnectedTouchClient.Resolution.x == 2048));
            // Local streaming chosen for the player screen in the widget's chooser (the bundled web server a stand-in).
            string webServer = Application.streamingAssetsPath + "/StreamingWebserver/Windows/DrasavoWebServer.exe";
            System.IO.Directory.CreateDirectory(System.IO.Path.GetDirectoryName(webServer));
            System.IO.File.Copy("/bin/true", webServer);
            LauncherRun.Click(UnityEngine.Object.FindObjectOfType<PlayerScreenWidget>().activateDisplayBtn.gameObject);
            EngineHost.RunFrame();
            var chooser = UnityEngine.Object.FindObjectOfType<AddNewScreenPanel>();
            LauncherRun.Click(chooser.screenHolder.GetComponentsInChildren<ScreenSelectionButton>().Last().btn.gameObject);
            LauncherRun.Click(chooser.playerScreenFunctionBtn.gameObject);
            chooser.secondScreenPanel.GetComponentsInChildren<TMPro.TMP_InputField>().Single(f => f.name == "squareSizeField").text = "1";
            LauncherRun.Click(chooser.activateScreenBtn);
            Assert.True(PlayerScreenStreaming.instance.isStreaming);
            LauncherRun.Click(panel.streamPlayerScreenBtn.gameObject);
            Assert.Equal("/TouchClient StartStream", Received());
            Assert.Equal(new Vector2Int(2048, 1536), PlayerScreenStreaming.instance.videoStream.textureSize);
            Assert.Equal("Stop player screen stream", panel.streamPlayerScreenBtn.Text);
            LauncherRun.Click(panel.streamPlayerScreenBtn.gameObject);
            Assert.Equal("/TouchClient StopStream", Received());
            Assert.False(TouchClientConnectionManager.TouchClientStreaming);
        }

        [Fact] // A typed address that never answers gives "Connection failed!" after 3 s
        public void UnansweredConnectionFails()
        {
            var panel = OpenTouchPanel();
            panel.directConnectionInput.text = "127.0.0.1";
            Click("Connect", panel.manualConnectionHolder.transform);
            Assert.Equal("/TouchClient ToolkitConnection", Received());
            EngineHost.FrameDeltaTime = 0.5f;
            EngineHost.RunFrames(8);
            EngineHost.FrameDeltaTime = 1f / 60f;
            Assert.Contains(UnityEngine.Object.FindObjectsOfType<TempPromptObject>(), p => p.promptText.Text == "Connection failed!");
            Assert.Null(TouchClientConnectionManager.ConnectedTouchClient);
        }

        /// <summary>The touch settings, opened with their menu hotkey.</summary>
        static TouchFogSettingsPanel OpenTouchPanel()
        {
            InputManager.ExternalHotkeyPress("Menu - Live Play - Touch");
            EngineHost.RunFrame();
            var panel = UnityEngine.Object.FindObjectOfType<TouchFogSettingsPanel>();
            Assert.NotNull(panel);
            return panel;
        }

        static void Click(string name, Transform under)
        {
            LauncherRun.Click(under.GetComponentsInChildren<Transform>().First(t => t.name == name).gameObject);
        }

        void Announce(string text)
        {
            byte[] b = Encoding.ASCII.GetBytes(text);
            device.Send(b, b.Length, new IPEndPoint(IPAddress.Loopback, discoveryPort));
        }

        void Osc(string address, string value)
        {
            byte[] b = new OSCMessage(address, OSCValue.String(value)).ToPacket();
            device.Send(b, b.Length, new IPEndPoint(IPAddress.Loopback, oscPort));
        }

        /// <summary>The next OSC message the Toolkit sends the device, running frames meanwhile.</summary>
        string Received()
        {
            string message = null;
            RunUntil(() =>
            {
                if (device.Available == 0) return false;
                var from = new IPEndPoint(IPAddress.Any, 0);
                byte[] d = device.Receive(ref from);
                message = OSCMessage.FromPacket(d, 0, d.Length)[0].ToString();
                return true;
            });
            return message;
        }

        static bool RunUntil(Func<bool> condition)
        {
            for (int i = 0; i < 1000; i++)
            {
                if (condition()) return true;
                EngineHost.RunFrame();
                Thread.Sleep(3);
            }
            return false;
        }

        static int FreePort()
        {
            using (var probe = new UdpClient(new IPEndPoint(IPAddress.Loopback, 0))) return ((IPEndPoint)probe.Client.LocalEndPoint).Port;
        }
    }
}
