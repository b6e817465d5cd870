using TMPro;
using UnityEngine;
using Xunit;
using static Tests.Arken.MapsModel.MapsModelScene;

namespace Tests.Arken.MapsTools
{
    /// <summary>Issue 62: the map's background colour on its camera, and the Underline box of Customize - Text, in the running main scene.</summary>
    public class MapBackgroundColourTests : Tests.Arken.Core.ToolkitFolder
    {
        public MapBackgroundColourTests()
        {
            try
            {
                BeforeStart();
                StartMainScene();
                AfterStart();
                EngineHost.RunFrames(2);
            }
            catch { Dispose(); throw; }
        }

        static void PickColour(Color colour)
        {
            Scene.Click(Scene.Open<MapBackgroundSettingsPanel>("Menu - Map Tools - Map Background").mapBGColourSelector);
            PromptManager.GetColourPrompt.GetComponent<AColorPicker>().picker.SetSelectedColor(colour);
        }

        /// <summary>A colour picked on the Map Background tab is the main camera's background; a saved map with another colour reopened shows its own.</summary>
        [Fact]
        public void PickedColourIsTheCamerasAndAReopenedMapShowsItsOwn()
        {
            Camera main = CameraManagement.GetCamera(CameraManagement.Cameras.Main);
            PickColour(Color.red);
            Assert.Equal(Color.red, main.backgroundColor);
            SaveAs("Crypt");
            PickColour(Color.blue);
            Assert.Equal(Color.blue, main.backgroundColor);

            Unload(save: false);
            OpenInMapBrowser("Crypt");
            Assert.Equal(Color.red, main.backgroundColor);
        }

        /// <summary>A text underlined, deselected and clicked again shows Underline on; one click on it removes the underline.</summary>
        [Fact]
        public void UnderlinedTextShowsUnderlineOnAndOneClickRemovesIt()
        {
            NewBlankMap();
            OpenTab(Menu.t2MapBuildingText).Find("Text").GetComponent<DrasavoInputField>().text = "Here";
            ClickMapAt(300f, 200f);
            PressKey(KeyCode.Escape);
            EngineHost.RunFrames(30);
            ClickMapAt(300f, 200f);
            ClickMapAt(300f, 200f);
            EngineHost.RunFrames(2);
            TextCustomisePanel panel = Menu.t2CustomizeText.objs[0].GetComponentInChildren<TextCustomisePanel>();
            Click(panel.underlineToggle.gameObject);
            TextMeshPro shown = Object.FindObjectOfType<MapObjectUpgrade>().GetComponentInChildren<TextMeshPro>();
            Assert.Equal(FontStyles.Underline, shown.fontStyle & FontStyles.Underline);

            PressKey(KeyCode.Escape);
            Assert.Empty(TileHolder.instance.SelectedTiles);
            EngineHost.RunFrames(30);
            ClickMapAt(310f, 200f); // moved: a click on the spot of the last one passes over it
            Assert.Single(TileHolder.instance.SelectedTiles);
            OpenTab(Menu.t2CustomizeText);
            Assert.True(panel.underlineToggle.isOn);
            Click(panel.underlineToggle.gameObject);
            EngineHost.RunFrames(2);
            Assert.Equal((FontStyles)0, shown.fontStyle & FontStyles.Underline);
        }
    }
}
