using UnityEngine;
using UnityEngine.UI;
using Xunit;
using static Tests.Arken.MapsModel.MapsModelScene;

namespace Tests.Arken.Core
{
    /// <summary>The quick-access menu's Select, Delete and Manipulation items and the Colour button of Settings - Quick Access, in the running main scene.</summary>
    public class QuickMenuItemTests : ToolkitFolder
    {
        public QuickMenuItemTests()
        {
            BeforeStart();
            StartMainScene();
            AfterStart();
        }

        static GameObject Item(string name) => CanvasManager.PopupCanvasForDisplay(0).Find("QuickMenu/" + name).gameObject;

        /// <summary>Crates placed at each x, placing ended, then the first clicked: it is the selection.</summary>
        static MapObjectUpgrade CratesFirstSelected(params float[] xs)
        {
            NewBlankMap();
            PackTile("Crate");
            Pick("Crate");
            InputManager.ExternalHotkeyPress("Placement: Object Single");
            foreach (float x in xs)
                ClickMapAt(x, 200f);
            PressKey(KeyCode.Escape);
            EngineHost.RunFrames(30); // a click now is no double click with the last
            ClickMapAt(xs[0], 200f);
            return Assert.Single(TileHolder.instance.SelectedTiles);
        }

        static void ClickItem(string name)
        {
            Assert.True(Item(name).activeInHierarchy);
            Tests.Arken.MapsModel.PressOverUITests.PressAndDrag(Item(name), Vector2.zero);
        }

        [Fact]
        public void DeleteRemovesTheSelectedObject()
        {
            MapObjectUpgrade crate = CratesFirstSelected(300f, 500f);
            ClickItem("Delete");
            EngineHost.RunFrames(30); // the 0.15 s fade
            Assert.False(crate.gameObject.activeSelf);
            Assert.Single(Object.FindObjectsOfType<MapObjectUpgrade>(), o => o.gameObject.activeSelf);
        }

        [Fact]
        public void SelectSelectsEveryPlacedObjectOfTheSameKind()
        {
            CratesFirstSelected(300f, 500f);
            ClickItem("Select");
            Assert.Equal(2, TileHolder.instance.SelectedTiles.Count);
        }

        [Fact]
        public void ManipulationOpensTheColourPage()
        {
            CratesFirstSelected(300f, 500f);
            ClickItem("Manipulation");
            Assert.True(Menu.t2CustomizeColour.MyTabActive);
        }

        /// <summary>Lock's colour picked red on Settings - Quick Access shows on the menu's Lock item, also after a restart on the same data.</summary>
        [Fact]
        public void ColourPickedInSettingsShowsOnTheItemAlsoAfterARestart()
        {
            Click(OpenTab(Menu.t2SettingsQuickAccess).Find("QuickAccessSettings/Lock/Colour").gameObject);
            PromptManager.GetColourPrompt.GetComponent<AColorPicker>().picker.SetSelectedColor(Color.red); // the wheel: the outside picker's part
            EngineHost.RunFrame();
            CratesFirstSelected(300f);
            Color shown = Item("Lock").GetComponent<Image>().color;
            Assert.Equal(Color.red, new Color(shown.r, shown.g, shown.b));

            StartAgain();
            AfterStart();
            CratesFirstSelected(300f);
            shown = Item("Lock").GetComponent<Image>().color;
            Assert.Equal(Color.red, new Color(shown.r, shown.g, shown.b));
        }
    }
}
