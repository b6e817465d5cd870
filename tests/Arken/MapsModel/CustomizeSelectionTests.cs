using System.Linq;
using TMPro;
using UnityEngine;
using Xunit;
using static Tests.Arken.MapsModel.MapsModelScene;

namespace Tests.Arken.MapsModel
{
    /// <summary>The Customize pages of a selected text, content link and group, randomised placement and drag-box selection, in the running main scene.</summary>
    public class CustomizeSelectionTests : Tests.Arken.Core.ToolkitFolder
    {
        public CustomizeSelectionTests()
        {
            BeforeStart();
            StartMainScene();
            AfterStart();
            MapsModelSceneTests.KeepOneOfEachHandler(typeof(InputManager), typeof(RightClickButton2));
        }

        static void Type(TMP_InputField field, string text)
        {
            field.ActivateInputField();
            field.text = text;
            field.DeactivateInputField();
            EngineHost.RunFrame();
        }

        /// <summary>Places crates where clicked on a blank map; placing ends.</summary>
        static MapObjectUpgrade[] Crates(params float[] xs)
        {
            NewBlankMap();
            PackTile("Crate");
            Pick("Crate");
            InputManager.ExternalHotkeyPress("Placement: Object Single"); // whatever mode a former test left
            foreach (float x in xs)
                ClickMapAt(x, 200f);
            PressKey(KeyCode.Escape);
            EngineHost.RunFrames(30); // a click now is no double click with the last
            return Object.FindObjectsOfType<MapObjectUpgrade>();
        }

        /// <summary>maps-model-14/core-25: a placed text double-clicked opens Customize - Text; the words typed and Bold there show on the text, and the saved map reopens with them.</summary>
        [Fact]
        public void TextPageRewritesAndBoldsThePlacedText()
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
            Assert.True(panel.isActiveAndEnabled);
            Assert.Equal("Here", panel.textField.text);

            Type(panel.textField, "Here be dragons");
            Click(panel.boldToggle.gameObject);
            EngineHost.RunFrames(2);
            TextMeshPro shown = Object.FindObjectOfType<MapObjectUpgrade>().GetComponentInChildren<TextMeshPro>();
            Assert.Equal("Here be dragons", shown.text);
            Assert.Equal(FontStyles.Bold, shown.fontStyle);

            SaveAs("Scroll");
            Unload(save: false);
            OpenInMapBrowser("Scroll");
            shown = Object.FindObjectOfType<MapObjectUpgrade>().GetComponentInChildren<TextMeshPro>();
            Assert.Equal("Here be dragons", shown.text);
            Assert.Equal(FontStyles.Bold, shown.fontStyle);
        }
    }
}
