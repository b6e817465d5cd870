using System.Linq;
using UnityEngine;
using UnityEngine.EventSystems;
using Xunit;
using static Tests.Arken.MapsModel.MapsModelScene;

namespace Tests.Arken.Core
{
    /// <summary>The quick-access menu beside a selection, its Settings - Quick Access page and the pinned-menu bar, in the running main scene.</summary>
    public class QuickMenuTests : ToolkitFolder
    {
        public QuickMenuTests()
        {
            Start();
        }

        void Start()
        {
            BeforeStart();
            StartMainScene();
            AfterStart();
        }

        static QuickMenu Quick => CanvasManager.PopupCanvasForDisplay(0).Find("QuickMenu").GetComponent<QuickMenu>();

        static GameObject Item(string name) => Quick.transform.Find(name).gameObject;

        /// <summary>A pack object placed on a blank map, then clicked with placing ended: it is the selection.</summary>
        static MapObjectUpgrade SelectedCrate()
        {
            NewBlankMap();
            PackTile("Crate");
            Pick("Crate");
            InputManager.ExternalHotkeyPress("Placement: Object Single");
            ClickMapAt(300f, 200f);
            PressKey(KeyCode.Escape);
            EngineHost.RunFrames(30); // a click now is no double click with the last
            ClickMapAt(300f, 200f);
            return Assert.Single(TileHolder.instance.SelectedTiles);
        }

        /// <summary>Right-clicks the target and picks the entry of its menu.</summary>
        static void RightClickMenuEntry(GameObject target, string entry)
        {
            ExecuteEvents.Execute(target, new PointerEventData(EventSystem.current) { button = PointerEventData.InputButton.Right }, ExecuteEvents.pointerClickHandler);
            EngineHost.RunFrame();
            RightClickButton2 button = Object.FindObjectsOfType<RightClickMenu2>().Last().buttonList.GetComponentsInChildren<RightClickButton2>().First(b => b.GetComponent<TextButton>().Text == entry);
            Click(button.gameObject);
            EngineHost.RunFrames(2);
        }

        /// <summary>Hovers the quick menu's shortcut item (the bar opens and fills); returns the bar's buttons.</summary>
        static T2MenuShortcutButton[] OpenBar()
        {
            ExecuteEvents.Execute(Quick.shortcutBtn, new PointerEventData(EventSystem.current), ExecuteEvents.pointerEnterHandler);
            EngineHost.RunFrame();
            return Quick.shortcutBtn.GetComponentInChildren<T2MenuShortcuts>().holder.GetComponentsInChildren<T2MenuShortcutButton>();
        }

        /// <summary>An object selected shows the quick menu beside it; its hide button hides the object; a click on empty map (nothing selected) hides the menu.</summary>
        [Fact]
        public void SelectionShowsTheMenuWhoseHideButtonHidesTheObject()
        {
            MapObjectUpgrade crate = SelectedCrate();
            Assert.True(Quick.gameObject.activeInHierarchy);
            Assert.True(Item("Hide").activeSelf);

            Click(Item("Hide"));
            EngineHost.RunFrames(2);
            Assert.True(crate.MyTile.TileInfo.Hidden);

            EngineHost.RunFrames(30);
            ClickMapAt(600f, 500f);
            Assert.Empty(TileHolder.instance.SelectedTiles);
            Assert.False(Quick.gameObject.activeSelf);
        }

        /// <summary>An item switched off on Settings - Quick Access is no longer shown in the menu of a selection, also after a restart on the same data.</summary>
        [Fact]
        public void ItemSwitchedOffInSettingsIsNotShownAlsoAfterARestart()
        {
            Transform page = OpenTab(Menu.t2SettingsQuickAccess);
            Click(page.Find("QuickAccessSettings/Hide/Shown").gameObject);
            SelectedCrate();
            Assert.True(Quick.gameObject.activeInHierarchy);
            Assert.False(Item("Hide").activeSelf);
            Assert.True(Item("Lock").activeSelf);

            StartAgain();
            AfterStart();
            SelectedCrate();
            Assert.True(Quick.gameObject.activeInHierarchy);
            Assert.False(Item("Hide").activeSelf);
            Assert.True(Item("Lock").activeSelf);
            Assert.False(OpenTab(Menu.t2SettingsQuickAccess).Find("QuickAccessSettings/Hide/Shown").GetComponent<ArkenCheckbox>().isOn);
        }

        /// <summary>Side-menu tabs right-clicked to pin show their buttons on the pinned-menu bar (opened from the quick menu); a bar button opens its tab; a tab unpinned the same way is no longer on the bar.</summary>
        [Fact]
        public void PinnedTabIsOnTheBarOpensItsTabAndUnpinnedIsRemoved()
        {
            SelectedCrate();
            Assert.False(Quick.shortcutBtn.activeSelf);
            RightClickMenuEntry(Menu.t2SettingsAudio.gameObject, "Add to quick access");
            RightClickMenuEntry(Menu.t2SettingsURI.gameObject, "Add to quick access");
            Assert.True(Quick.shortcutBtn.activeInHierarchy);

            T2MenuShortcutButton[] buttons = OpenBar();
            Assert.Equal(2, buttons.Length);
            Click(buttons.Single(b => b.GetComponentInChildren<TooltipTextObject>().highlightText.EndsWith("Menu - Settings - Audio")).transform.GetChild(0).gameObject);
            EngineHost.RunFrames(2);
            Assert.True(Menu.t2SettingsAudio.MyTabActive);

            RightClickMenuEntry(Menu.t2SettingsAudio.gameObject, "Remove from quick access");
            ExecuteEvents.Execute(Quick.shortcutBtn, new PointerEventData(EventSystem.current), ExecuteEvents.pointerExitHandler);
            EngineHost.FrameDeltaTime = 0.1f;
            EngineHost.RunFrames(10); // the bar closes 0.75 s after the pointer leaves
            T2MenuShortcutButton pinned = Assert.Single(OpenBar());
            Assert.EndsWith("Menu - Settings - URI", pinned.GetComponentInChildren<TooltipTextObject>().highlightText);
        }
    }
}
