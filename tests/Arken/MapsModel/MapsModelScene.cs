using System.Reflection;
using UnityEngine;
using UnityEngine.EventSystems;
using Xunit;

namespace Tests.Arken.MapsModel
{
    /// <summary>The map editor's own controls in the running main scene, found by name and clicked as a user does.</summary>
    static class MapsModelScene
    {
        /// <summary>
        /// Before the main scene starts: the tabs of a former test's scene are let go (they listen
        /// on a static event, as a program run's one scene does).
        /// </summary>
        public static void BeforeStart()
        {
            typeof(SwapTabsWithGroup).GetField("OnSwapTabPressed", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, null);
        }

        /// <summary>
        /// Once the main scene is up: the map menu is the instance the map code opens its tabs on.
        /// (While MapsToolsViews still builds a second, empty copy of the menu, woken after this
        /// one, that copy is not the one the code should reach.)
        /// </summary>
        public static void AfterStart()
        {
            CartographerTierMenuActivation.instance = Menu;
        }

        /// <summary>The map menu: the one whose New Map tab holds the new map panel.</summary>
        public static CartographerTierMenuActivation Menu
        {
            get { return System.Array.Find(Object.FindObjectsOfType<CartographerTierMenuActivation>(), m => m.t2MapsNewMap.objs[0].GetComponent<NewMapPanel>() != null); }
        }

        public static void Click(GameObject target)
        {
            ExecuteEvents.Execute(target, new PointerEventData(EventSystem.current) { button = PointerEventData.InputButton.Left }, ExecuteEvents.pointerClickHandler);
        }

        /// <summary>Clicks a menu tab and returns its panel.</summary>
        public static Transform OpenTab(SwapTabsWithGroup tab)
        {
            Click(tab.gameObject);
            EngineHost.RunFrames(2);
            Assert.True(tab.MyTabActive);
            return tab.objs[0].transform;
        }

        /// <summary>Opens the tab and clicks the control of that name on its panel.</summary>
        public static void ClickIn(SwapTabsWithGroup tab, string name)
        {
            Click(OpenTab(tab).Find(name).gameObject);
            EngineHost.RunFrame();
        }

        public static void PressKey(KeyCode key)
        {
            Input.SetKey(key, true);
            EngineHost.RunFrame();
            Input.SetKey(key, false);
            EngineHost.RunFrames(2);
        }

        public static void ClickMapAt(float x, float y)
        {
            Input.SetMousePosition(new Vector3(x, y, 0f));
            EngineHost.RunFrame();
            Input.SetMouseButton(0, true);
            EngineHost.RunFrame();
            Input.SetMouseButton(0, false);
            EngineHost.RunFrame();
        }

        /// <summary>The Maps tab's blank map, run until its load has ended.</summary>
        public static void NewBlankMap()
        {
            ClickIn(Menu.t1Maps, "BlankMap");
            EngineHost.RunFrames(10);
        }

        /// <summary>
        /// An installed pack of the creator "Someone" holding one map object: the pack's meta, the
        /// tile (a 64x64 image) in .rwfile with its meta (and thumbnail) beside it, placed by default
        /// as asked; the pack loaded by the library.
        /// </summary>
        public static void PackTile(string name, MapOptions.ObjectPlacementType placement = MapOptions.ObjectPlacementType.Object)
        {
            string pack = FilePathLocation.ReturnPackPath("Someone", "Dungeon Pack");
            var tile = new DrasavoTileUpgrade(name, "Dungeon Pack", "Someone", DrasavoTileUpgrade.TileCategory.Image);
            var image = new DrasavoImage();
            byte[] opaque = new byte[64 * 64 * 4];
            for (int i = 0; i < opaque.Length; i++) opaque[i] = 255;
            image.SetTexRAW(opaque, 64, 64);
            tile.SetObjectContent(image);
            var meta = new ArkenTileMeta(tile);
            meta.SetThumbnail(image);
            var preset = new DrasavoTilePresetBase(meta);
            preset.SetDefaultPlacementType(placement);
            meta.AddVariant(preset);
            string path = pack + "Media/Cartographer/" + name;
            FilesManager.SaveFile(new ArkenPackMeta("Dungeon Pack", "Someone"), pack + "Dungeon Pack.rwmeta", false, true);
            FilesManager.SaveFile(tile, path + ".rwfile", false, true);
            FilesManager.SaveFile(meta, path + ".rwmeta", false, true);
            DrasavoLibraryUpgrade.LoadPackMetas(pack);
        }

        /// <summary>
        /// Picks content in the content browser: the Assets tab's browser button opens the "Asset
        /// Browser" window (if not open), the folder (a pack's creator, or "Your Content") lists its
        /// content, and the content's button is clicked.
        /// </summary>
        public static void Pick(string name, string folder = "Someone")
        {
            GameObject window = WindowManager.WindowObjectForName("Asset Browser", "asset browser");
            if (window == null)
            {
                ClickIn(Menu.t2MapBuildingAssets, "AssetBrowser");
                EngineHost.RunFrames(2);
                window = WindowManager.WindowObjectForName("Asset Browser", "asset browser");
            }
            DrasavoTextImageButton creator = System.Array.Find(window.transform.Find("Folders").GetComponentsInChildren<DrasavoTextImageButton>(), f => ((DrasavoText)f.textComponent).Text.Trim('[', ']') == folder);
            Click(creator.gameObject);
            EngineHost.RunFrames(5);
            CartographerContentSelectionButton button = System.Array.Find(window.GetComponentsInChildren<CartographerContentSelectionButton>(), b => b.myText.Text == name);
            Click(button.gameObject);
            EngineHost.RunFrame();
        }

        /// <summary>Saves the open unnamed map with the Maps tab's save button, answering the name prompt; returns its meta's path.</summary>
        public static string SaveAs(string name)
        {
            ClickIn(Menu.t1Maps, "SaveMap");
            Object.FindObjectOfType<TextEntryPrompt>().textInput.text = name;
            PressKey(KeyCode.Return);
            EngineHost.RunFrames(5);
            return FilePathLocation.ReturnMapBasePath() + name + ".rwmeta";
        }

        /// <summary>The Maps tab's unload, confirmed, answering the unsaved changes prompt (if any) with save.</summary>
        public static void Unload(bool save)
        {
            ClickIn(Menu.t1Maps, "UnloadMap");
            PressKey(KeyCode.Y);
            if (Object.FindObjectOfType<YesNoPrompt>() != null)
                PressKey(save ? KeyCode.Y : KeyCode.N);
            EngineHost.RunFrames(40); // a save first, then half a second
        }

        /// <summary>Opens the saved map from the map browser (the Maps tab's button): the map's entry, then Open; runs the given frames (by default until its objects are built).</summary>
        public static void OpenInMapBrowser(string name, int frames = 60)
        {
            ClickIn(Menu.t1Maps, "MapBrowser");
            EngineHost.RunFrames(3);
            GameObject window = WindowManager.WindowObjectForName("Map Browser", "map browser");
            DrasavoFileButton file = System.Array.Find(window.GetComponentsInChildren<DrasavoFileButton>(), f => f.name.Contains(name) || f.GetComponentInChildren<DrasavoText>().Text.Contains(name));
            Click(file.gameObject);
            Click(window.GetComponentInChildren<MapBrowserPanel>().transform.Find("Open").gameObject);
            EngineHost.RunFrames(frames);
        }
    }
}
