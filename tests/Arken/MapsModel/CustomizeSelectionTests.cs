using System.Linq;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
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

        /// <summary>A text placed on a blank map and double-clicked: Customize - Text opens on it.</summary>
        static TextCustomisePanel PlacedTextOpened()
        {
            NewBlankMap();
            OpenTab(Menu.t2MapBuildingText).Find("Text").GetComponent<DrasavoInputField>().text = "Here";
            ClickMapAt(300f, 200f);
            PressKey(KeyCode.Escape);
            EngineHost.RunFrames(30);
            ClickMapAt(300f, 200f);
            ClickMapAt(300f, 200f);
            EngineHost.RunFrames(2);
            return Menu.t2CustomizeText.objs[0].GetComponentInChildren<TextCustomisePanel>();
        }

        /// <summary>A placed text double-clicked opens Customize - Text; the words typed and Bold there show on the text, and the saved map reopens with them.</summary>
        [Fact]
        public void TextPageRewritesAndBoldsThePlacedText()
        {
            TextCustomisePanel panel = PlacedTextOpened();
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

        /// <summary>A note token made from the map's right-click menu and selected, Customize - Content Link's "use default tint" unticked sets it off on the token, and the saved map reopens with it off.</summary>
        [Fact]
        public void ContentLinkPageTurnsOffTheDefaultTint()
        {
            NewBlankMap();
            PlaceMapTile.instance.HardCancel();
            InputManager.doubleRightClicked = false;
            Input.SetMousePosition(new Vector3(300f, 200f, 0f));
            EngineHost.RunFrame();
            Input.SetMouseButton(1, true);
            EngineHost.RunFrame();
            Input.SetMouseButton(1, false);
            EngineHost.RunFrame();
            RightClickMenu2 menu = Object.FindObjectOfType<RightClickMenu2>();
            UnityEngine.EventSystems.ExecuteEvents.Execute(MapsModelSceneTests.Row(menu, "Create note here").gameObject, new UnityEngine.EventSystems.PointerEventData(UnityEngine.EventSystems.EventSystem.current), UnityEngine.EventSystems.ExecuteEvents.pointerEnterHandler);
            EngineHost.RunFrame();
            Click(MapsModelSceneTests.Row(Object.FindObjectsOfType<RightClickMenu2>().Single(m => m != menu), "Empty note").gameObject);
            EngineHost.RunFrames(2);
            Object.FindObjectOfType<TextEntryPrompt>().textInput.text = "Trapdoor";
            PressKey(KeyCode.Return);
            PressKey(KeyCode.Escape);
            EngineHost.RunFrames(30);
            ClickMapAt(300f, 200f);
            MapObjectUpgrade token = Assert.Single(TileHolder.instance.SelectedTiles);
            var link = (DrasavoTilePresetContentLink)token.MyTile.TileInfo;
            ContentLinkPanel panel = OpenTab(Menu.t2CustomizeContentLink).GetComponentInChildren<ContentLinkPanel>();
            Assert.True(panel.useDefaultTintToggle.isOn);
            Assert.Equal("<b>Name:</b> Trapdoor", panel.contentNameText.Text);

            Click(panel.useDefaultTintToggle.gameObject);
            EngineHost.RunFrames(2);
            Assert.False(link.UseDefaultTint);

            SaveAs("Cellar");
            Unload(save: false);
            OpenInMapBrowser("Cellar");
            Assert.False(Assert.IsType<DrasavoTilePresetContentLink>(Assert.Single(MapManagerUpgrade.CurrentMap.AllTilesPlaced).TileInfo).UseDefaultTint);
        }

        /// <summary>Two objects grouped and selected, Customize - Group shows their group and its Create Group Preset button, named at the prompt, writes the group preset to the media folder.</summary>
        [Fact]
        public void GroupPageWritesTheGroupPreset()
        {
            Crates(300f, 400f);
            InputManager.ExternalHotkeyPress("Select All");
            InputManager.ExternalHotkeyPress("Group");
            GroupPanel panel = OpenTab(Menu.t2CustomizeGroup).GetComponentInChildren<GroupPanel>();
            Assert.Equal(SelectedContentManager.AllSelectedContent[0].GroupID.ToString(), panel.groupIDText.Text);

            Click(panel.transform.Find("CreateGroupPreset").gameObject);
            EngineHost.RunFrames(2);
            Object.FindObjectOfType<TextEntryPrompt>().textInput.text = "Camp";
            PressKey(KeyCode.Return);
            EngineHost.RunFrames(5);
            var preset = (ArkenTileMeta)FilesManager.LoadFile(FilePathLocation.ReturnCartographerMediaPath("", "") + "Camp.rwmeta");
            Assert.Equal(DrasavoTileUpgrade.TileCategory.Group, preset.TileCategory);
        }

        /// <summary>With a rotation range set on the Assets tab's randomisation options and Randomise ticked, two placed objects are turned differently, each within the range either way.</summary>
        [Fact]
        public void RandomisedObjectsTurnWithinTheSetRange()
        {
            NewBlankMap();
            PackTile("Crate");
            Pick("Crate");
            InputManager.ExternalHotkeyPress("Placement: Object Single");
            Transform options = Menu.t2MapBuildingAssets.objs[0].transform.Find("PlacementOptions");
            DrasavoSlider rotation = options.Find("Randomisation/Rotation").GetComponent<DrasavoSlider>();
            Assert.True(rotation.gameObject.activeInHierarchy);
            rotation.value = 30f;
            Click(options.Find("Randomise").gameObject);
            try
            {
                ClickMapAt(300f, 200f);
                ClickMapAt(500f, 200f);
                ClickMapAt(700f, 200f);
            }
            finally { Click(options.Find("Randomise").gameObject); }

            // The first crate takes the turn rolled before the range was set, which the ghost showed.
            float[] turns = MapManagerUpgrade.CurrentMap.AllTilesPlaced.OrderBy(t => t.TileInfo.Position.x).Skip(1)
                .Select(t => Mathf.DeltaAngle(0f, t.TileInfo.Rotation)).ToArray();
            Assert.Equal(2, turns.Length);
            Assert.NotEqual(turns[0], turns[1]);
            Assert.All(turns, r => Assert.InRange(r, -30f, 30f));
        }

        /// <summary>In Select mode a left drag over two of three objects draws the selection box and selects those two.</summary>
        [Fact]
        public void DragBoxSelectsTheObjectsItCovers()
        {
            MapObjectUpgrade[] crates = Crates(300f, 400f, 700f);
            Input.SetMousePosition(new Vector3(200f, 100f, 0f));
            EngineHost.RunFrame();
            Input.SetMouseButton(0, true);
            EngineHost.RunFrame();
            for (float x = 200f; x <= 500f; x += 50f)
            {
                Input.SetMousePosition(new Vector3(x, 100f + (x - 200f) / 2f, 0f));
                EngineHost.RunFrame();
            }
            Image box = Object.FindObjectOfType<MapBoxSelect>().GetComponent<DrasavoUIImage>();
            Assert.True(box.enabled);
            Input.SetMouseButton(0, false);
            EngineHost.RunFrames(2);

            Assert.False(box.enabled);
            Assert.Equal(crates.OrderBy(c => c.transform.position.x).Take(2), TileHolder.instance.SelectedTiles.OrderBy(c => c.transform.position.x));
        }

        /// <summary>A text underlined, deselected and clicked again shows Underline on; one click on it removes the underline.</summary>
        [Fact]
        public void UnderlinedTextShowsUnderlineOnAndOneClickRemovesIt()
        {
            TextCustomisePanel panel = PlacedTextOpened();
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
