using System.IO;
using System.Linq;
using UnityEngine;
using Xunit;

namespace Tests.Arken.Launcher
{
    /// <summary>The stream's row in the display settings and the stream's fields in the Add New Screen chooser.</summary>
    public class StreamDisplayTests : Tests.Arken.Core.ToolkitFolder
    {
        public StreamDisplayTests()
        {
            Display.Connect(1280, 720);
            try { StartMainScene(); }
            catch { Dispose(); throw; }
        }

        /// <summary>The player screen widget's chooser, with a screen ("2", "Local Streaming") and "Player screen" picked.</summary>
        static AddNewScreenPanel Pick(string screen)
        {
            LauncherRun.Click(Object.FindObjectOfType<PlayerScreenWidget>().activateDisplayBtn.gameObject);
            EngineHost.RunFrame();
            var chooser = Object.FindObjectOfType<AddNewScreenPanel>();
            Assert.False(chooser.activateScreenBtn.activeInHierarchy);
            LauncherRun.Click(chooser.screenHolder.GetComponentsInChildren<ScreenSelectionButton>().Single(b => b.screenNumber.Text == screen).btn.gameObject);
            LauncherRun.Click(chooser.playerScreenFunctionBtn.gameObject);
            return chooser;
        }

        [Fact] // A stream started at 720p shows "720p" on its row in the display settings, and the row's Apply keeps 1280x720
        public void StreamRowShowsAndKeepsItsResolution()
        {
            string server = Application.streamingAssetsPath + "/StreamingWebserver/Windows/DrasavoWebServer.exe";
            Directory.CreateDirectory(Path.GetDirectoryName(server));
            File.Copy("/bin/true", server);
            var chooser = Pick("Local Streaming");
            chooser.secondScreenPanel.transform.Find("squareSizeField").GetComponent<TMPro.TMP_InputField>().text = "1";
            chooser.secondScreenPanel.transform.Find("streamSizeDropdown").GetComponent<ArkenDropdown>().value = 2;
            LauncherRun.Click(chooser.activateScreenBtn);
            Assert.Equal(new Vector2Int(1280, 720), PlayerScreenStreaming.instance.videoStream.textureSize);

            InputManager.ExternalHotkeyPress("Menu - Settings - Display");
            EngineHost.RunFrame();
            var row = Object.FindObjectOfType<GMScreenDisplay>().activeScreensHolder.GetComponentsInChildren<ActiveDisplayUI>().Single(r => r.displayNoText.Text == "-1");
            Assert.Equal("720p", row.streamResolutionDropdown.captionText.text);
            LauncherRun.Click(row.transform.Find("Apply").gameObject);
            EngineHost.RunFrame();
            Assert.Equal(new Vector2Int(1280, 720), PlayerScreenStreaming.instance.videoStream.textureSize);
        }

        [Fact] // Activate is hidden until a mode is picked; the stream's fields show for the stream entry alone
        public void ChooserShowsStreamFieldsForTheStreamAlone()
        {
            var chooser = Pick("2");
            Assert.True(chooser.activateScreenBtn.activeInHierarchy);
            Assert.NotEmpty(chooser.streamingProperties);
            Assert.All(chooser.streamingProperties, p => Assert.False(p.activeInHierarchy));

            // The stream entry, with "Player screen" still picked.
            LauncherRun.Click(chooser.screenHolder.GetComponentsInChildren<ScreenSelectionButton>().Single(b => b.screenNumber.Text == "Local Streaming").btn.gameObject);
            Assert.All(chooser.streamingProperties, p => Assert.True(p.activeInHierarchy));
        }
    }
}
