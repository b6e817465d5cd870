/*
 * Builds the map editor's prefabs and its part of the main scene by creating GameObjects in code,
 * adding components, creating child objects, storing them in those components' fields and wiring
 * their listeners. Register pairs each resource path with a builder function that returns a new
 * hierarchy. AddToMainScene works on an existing scene. It finds tagged objects and existing
 * managers, then creates the menu's tabs by reflecting over CartographerTierMenuActivation's
 * SwapTabsWithGroup fields. It then fills the panels those tabs own, so the tab loop has to come
 * before the panel builders. Private helpers (Node, MenuButton, Button, Checkbox, Field,
 * ColourSwatch) give each kind of control the same component set and target graphic.
 */
using System;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// The map editor's prefabs: ghost previews, placed tile pieces, handles and indicators, and the
/// object every placed piece of content is built on.
/// </summary>
public static class MapsModelViews
{
    /// <summary>
    /// Each registration maps a resource path to a function that returns a GameObject. The function
    /// creates the whole hierarchy on each call, so children and component fields are set before
    /// the object is returned. A few UI paths go through CoreViews.RegisterOnUILayer instead of
    /// Resources.Register.
    /// </summary>
    public static void Register()
    {
        // The MapBaseObject method itself is passed as the builder, so this path's object carries
        // MapObjectUpgrade and MapClickableObject and no renderer.
        Resources.Register("Prefabs/Map/MapBaseObject", MapBaseObject);
        Resources.Register("Prefabs/UI/LoadBar", () =>
        {
            // The root is made with CoreViews.Node and no parent. Its LoadBar then receives the
            // Bar image's RectTransform and the Status text, the only two children created here.
            var g = CoreViews.Node("LoadBar", null, typeof(LoadBar));
            var l = g.GetComponent<LoadBar>();
            l.bar = CoreViews.Node("Bar", g.transform, typeof(Image)).GetComponent<RectTransform>();
            l.statusText = CoreViews.Node("Status", g.transform, typeof(TextMeshProUGUI)).GetComponent<TextMeshProUGUI>();
            return g;
        });
        // This and the other SpriteRenderer pieces below (single tile, group ghost, selection
        // area, eraser ghost, terrain marker) get only a renderer; no sprite is assigned here.
        Resources.Register("Prefabs/Map/MapGhostTile", () => Node("MapGhostTile", typeof(SpriteRenderer)));
        Resources.Register("Prefabs/Map/MapBaseDropShadow", () =>
        {
            // Node has already given the SpriteRenderer the Sprites-Default material by the time
            // it returns. The next line replaces that material, so the drop shadow ends up with
            // ObjectDropShadow.
            var g = Node("MapBaseDropShadow", typeof(SpriteRenderer), typeof(MapDropShadowUpgrade));
            g.GetComponent<SpriteRenderer>().sharedMaterial = Resources.Load<Material>("Materials/ObjectDropShadow");
            return g;
        });
        Resources.Register("Prefabs/Map/MapSingleTile", () => Node("MapSingleTile", typeof(SpriteRenderer)));
        Resources.Register("Prefabs/Map/GroupGhostObject", () => Node("GroupGhostObject", typeof(SpriteRenderer)));
        Resources.Register("Prefabs/Map/SelectionArea", () => Node("SelectionArea", typeof(SpriteRenderer)));
        Resources.Register("Prefabs/Map/EraserGhost", () => Node("EraserGhost", typeof(SpriteRenderer)));
        Resources.Register("Prefabs/Map/PolyTerrainMarker", () => Node("PolyTerrainMarker", typeof(SpriteRenderer)));
        // A mesh-based tile with only MeshFilter and MeshRenderer; neither a mesh nor a material
        // is assigned here.
        Resources.Register("Prefabs/Map/HexTile", () => Node("HexTile", typeof(MeshFilter), typeof(MeshRenderer)));
        Resources.Register("Prefabs/Map/IsoTile", () =>
        {
            // Unlike HexTile, the renderer here gets a new material of its own named IsoTile
            // rather than none.
            var g = Node("IsoTile", typeof(MeshFilter), typeof(MeshRenderer));
            g.GetComponent<MeshRenderer>().sharedMaterial = new Material((Shader)null) { name = "IsoTile" }; // the iso tiling material the painter and ghost set up
            return g;
        });
        // The brush cap and the ghost brush are, like HexTile, bare mesh holders with nothing
        // assigned.
        Resources.Register("Prefabs/Map/MapBrushCap", () => Node("MapBrushCap", typeof(MeshFilter), typeof(MeshRenderer)));
        Resources.Register("Prefabs/Map/MapGhostBrush", () => Node("MapGhostBrush", typeof(MeshFilter), typeof(MeshRenderer)));
        Resources.Register("Prefabs/Map/MapGenericGhostBrush", () =>
        {
            // Line-based ghosts use a LineRenderer with exactly two positions; both positions
            // start at the origin until something sets them.
            var g = Node("MapGenericGhostBrush", typeof(LineRenderer));
            g.GetComponent<LineRenderer>().positionCount = 2; // the brush dot: both ends at the cursor
            return g;
        });
        Resources.Register("Prefabs/Map/MapGhostWall", () =>
        {
            var g = Node("MapGhostWall", typeof(LineRenderer));
            g.GetComponent<LineRenderer>().positionCount = 2; // the preview segment's two ends
            return g;
        });
        Resources.Register("Prefabs/Map/MapGhostBarrier", () =>
        {
            var g = Node("MapGhostBarrier", typeof(LineRenderer));
            g.GetComponent<LineRenderer>().positionCount = 2; // the cursor's short upright mark
            return g;
        });
        // A text ghost: a world-space TextMeshPro, with the MeshRenderer it draws through added
        // first in the list.
        Resources.Register("Prefabs/Map/MapGhostTileText", () => Node("MapGhostTileText", typeof(MeshRenderer), typeof(TextMeshPro)));
        Resources.Register("Prefabs/Map/XbyXIndicator", () =>
        {
            // XbyXIndicator's text is a UI TextMeshProUGUI child named Text, not a world-space
            // TextMeshPro.
            var g = CoreViews.Node("XbyXIndicator", null, typeof(XbyXIndicator));
            g.GetComponent<XbyXIndicator>().myText = CoreViews.Node("Text", g.transform, typeof(TextMeshProUGUI)).GetComponent<TextMeshProUGUI>();
            return g;
        });
        Resources.Register("Prefabs/Map/ContentMoveHandle", () =>
        {
            // The handle's Image sits on the root itself, and ContentMoveHandle.myImg points back
            // at that same component.
            var g = CoreViews.Node("ContentMoveHandle", null, typeof(Image), typeof(ContentMoveHandle));
            g.GetComponent<ContentMoveHandle>().myImg = g.GetComponent<Image>();
            return g;
        });
        CoreViews.RegisterOnUILayer("Prefabs/UI/Cartographer/CartographerContentButton", () =>
        {
            // The button root carries the background Image, the click handling, MultiSelectable
            // and CartographerContentSelectionButton. Each child below is created and then stored
            // in one of that component's fields.
            var g = CoreViews.Node("CartographerContentButton", null, typeof(Image), typeof(DrasavoButton), typeof(MultiSelectable), typeof(CartographerContentSelectionButton));
            var b = g.GetComponent<CartographerContentSelectionButton>();
            b.myImg = CoreViews.Node("Image", g.transform, typeof(RawImage)).GetComponent<RawImage>();
            b.myText = CoreViews.Node("Name", g.transform, typeof(DrasavoText)).GetComponent<DrasavoText>();
            // contentTypeIcon keeps the GameObject, which carries a tooltip. The next line
            // separately keeps that object's Image in contentTypeImg.
            b.contentTypeIcon = CoreViews.Node("ContentType", g.transform, typeof(Image), typeof(TooltipTextObject));
            b.contentTypeImg = b.contentTypeIcon.GetComponent<Image>();
            b.placementTypeIcon = CoreViews.Node("PlacementType", g.transform, typeof(Image));
            // Hover is a plain holder with LargeImage parented to it, so hiding Hover a few lines
            // down hides the large preview as well.
            b.hoverImageObj = CoreViews.Node("Hover", g.transform);
            b.largeImage = CoreViews.Node("LargeImage", b.hoverImageObj.transform, typeof(DrasavoUIRawImage)).GetComponent<DrasavoUIRawImage>();
            // The DelayedHoverEffect reference is kept straight from AddComponent. The children
            // are instead fetched back with GetComponent.
            b.delayedHover = g.AddComponent<DelayedHoverEffect>();
            b.hoverImageObj.SetActive(false);
            // A click on the root button calls SelectContent on this button's own
            // CartographerContentSelectionButton.
            g.GetComponent<DrasavoButton>().onClick.AddListener(b.SelectContent);
            return g;
        });
        // The map browser: the folder tree of the map folder, and the chosen map's details, whose
        // description edits are saved to its meta and whose Open button opens it.
        Resources.Register("Prefabs/UI/Windows/Map Browser", () =>
        {
            // The window is named Map Browser, the same string the Maps tab's OpenWindow carries
            // in windowName. MapBrowserWindow is added to the window root.
            var g = CoreViews.Window("Map Browser", "map browser");
            var w = g.AddComponent<MapBrowserWindow>();
            w.folderArea = CoreViews.Node("Folders", g.transform).transform;
            // The details panel is built hidden. Its MapBrowserPanel becomes the window's
            // selectionPanel, and every detail text below is a child of it.
            var details = CoreViews.Node("Details", g.transform, typeof(MapBrowserPanel));
            details.SetActive(false);
            var p = w.selectionPanel = details.GetComponent<MapBrowserPanel>();
            p.mapNameText = CoreViews.Node("Name", details.transform, typeof(DrasavoText)).GetComponent<DrasavoText>();
            // The thumbnail image sits one level deeper than the other details, inside a Thumbnail
            // holder.
            p.mapThumbnailImg = CoreViews.Node("Image", CoreViews.Node("Thumbnail", details.transform).transform, typeof(DrasavoUIRawImage)).GetComponent<DrasavoUIRawImage>();
            p.mapCreatorText = CoreViews.Node("Creator", details.transform, typeof(DrasavoText)).GetComponent<DrasavoText>();
            p.mapContentPackText = CoreViews.Node("Pack", details.transform, typeof(DrasavoText)).GetComponent<DrasavoText>();
            p.mapCreationDateText = CoreViews.Node("Created", details.transform, typeof(DrasavoText)).GetComponent<DrasavoText>();
            p.mapLastModifiedText = CoreViews.Node("Modified", details.transform, typeof(DrasavoText)).GetComponent<DrasavoText>();
            // SetDescription receives the text only when editing ends, not on every keystroke.
            p.mapDescriptionField = Field("Description", details.transform);
            p.mapDescriptionField.onEndEdit.AddListener(p.SetDescription);
            // TextButton returns a button whose click calls OpenSelectedMap on the same panel that
            // holds the details.
            CoreViews.TextButton("Open", details.transform).onClick.AddListener(p.OpenSelectedMap);
            return g;
        });
        Resources.Register("Prefabs/UI/Windows/Asset Browser", () =>
        {
            // This window and the docked browser built in AssetsPanel share FillAssetBrowser. Both
            // get the same folder area, search field, scrollbar, holder and Dock button.
            var g = CoreViews.Window("Asset Browser", "asset browser");
            FillAssetBrowser(g.transform);
            return g;
        });
        Resources.Register("Prefabs/Map/UI/MissingContentButton", () =>
        {
            // Unlike most buttons here, this root has no Image or button component of its own; its
            // picture is the Image child.
            var g = CoreViews.Node("MissingContentButton", null, typeof(CartographerMissingContentButton));
            var b = g.GetComponent<CartographerMissingContentButton>();
            b.myImage = CoreViews.Node("Image", g.transform, typeof(Image)).GetComponent<Image>();
            b.replacementImgBorder = CoreViews.Node("ReplacementBorder", g.transform, typeof(DrasavoUIImage)).GetComponent<DrasavoUIImage>();
            b.notSelectedObj = CoreViews.Node("NotSelected", g.transform);
            // tooltipSection keeps the child's TooltipTextObject rather than its GameObject.
            b.tooltipSection = CoreViews.Node("Tooltip", g.transform, typeof(TooltipTextObject)).GetComponent<TooltipTextObject>();
            b.presetNameText = CoreViews.Node("Name", g.transform, typeof(DrasavoText)).GetComponent<DrasavoText>();
            return g;
        });
        // The box drawn over a selected object: its image, tinted and sized over the object.
        Resources.Register("Prefabs/Map/ContentSelectedIcon", () => CoreViews.Node("ContentSelectedIcon", null, typeof(Image), typeof(ObjSeelctionHighlight)));
        CoreViews.RegisterOnUILayer("Prefabs/UI/Cartographer/Layering/LayerStackItem", () =>
        {
            // The root is a DrasavoTextImageButton. LayerStackItemUI gets it again as myBtn, and a
            // click runs Select.
            var g = CoreViews.Node("LayerStackItem", null, typeof(DrasavoTextImageButton), typeof(MultiSelectable), typeof(LayerStackItemUI));
            var l = g.GetComponent<LayerStackItemUI>();
            l.layerPositionText = CoreViews.Node("Layer", g.transform, typeof(DrasavoText)).GetComponent<DrasavoText>();
            // The content image child carries both the raw image and a tooltip, and imageHover is
            // that child's TooltipTextObject.
            l.contentImg = CoreViews.Node("Image", g.transform, typeof(DrasavoUIRawImage), typeof(TooltipTextObject)).GetComponent<DrasavoUIRawImage>();
            l.imageHover = l.contentImg.GetComponent<TooltipTextObject>();
            l.myBtn = g.GetComponent<DrasavoTextImageButton>();
            l.myBtn.onClick.AddListener(l.Select);
            // The button's three graphic lists are each given a new empty list here.
            l.myBtn.extraImages = new System.Collections.Generic.List<Graphic>();
            l.myBtn.backgroundImages = new System.Collections.Generic.List<Graphic>();
            l.myBtn.otherImages = new System.Collections.Generic.List<Graphic>();
            // The chained assignment makes the Text child both the button's target graphic and its
            // text component.
            l.myBtn.targetGraphic = l.myBtn.textComponent = CoreViews.Node("Text", l.myBtn.transform, typeof(DrasavoText)).GetComponent<DrasavoText>();
            return g;
        });
    }

    /// <summary>
    /// The map editor's parts of the main scene: the holder placed content goes under, the list of
    /// content a loaded map misses, the quick access shortcuts, the map cameras' fog levels, the map
    /// and group preset thumbnail cameras, the map raycast, and the map menu: its first-tier and
    /// second-tier tabs, each opening its own panel, and this part's panels under them (other parts
    /// fill their tabs' panels from their own views).
    /// </summary>
    public static void AddToMainScene(Transform canvas)
    {
        // This needs an active object tagged MapTileHolder. FindGameObjectWithTag gives null when
        // none is found, and reading transform would then throw. The same holder goes to both
        // MapManagerUpgrade and PlaceMapTile.
        Transform holder = GameObject.FindGameObjectWithTag("MapTileHolder").transform;
        // FindObjectOfType returns the first active MapManagerUpgrade it finds. If there is none,
        // the next line throws.
        var maps = UnityEngine.Object.FindObjectOfType<MapManagerUpgrade>();
        maps.mapTileHolder = holder;
        // The missing-content list is a new root-level object, reachable afterwards through
        // maps.missingContent.
        maps.missingContent = new GameObject("CartographerMissingContent").AddComponent<CartographerMissingContent>();
        // PlaceMapTile also has to be present and active in the scene already for this assignment
        // to succeed.
        UnityEngine.Object.FindObjectOfType<PlaceMapTile>().mapTileHolder = holder;
        // The quick access shortcuts the map's and its objects' right-click menus list.
        new GameObject("T3ShortcutManager").AddComponent<T3ShortcutManager>();

        // The map and player cameras look at the map from in front of it, and keep each level's
        // fog, which a saved map stores and loads.
        foreach (string cameraTag in new[] { "MainCamera", "PlayerMapCam" })
        {
            // Both tags have to resolve to active objects. Only the position is set: x and y are 0
            // and z is -10, ten units back from the z=0 plane, and rotation is left as found.
            GameObject mapCamera = GameObject.FindGameObjectWithTag(cameraTag);
            mapCamera.transform.position = new Vector3(0f, 0f, -10f);
            // Each camera gets its own FogOfWarChunkManager and FogOfWarCamera, so the two cameras
            // keep separate instances.
            mapCamera.AddComponent<FoW.FogOfWarChunkManager>();
            mapCamera.AddComponent<FogOfWarCamera>();
        }

        // The camera map thumbnails are taken with, rendering into its own texture when asked.
        var thumbnailCamera = new GameObject("MapThumbnailCamera").AddComponent<Camera>();
        // The texture is 256 by 256 pixels with a 24-bit depth buffer.
        thumbnailCamera.targetTexture = new RenderTexture(256, 256, 24);
        // Unity's per-frame rendering skips a disabled camera, which leaves drawing to an explicit
        // render call.
        thumbnailCamera.enabled = false;
        thumbnailCamera.gameObject.AddComponent<CreateMapThumbnail>();
        // The camera group presets' thumbnails are taken with, the same way.
        var groupCamera = new GameObject("GroupThumbnailCamera").AddComponent<Camera>();
        // Same size and depth as the map thumbnail camera, but a separate texture, so a group
        // capture does not write over a map capture.
        groupCamera.targetTexture = new RenderTexture(256, 256, 24);
        groupCamera.enabled = false;
        groupCamera.gameObject.AddComponent<CreateGroupThumbnail>();

        // The menu is built inactive and activated only at the end, after every tab and panel is
        // wired. Unity holds back Awake and OnEnable for components added to an inactive object
        // until it becomes active, so those components first run with their fields already set.
        var menuObject = CoreViews.Node("CartographerMenu", canvas);
        menuObject.SetActive(false);
        // CartographerTierMenuActivation is the component whose tab fields the reflection loop
        // below fills.
        var menu = menuObject.AddComponent<CartographerTierMenuActivation>();
        // currentT1MenuText is a text component on the menu root itself, not a child.
        menu.currentT1MenuText = CoreViews.Text(menuObject);
        menu.quickAccessShortcutBtn = MenuButton("QuickAccess", menuObject.transform);
        menu.closeBtn = MenuButton("Close", menuObject.transform);
        menu.forwardBtn = MenuButton("Forward", menuObject.transform);
        menu.backBtn = MenuButton("Back", menuObject.transform);
        // Each of the four fixed buttons calls one menu method: toggle, close all, forward or
        // back.
        menu.quickAccessShortcutBtn.onClick.AddListener(menu.ToggleMenu);
        menu.closeBtn.onClick.AddListener(menu.CloseAllMenus);
        menu.forwardBtn.onClick.AddListener(menu.ForwardOneMenu);
        menu.backBtn.onClick.AddListener(menu.BackOneMenu);
        // Tabs come from reflection rather than from a list: every public field of
        // CartographerTierMenuActivation typed SwapTabsWithGroup gets a button, a panel and a
        // listener. Any new field of that type whose name is not in group t1 and is not
        // t2MapsNewMap also needs a MenuCommands entry.
        foreach (System.Reflection.FieldInfo tabField in typeof(CartographerTierMenuActivation).GetFields())
        {
            // Public fields of any other type are passed over.
            if (tabField.FieldType != typeof(SwapTabsWithGroup))
                continue;
            // The button is named after the field (for example t1Maps), and SwapTabsWithGroup is
            // added onto it.
            var tab = MenuButton(tabField.Name, menuObject.transform).gameObject.AddComponent<SwapTabsWithGroup>();
            // The group is the first two characters of the field name. t1Maps gives t1 and
            // t2MapsNewMap gives t2, which splits the tabs into first and second tier.
            tab.buttonGroup = tabField.Name.Substring(0, 2);
            // Each tab owns exactly one panel, named after the field plus Panel (t1Maps gives
            // t1MapsPanel), hidden at first and stored as objs[0]. The panel builders below reach
            // it that way.
            var panel = CoreViews.Node(tabField.Name + "Panel", menuObject.transform);
            panel.SetActive(false);
            tab.objs = new System.Collections.Generic.List<GameObject> { panel };
            // Writing the tab back into its field is what makes menu.t1Maps and the other tab
            // fields non-null for the rest of this method.
            tabField.SetValue(menu, tab);
            // A first-tier tab opens its menu by its place in T1Menus (OpenT1Menu takes the int a
            // UI event passes); a second-tier tab opens as its "Menu - …" hotkey does.
            if (tab.buttonGroup == "t1")
            {
                // For t1Maps, Substring(2) is Maps, which is parsed into T1Menus and cast to its
                // int. Enum.Parse throws if a t1 field's suffix names no T1Menus member. The int
                // lives in a loop-local variable, so each lambda keeps its own value.
                int t1 = (int)Enum.Parse(typeof(CartographerTierMenuActivation.T1Menus), tabField.Name.Substring(2));
                tab.GetComponent<DrasavoButton>().onClick.AddListener(() => menu.OpenT1Menu(t1));
            }
            else if (tabField.Name == "t2MapsNewMap")
                tab.GetComponent<DrasavoButton>().onClick.AddListener(tab.gameObject.AddComponent<NewMapBtn>().OpenNewMapPanel);
            else
            {
                // Every tab outside group t1, other than t2MapsNewMap, needs a MenuCommands key,
                // and a missing key makes the indexer throw KeyNotFoundException. For example,
                // t2LayerStack gives "Menu - Layering - Layer Stack".
                string command = MenuCommands[tabField.Name];
                // command is declared inside the loop, so each listener captures its own string
                // rather than the last one.
                tab.GetComponent<DrasavoButton>().onClick.AddListener(() => menu.ExternalMenuOpen(command));
                tab.gameObject.AddComponent<CartographerPanelClickAndDrag>().menuName = command; // dragged onto the map or the pinned-menu bar, right-clicked to pin
            }
        }
        // The menu opens on the Maps page, so its save button is listening when the start's map loads.
        menu.t1Maps.startActive = true;
        // Each builder gets the panel created for its tab in the loop above, through objs[0].
        // These calls must stay after that loop, because before it the tab fields are unset.
        MapsPanel(menu.t1Maps.objs[0].transform, maps);
        NewMapPanel(menu.t2MapsNewMap.objs[0].transform);
        MapBuildingPanel(menu.t1MapBuilding.objs[0].transform);
        AssetsPanel(menu.t2MapBuildingAssets.objs[0].transform);
        TextPanel(menu.t2MapBuildingText.objs[0].transform);
        // The Colour tab's panel gets FlatColourPlacementPanel directly, and its single swatch
        // starts the flat colour selection when clicked.
        var colour = menu.t2MapBuildingColour.objs[0].AddComponent<FlatColourPlacementPanel>();
        colour.flatColourSelector = ColourSwatch("Colour", colour.transform, colour.StartFlatColourSelection);
        BarrierPanel(menu.t2MapBuildingBarrier.objs[0].transform);
        // The Eyedropper panel receives only its component; no controls are built for it here.
        menu.t2MapBuildingEyedropper.objs[0].AddComponent<EyedropperPlacementPanel>();
        // The Layering and Layer Stack tabs are built together, and each panel receives its own
        // part.
        LayeringPanels(menu.t2LayerLayering.objs[0].transform, menu.t2LayerStack.objs[0].transform);
        // These two builders take the menu itself because each fills several tabs' panels.
        MapToolsPanels(menu);
        SettingsPanels(menu);
        // Activating the menu now runs the held-back Awake and OnEnable of every component added
        // beneath it.
        menuObject.SetActive(true);

        // Clicks on the map select, drag and cycle through the objects under the cursor.
        new GameObject("MapRaycast").AddComponent<MapRaycast>();
        // BoxSelect runs last and needs an object tagged MapCanvas.
        BoxSelect();
    }

    /// <summary>
    /// The box a left drag in Select mode draws over the map and selects the objects under
    /// (MapBoxSelect): an image on the map's canvas, shown only while a drag lasts.
    /// </summary>
    static void BoxSelect()
    {
        // The box is parented to the object tagged MapCanvas, not to the canvas passed into
        // AddToMainScene.
        var box = CoreViews.Node("MapBoxSelect", GameObject.FindGameObjectWithTag("MapCanvas").transform, typeof(DrasavoUIImage));
        // Only the image component is disabled. The object stays active, so MapBoxSelect is not
        // switched off along with it.
        box.GetComponent<DrasavoUIImage>().enabled = false;
        box.AddComponent<MapBoxSelect>();
    }

    /// <summary>The "Menu - …" command each second-tier tab opens (CartographerTierMenuActivation.ProcessHotkey).</summary>
    static readonly System.Collections.Generic.Dictionary<string, string> MenuCommands = new System.Collections.Generic.Dictionary<string, string>
    {
        { "t2MapBuildingAssets", "Menu - Builder - Assets" }, { "t2MapBuildingText", "Menu - Builder - Text" },
        { "t2MapBuildingShadows", "Menu - Builder - Shadows" }, { "t2MapBuildingColour", "Menu - Builder - Colour" },
        { "t2MapBuildingLight", "Menu - Builder - Light" }, { "t2MapBuildingBarrier", "Menu - Builder - Barrier" },
        { "t2MapBuildingBlur", "Menu - Builder - Blur" }, { "t2MapBuildingEyedropper", "Menu - Builder - Eyedropper" },
        { "t2CustomizeTransforms", "Menu - Customize - Transforms" }, { "t2CustomizeColour", "Menu - Customize - Colour" },
        { "t2CustomizeBlocking", "Menu - Customize - Blocking" }, { "t2CustomizeLine", "Menu - Customize - Line" },
        { "t2CustomizeTile", "Menu - Customize - Tile" }, { "t2CustomizeText", "Menu - Customize - Text" },
        { "t2CustomizeBlur", "Menu - Customize - Blur" }, { "t2CustomizeLight", "Menu - Customize - Light" },
        { "t2CustomizeVideo", "Menu - Customize - Video" }, { "t2CustomizeAmbience", "Menu - Customize - Ambience" },
        { "t2CustomizeAnimation", "Menu - Customize - Animation" }, { "t2CustomizeEffects", "Menu - Customize - Effects" },
        { "t2CustomizeContentLink", "Menu - Customize - Content Link" }, { "t2CustomizeGroup", "Menu - Customize - Group" },
        { "t2CustomizeGridScaling", "Menu - Customize - Grid Scaling" }, { "t2CustomizeShadows", "Menu - Customize - Shadows" },
        { "t2LayerLayering", "Menu - Layering - Layering" }, { "t2LayerStack", "Menu - Layering - Layer Stack" },
        { "t2MapToolsMapInfo", "Menu - Map Tools - Map Info" }, { "t2MapToolsGrid", "Menu - Map Tools - Grid" },
        { "t2MapToolsMapBackground", "Menu - Map Tools - Map Background" }, { "t2MapToolsTimeOfDay", "Menu - Map Tools - Time of Day" },
        { "t2MapToolsBookmarks", "Menu - Map Tools - Bookmarks" }, { "t2MapToolsLockedContent", "Menu - Map Tools - Locked Content" },
        { "t2MapToolsMapRotation", "Menu - Map Tools - Map Rotation" }, { "t2MapToolsMissingAssets", "Menu - Map Tools - Missing Assets" },
        { "t2MapToolsOptimise", "Menu - Map Tools - Optimise" }, { "t2LivePlayTokens", "Menu - Live Play - Tokens" },
        { "t2LivePlayDice", "Menu - Live Play - Dice" }, { "t2LivePlayPlayerScreen", "Menu - Live Play - Player Screen" },
        { "t2LivePlayFogOfWar", "Menu - Live Play - Fog Of War" }, { "t2LivePlayPing", "Menu - Live Play - Ping" },
        { "t2LivePlayMeasurement", "Menu - Live Play - Measurement" }, { "t2LivePlayTouchSettings", "Menu - Live Play - Touch" },
        { "t2ContentExport", "Menu - Content - Export" }, { "t2ContentPacks", "Menu - Content - Packs" },
        { "t2ContentIndex", "Menu - Content - Index" }, { "t2MapExport", "Menu - Export - Export" },
        { "t2SettingsAccessibility", "Menu - Settings - Accessibility" }, { "t2SettingsDisplay", "Menu - Settings - Display" },
        { "t2SettingsHotkey", "Menu - Settings - Hotkeys" }, { "t2SettingsMap", "Menu - Settings - Map" },
        { "t2SettingsQuality", "Menu - Settings - Performance" }, { "t2SettingsWidget", "Menu - Settings - Widgets" },
        { "t2SettingsAutosave", "Menu - Settings - Autosave" }, { "t2SettingsDefaultIconColour", "Menu - Settings - Icon Colour" },
        { "t2SettingsNotes", "Menu - Settings - Notes" }, { "t2SettingsLayering", "Menu - Settings - Layering" },
        { "t2SettingsLighting", "Menu - Settings - Lighting" }, { "t2SettingsIndicators", "Menu - Settings - Indicators" },
        { "t2SettingsQuickAccess", "Menu - Settings - Quick Access" }, { "t2SettingsAudio", "Menu - Settings - Audio" },
        { "t2SettingsURI", "Menu - Settings - URI" },
    };

    /// <summary>
    /// The Maps tab: a blank map, the map browser, save, unload and the map import.
    /// </summary>
    static void MapsPanel(Transform panel, MapManagerUpgrade maps)
    {
        // NewMapPublic is bound straight through Button as the click listener.
        Button("BlankMap", panel, maps.NewMapPublic);
        // Passing null leaves the click empty so the OpenWindow added next can be wired to it.
        var browser = Button("MapBrowser", panel, null);
        var open = browser.gameObject.AddComponent<OpenWindow>();
        // This name matches the Map Browser window registered in Register.
        open.windowName = "Map Browser";
        browser.onClick.AddListener(open.Open);
        var save = Button("SaveMap", panel, null);
        // The save button starts non-interactable, and nothing in this file turns it on.
        save.interactable = false;
        // SaveMapButton sits on the save button itself, and its Pressed method handles the click.
        save.onClick.AddListener(save.gameObject.AddComponent<SaveMapButton>().Pressed);
        // UnloadMap and ImportMapBtn are added to the panel object, not to their buttons.
        Button("UnloadMap", panel, null).onClick.AddListener(panel.gameObject.AddComponent<UnloadMap>().Unload);
        Button("ImportMap", panel, null).onClick.AddListener(panel.gameObject.AddComponent<ImportMapBtn>().SelectFilesForImport);
    }

    /// <summary>The New Map tab: the map's name, grid, background, time of day, drop shadows and boundary, and Create.</summary>
    static void NewMapPanel(Transform panel)
    {
        // NewMapPanel is added to the tab's panel, and each control below is stored in one of its
        // fields.
        var p = panel.gameObject.AddComponent<NewMapPanel>();
        p.mapNameField = Field("MapName", panel);
        p.createMapBtn = Button("CreateMap", panel, p.CreateMap);
        // The four grid buttons pass fixed codes to SetGridShape: -1 for NoGrid, 0 for Square, 1
        // for Hex and 2 for Iso.
        p.noGridBtn = Button("NoGrid", panel, () => p.SetGridShape(-1));
        p.squareGridBtn = Button("SquareGrid", panel, () => p.SetGridShape(0));
        p.hexGridBtn = Button("HexGrid", panel, () => p.SetGridShape(1));
        p.isoGridBtn = Button("IsoGrid", panel, () => p.SetGridShape(2));
        p.gridStyleDropdown = LibraryViews.Dropdown("GridStyle", panel);
        // Options are appended in order, so dropdown index 0 is Full, 1 is Half, 2 is Dot and 3 is
        // None.
        foreach (string style in new[] { "Full", "Half", "Dot", "None" })
            p.gridStyleDropdown.options.Add(new TMP_Dropdown.OptionData(style));
        p.gridOpacitySlider = CoreViews.Slider("GridOpacity", panel);
        p.gridColorSelector = ColourSwatch("GridColour", panel, p.SelectGridColour);
        p.mapBGColorSelector = ColourSwatch("BackgroundColour", panel, p.SelectMapBGColour);
        p.timeOfDaySlider = CoreViews.Slider("TimeOfDay", panel);
        // Only the upper bound is set here, to 24; the lower bound stays as CoreViews.Slider made
        // it.
        p.timeOfDaySlider.maxValue = 24f;
        p.mapBGTextureDropdown = LibraryViews.Dropdown("BackgroundTexture", panel);
        // Index 0 is None and index 1 is Grass1, the only two background textures offered here.
        p.mapBGTextureDropdown.options.Add(new TMP_Dropdown.OptionData("None"));
        p.mapBGTextureDropdown.options.Add(new TMP_Dropdown.OptionData("Grass1"));
        // With a null listener, toggling this checkbox calls nothing from here; NewMapPanel only
        // holds a reference to it.
        p.useDropShadowsCheckbox = Checkbox("UseDropShadows", panel, null);
        // The map boundary control is a text button whose click calls ChangeDefaultMapBarrierSize.
        p.preDefinedMapSizeSelectionText = CoreViews.TextButton("MapBoundary", panel);
        p.preDefinedMapSizeSelectionText.onClick.AddListener(p.ChangeDefaultMapBarrierSize);
        Button("SaveAsDefault", panel, p.SaveAsDefault);
        Button("ResetDefaults", panel, p.ResetDefaultSettings);
    }

    /// <summary>The Map Building tab: the eraser, whose button opens its panel of what it erases.</summary>
    static void MapBuildingPanel(Transform panel)
    {
        // EraserButton is added onto the Eraser button, and its eraserPanel is a hidden sibling of
        // that button.
        var eraser = Button("Eraser", panel, null).gameObject.AddComponent<EraserButton>();
        eraser.eraserPanel = CoreViews.Node("EraserPanel", panel);
        eraser.eraserPanel.SetActive(false);
        eraser.GetComponent<DrasavoButton>().onClick.AddListener(eraser.ButtonPressed);
        // There is one checkbox per listed EraserOptions value, named by ToString: Tiles, Objects,
        // Repeatables and Barriers. Each EraserOption keeps its value and receives the toggle
        // state through Pressed.
        foreach (MapOptions.EraserOptions option in new[] { MapOptions.EraserOptions.Tiles, MapOptions.EraserOptions.Objects, MapOptions.EraserOptions.Repeatables, MapOptions.EraserOptions.Barriers })
        {
            var o = Checkbox(option.ToString(), eraser.eraserPanel.transform, null).gameObject.AddComponent<EraserOption>();
            o.option = option;
            o.GetComponent<Toggle>().onValueChanged.AddListener(o.Pressed);
        }
    }

    /// <summary>
    /// The Assets tab: the button that opens the content browser (the "Asset Browser" window, or
    /// the docked panel when docking is chosen), and the content link options tokens are placed with.
    /// </summary>
    static void AssetsPanel(Transform panel)
    {
        // AssetPlacementPanel is attached to the panel, but none of the controls below are linked
        // to it here.
        panel.gameObject.AddComponent<AssetPlacementPanel>();
        var button = Button("AssetBrowser", panel, null);
        // The button carries both OpenWindow, named for the Asset Browser window, and
        // OpenContentSelectionPanel. Only the latter's Open is bound to the click.
        var window = button.gameObject.AddComponent<OpenWindow>();
        window.windowName = "Asset Browser";
        var open = button.gameObject.AddComponent<OpenContentSelectionPanel>();
        open.buttonFade = button.gameObject.AddComponent<SidePanelButtonFade>();
        // AssetBrowser builds the docked browser as a full window body under the panel, and it is
        // then hidden. assetBrowserWindow is that same ArkenWindowUI, read back from the docked
        // object.
        open.dockedPanel = AssetBrowser(CoreViews.Node("DockedAssetBrowser", panel).transform).gameObject;
        open.dockedPanel.SetActive(false);
        // This holder for the docked window buttons is created hidden and left empty here.
        open.dockedPanelWindowButtons = CoreViews.Node("DockedWindowButtons", panel);
        open.dockedPanelWindowButtons.SetActive(false);
        open.assetBrowserWindow = open.dockedPanel.GetComponent<ArkenWindowUI>();
        button.onClick.AddListener(open.Open);

        // The placement modes: each major mode's button, and the row of modes within it, which the
        // button shows in place of the other rows (SwapTabs) when its mode is set.
        Transform modes = CoreViews.Node("PlacementModes", panel).transform;
        // Three major modes in this order, where rows[i] belongs to majors[i].
        var majors = new[] { MapOptions.ObjectPlacementType.Object, MapOptions.ObjectPlacementType.Tile, MapOptions.ObjectPlacementType.Line };
        // Each row is named after its major's enum name, giving ObjectModes, TileModes and
        // LineModes; the minor loop finds the rows by those names.
        var rows = Array.ConvertAll(majors, major => CoreViews.Node(major + "Modes", modes));
        for (int i = 0; i < majors.Length; i++)
        {
            rows[i].SetActive(false);
            // The major button is named by its enum name (for example Tile), and its SwapTabs
            // shows rows[i].
            var tabs = Button(majors[i].ToString(), modes, null).gameObject.AddComponent<SwapTabs>();
            tabs.myTab = rows[i];
            // All three SwapTabs share the one rows array as the set of rows they swap between.
            tabs.allTabs = rows;
            // A second component on the same button sets the major mode, and its click runs
            // SetMapPlacement.
            var m = tabs.gameObject.AddComponent<SetMapMajorPlacementMode>();
            m.myType = majors[i];
            m.GetComponent<DrasavoButton>().onClick.AddListener(m.SetMapPlacement);
        }
        foreach (string minor in new[] { "Object:Single:Single", "Object:Fill:Tile", "Object:Brush:Brush", "Tile:Tiled:Tile", "Tile:Brush:Brush", "Tile:Polygon:Polygon",
            "Line:Straight:Line", "Line:Polygon:Polygon", "Line:Circle:Circle", "Line:Freeform:Brush" })
        {
            // Each string is major:button:placement. Tile:Polygon:Polygon makes button TilePolygon
            // under TileModes with major Tile and placement Polygon. In Object:Fill:Tile the
            // button name and the placement differ: the button is ObjectFill and the placement is
            // Tile.
            string[] parts = minor.Split(':');
            // modes.Find needs the first part to equal a major's enum name, because the rows were
            // named that way.
            var m = Button(parts[0] + parts[1], modes.Find(parts[0] + "Modes"), null).gameObject.AddComponent<SetMapMinorPlacementMode>();
            m.majorType = (MapOptions.ObjectPlacementType)Enum.Parse(typeof(MapOptions.ObjectPlacementType), parts[0]);
            // Enum.Parse throws ArgumentException if the third part is not a PlacementType name.
            m.myType = (MapOptions.PlacementType)Enum.Parse(typeof(MapOptions.PlacementType), parts[2]);
            m.GetComponent<DrasavoButton>().onClick.AddListener(m.SetMapPlacement);
        }

        // The placement options the mode shows (SetPlacementOptions), each a slider or checkbox
        // for its MapPlacementOptions value; the layer button's label names the layer placed on.
        var options = CoreViews.Node("PlacementOptions", panel);
        // The options are built inactive and reactivated once every control is set, so the added
        // components' Awake and OnEnable run with their fields filled.
        options.SetActive(false);
        var o = options.AddComponent<SetPlacementOptions>();
        // layerButton is a text node, and the ToggleLayer button is placed inside it.
        o.layerButton = CoreViews.Node("Layer", options.transform, typeof(DrasavoText));
        // The ToggleLayer button gets a SetPlacementSliderValue for Layer, but its click calls
        // ToggleLayer rather than SetValue.
        var layer = PlacementValue(Button("ToggleLayer", o.layerButton.transform, null).gameObject, SetPlacementSliderValue.PlacementSliders.Layer);
        layer.GetComponent<DrasavoButton>().onClick.AddListener(layer.ToggleLayer);
        // Each helper creates both the control and its SetPlacementSliderValue, and
        // SetPlacementOptions stores the control's GameObject.
        o.softBrushCheckbox = PlacementCheckbox("SoftBrush", options.transform, SetPlacementSliderValue.PlacementSliders.SoftBrush);
        o.tileBrushWidthSlider = PlacementSlider("TileBrushWidth", options.transform, SetPlacementSliderValue.PlacementSliders.TileableBrushWidth);
        o.objectDensitySlider = PlacementSlider("ObjectDensity", options.transform, SetPlacementSliderValue.PlacementSliders.ObjectBrushDensity);
        o.objectBrushWidthSlider = PlacementSlider("ObjectBrushWidth", options.transform, SetPlacementSliderValue.PlacementSliders.ObjectBrushWidth);
        o.lineWidthSlider = PlacementSlider("LineWidth", options.transform, SetPlacementSliderValue.PlacementSliders.RepeatableWidth);
        // Control names and the values they feed can differ: Opacity feeds TileableOpacity, and
        // LineWidth above feeds RepeatableWidth.
        o.opacitySlider = PlacementSlider("Opacity", options.transform, SetPlacementSliderValue.PlacementSliders.TileableOpacity);
        o.worldspaceSliderCheckbox = PlacementCheckbox("WorldspaceLine", options.transform, SetPlacementSliderValue.PlacementSliders.WorldspaceLine);
        o.lineOverhangCheckbox = PlacementCheckbox("LineOverhang", options.transform, SetPlacementSliderValue.PlacementSliders.LineOverhang);
        // The AlphaFriendlyColliders checkbox feeds ColliderMode.
        o.alphaFriendlyCollidersCheckbox = PlacementCheckbox("AlphaFriendlyColliders", options.transform, SetPlacementSliderValue.PlacementSliders.ColliderMode);
        o.randomisePlacementCheckbox = PlacementCheckbox("Randomise", options.transform, SetPlacementSliderValue.PlacementSliders.Randomise);
        // The randomisation section is a child GameObject stored alongside the other controls.
        o.randomisationOptions = RandomisationOptions(options.transform);
        o.animationPlayOnce = PlacementCheckbox("AnimationPlayOnce", options.transform, SetPlacementSliderValue.PlacementSliders.AnimPlayOnce);
        o.animationDestroyAfterOnePlay = PlacementCheckbox("AnimationDestroyAfterPlay", options.transform, SetPlacementSliderValue.PlacementSliders.AnimDestroyAfterPlay);
        o.animationGhostTileFrame = PlacementSlider("AnimationGhostFrame", options.transform, SetPlacementSliderValue.PlacementSliders.AnimationGhostFrame);

        // The content link presets tokens are placed with, by kind (SetNotePlacement shows one):
        // the generic token, the generic item, or a custom note preset.
        var links = options.AddComponent<ContentLinkPlacementPanel>();
        // The three buttons pass the kinds token, item and custom to SetNotePlacement.
        Button("TokenNotes", options.transform, () => o.SetNotePlacement("token"));
        Button("ItemNotes", options.transform, () => o.SetNotePlacement("item"));
        Button("CustomNotes", options.transform, () => o.SetNotePlacement("custom"));
        // Each kind has its own holder (GenericToken, GenericItem and CustomNote), kept on
        // SetPlacementOptions.
        o.noteGenericToken = CoreViews.Node("GenericToken", options.transform);
        links.genericTokenDropdown = LibraryViews.Dropdown("GenericTokens", o.noteGenericToken.transform);
        // The token dropdown has one option, Token, at index 0.
        links.genericTokenDropdown.options.Add(new TMP_Dropdown.OptionData("Token"));
        links.genericTokenDropdown.onValueChanged.AddListener(links.SystemTokenSelected);
        // There are two separate buttons under GenericToken: one calls GenericTokenSelected and
        // the other calls EmptyTokenPreset.
        Button("GenericTokenPreset", o.noteGenericToken.transform, links.GenericTokenSelected);
        Button("EmptyTokenPreset", o.noteGenericToken.transform, links.EmptyTokenPreset);
        o.noteGenericItem = CoreViews.Node("GenericItem", options.transform);
        links.genericItemDropdown = LibraryViews.Dropdown("GenericItems", o.noteGenericItem.transform);
        // Item, Weapon and Armour take dropdown indices 0 to 2.
        foreach (string item in new[] { "Item", "Weapon", "Armour" })
            links.genericItemDropdown.options.Add(new TMP_Dropdown.OptionData(item));
        links.genericItemDropdown.onValueChanged.AddListener(links.GenericItemSelected);
        // GenericItemSelected is bound both to the dropdown's int event and to this parameterless
        // click, so each binding resolves to its own overload.
        Button("GenericItemPreset", o.noteGenericItem.transform, links.GenericItemSelected);
        o.noteGenericCustom = CoreViews.Node("CustomNote", options.transform);
        links.contentLinkType = LibraryViews.Dropdown("CustomPresets", o.noteGenericCustom.transform);
        // The custom presets dropdown gets no options here, only its listener.
        links.contentLinkType.onValueChanged.AddListener(links.ContentTypeSelected);
        Button("CustomNotePreset", o.noteGenericCustom.transform, links.GenericCustomSelected);
        options.SetActive(true);
    }

    /// <summary>
    /// The ranges a randomised placement takes its rotation (degrees either way), scale and colour
    /// from (RandomisationPanel, which keeps each slider's value).
    /// </summary>
    static GameObject RandomisationOptions(Transform parent)
    {
        // The section is built inactive and reactivated before returning. Its parent options
        // object is still inactive at this point, so RandomisationPanel's Awake waits until
        // AssetsPanel activates the options at its end.
        var g = CoreViews.Node("Randomisation", parent);
        g.SetActive(false);
        var r = g.AddComponent<RandomisationPanel>();
        r.rotationSlider = CoreViews.Slider("Rotation", g.transform);
        // Rotation goes up to 180, so a range of 180 either way covers a full 360-degree turn.
        r.rotationSlider.maxValue = 180f;
        // Only ScaleMax gets a new upper bound of 2; ScaleMin keeps the range the slider was
        // created with.
        r.scaleMinSlider = CoreViews.Slider("ScaleMin", g.transform);
        r.scaleMaxSlider = CoreViews.Slider("ScaleMax", g.transform);
        r.scaleMaxSlider.maxValue = 2f;
        // The three colour sliders keep the range the slider was created with.
        r.hueSlider = CoreViews.Slider("Hue", g.transform);
        r.satSlider = CoreViews.Slider("Saturation", g.transform);
        r.briSlider = CoreViews.Slider("Brightness", g.transform);
        g.SetActive(true);
        return g;
    }

    /// <summary>
    /// Tags a control with the placement option it feeds. PlacementSlider, PlacementCheckbox and
    /// the layer toggle all go through here.
    /// </summary>
    static SetPlacementSliderValue PlacementValue(GameObject control, SetPlacementSliderValue.PlacementSliders value)
    {
        var v = control.AddComponent<SetPlacementSliderValue>();
        v.mySliderType = value;
        return v;
    }

    static GameObject PlacementSlider(string name, Transform parent, SetPlacementSliderValue.PlacementSliders value)
    {
        var slider = CoreViews.Slider(name, parent);
        var v = PlacementValue(slider.gameObject, value);
        // Each slider change passes its float on to SetValue.
        slider.onValueChanged.AddListener(f => v.SetValue(f));
        return slider.gameObject;
    }

    static GameObject PlacementCheckbox(string name, Transform parent, SetPlacementSliderValue.PlacementSliders value)
    {
        var box = Checkbox(name, parent, null);
        var v = PlacementValue(box.gameObject, value);
        // The checkbox passes its bool to SetValue, which is a different overload from the
        // slider's float one.
        box.onValueChanged.AddListener(b => v.SetValue(b));
        return box.gameObject;
    }

    /// <summary>
    /// The content browser (window "Asset Browser" and the docked panel alike): the media folder
    /// tree, and the chosen folder's content as buttons that pick it, with its search field.
    /// </summary>
    static ArkenWindowUI AssetBrowser(Transform g)
    {
        // The ArkenWindowUI is added to the given transform's own object, so the docked panel is
        // itself the window component.
        var w = g.gameObject.AddComponent<ArkenWindowUI>();
        w.windowName = "Asset Browser";
        w.windowType = "asset browser";
        // There are four size steps. Each default is twice its minimum in width and 1.5 times it
        // in height, so minimum 200x200 pairs with default 400x300.
        w.minSize = new System.Collections.Generic.List<Vector2> { new Vector2(200, 200), new Vector2(300, 300), new Vector2(400, 400), new Vector2(500, 500) };
        w.defaultSize = new System.Collections.Generic.List<Vector2> { new Vector2(400, 300), new Vector2(600, 450), new Vector2(800, 600), new Vector2(1000, 750) };
        // The header text sits on the root object, while the icon, fullscreen button and resizer
        // are children.
        w.headerText = CoreViews.Text(g.gameObject);
        w.headerIcon = CoreViews.Node("Icon", g, typeof(ArkenUIRawImage)).GetComponent<ArkenUIRawImage>();
        w.fullscreenImage = CoreViews.Node("Fullscreen", g, typeof(ArkenUIImage), typeof(TooltipTextObject)).GetComponent<ArkenUIImage>();
        w.resizer = CoreViews.Node("Resizer", g).GetComponent<RectTransform>();
        // The resizer icon is nested inside the resizer.
        w.resizerIcon = CoreViews.Node("ResizerIcon", w.resizer, typeof(ArkenUIImage)).GetComponent<ArkenUIImage>();
        FillAssetBrowser(g);
        return w;
    }

    static void FillAssetBrowser(Transform g)
    {
        // The selection menu is added to g's object, and its folder area and the Content child are
        // siblings under g.
        var menu = g.gameObject.AddComponent<CartographerContentSelectionMenu>();
        menu.folderArea = CoreViews.Node("Folders", g).transform;
        var content = CoreViews.Node("Content", g);
        var p = menu.selectionPanel = content.AddComponent<CartographerContentSelectionPanel>();
        // The search text reaches SetSearchText only when editing ends.
        p.searchField = Field("Search", content.transform);
        p.searchField.onEndEdit.AddListener(p.SetSearchText);
        p.searchingStatusText = CoreViews.Node("Status", content.transform, typeof(DrasavoText)).GetComponent<DrasavoText>();
        // The scrollbar's own Image is its target graphic, and its handle is a child Image's
        // RectTransform.
        p.scrollbar = CoreViews.Node("Scrollbar", content.transform, typeof(Image), typeof(DrasavoScrollbar)).GetComponent<DrasavoScrollbar>();
        p.scrollbar.targetGraphic = p.scrollbar.GetComponent<Image>();
        p.scrollbar.handleRect = CoreViews.Node("Handle", p.scrollbar.transform, typeof(Image)).GetComponent<RectTransform>();
        // The handle's Hover image is created without any stored reference.
        CoreViews.Node("Hover", p.scrollbar.handleRect, typeof(Image));
        p.scrollbar.size = 1f; // the list fits in its view until it grows past it
        p.holder = CoreViews.Node("Holder", content.transform).transform;
        // Dock is added last, directly under g, and calls ToggleDockState on the selection menu.
        Button("Dock", g, menu.ToggleDockState);
    }

    /// <summary>The Text tab: the text placed, its size, colour, outline and style.</summary>
    static void TextPanel(Transform panel)
    {
        panel.gameObject.SetActive(false);
        var p = panel.gameObject.AddComponent<TextPlacementPanel>();
        p.textField = Field("Text", panel);
        // The text field reports every change through onValueChanged. The font size field below
        // reports only when editing ends.
        p.textField.onValueChanged.AddListener(p.SetText);
        Field("FontSize", panel).onEndEdit.AddListener(p.SetFontSize);
        p.textColourSelector = ColourSwatch("TextColour", panel, p.StartTextColourSelection);
        p.outlineColour = ColourSwatch("OutlineColour", panel, p.StartOutlineColourSelection);
        // The Outline checkbox's listener is passed into Checkbox, and no reference to the
        // checkbox is kept.
        Checkbox("Outline", panel, p.SetOutline);
        // The outline width slider passes its float to SetOutlineWidth.
        CoreViews.Slider("OutlineWidth", panel).onValueChanged.AddListener(p.SetOutlineWidth);
        Checkbox("Bold", panel, p.SetBold);
        Checkbox("Italic", panel, p.SetItalic);
        Checkbox("Underline", panel, p.SetUnderline);
    }

    /// <summary>The Barrier tab: the wall, door, window, illusion and custom presets and what a barrier blocks.</summary>
    static void BarrierPanel(Transform panel)
    {
        var p = panel.gameObject.AddComponent<BarrierPlacementPanel>();
        // The five preset buttons pass wall, door, window, illusion and custom to
        // SetBarrierPreset.
        p.wallPresetBtn = Button("Wall", panel, () => p.SetBarrierPreset("wall"));
        p.doorPresetBtn = Button("Door", panel, () => p.SetBarrierPreset("door"));
        p.windowPresetBtn = Button("Window", panel, () => p.SetBarrierPreset("window"));
        p.illusionPresetBtn = Button("Illusion", panel, () => p.SetBarrierPreset("illusion"));
        p.customPresetBtn = Button("Custom", panel, () => p.SetBarrierPreset("custom"));
        // Each toggle is both stored on BarrierPlacementPanel and bound to its setter.
        p.blockLightToggle = Checkbox("BlocksLight", panel, p.SetBlocksLight);
        p.blockVisionToggle = Checkbox("BlocksVision", panel, p.SetBlocksVision);
        p.blockSoundToggle = Checkbox("BlocksSound", panel, p.SetBlocksSound);
        p.blockMovementToggle = Checkbox("BlocksMovement", panel, p.SetBlocksMovement);
        p.toggleableToggle = Checkbox("Toggleable", panel, p.SetBlockToggleable);
        p.oneWayToggle = Checkbox("OneWay", panel, p.SetOneWayBlocking);
        p.oneWayDirectionToggle = Checkbox("OneWayDirection", panel, p.SetOneWayBlockingDirection);
    }

    /// <summary>The Layering tabs: moving the selection through the layers and levels, and the layer stack.</summary>
    static void LayeringPanels(Transform layering, Transform stack)
    {
        // LayerManipulationPanel sits on the Layering tab's panel; the stack tab is filled
        // separately below.
        var l = layering.gameObject.AddComponent<LayerManipulationPanel>();
        l.onTerrainLayerText = CoreViews.Node("OnTerrainLayer", layering, typeof(DrasavoText)).GetComponent<DrasavoText>();
        l.currentLevelText = CoreViews.Node("CurrentLevel", layering, typeof(DrasavoText)).GetComponent<DrasavoText>();
        // The LayerID field is applied when editing ends.
        l.layerIDInput = Field("LayerID", layering);
        l.layerIDInput.onEndEdit.AddListener(l.SetLayerID);
        Button("MoveUpOne", layering, l.MoveUpOne);
        Button("MoveDownOne", layering, l.MoveDownOne);
        Button("MoveToTop", layering, l.MoveToTop);
        Button("MoveToBottom", layering, l.MoveToBottom);
        Button("MoveUpOneLevel", layering, l.MoveUpOneLevel);
        Button("MoveDownOneLevel", layering, l.MoveDownOneLevel);
        Button("MoveAboveObject", layering, l.MoveAboveObject);
        Button("MoveBelowObject", layering, l.MoveBelowObject);
        // The TerrainLayer checkbox passes its bool to SetTerrainLayer and is not stored.
        Checkbox("TerrainLayer", layering, l.SetTerrainLayer);

        stack.gameObject.SetActive(false);
        // LayerStackPanel lives on a Panel child, not on the tab panel itself.
        var s = CoreViews.Node("Panel", stack, typeof(LayerStackPanel)).GetComponent<LayerStackPanel>();
        s.showSelectedToggle = Checkbox("ShowOnlySelected", stack, s.SetShowOnlySelected);
        Field("Search", stack).onValueChanged.AddListener(s.SetSearchTerm);
        // Each heading gets the same LayerStackPanel plus a flag: true for terrain and false for
        // objects.
        s.terrainLayerHeader = LayerStackHeading("TerrainLayer", stack, s, true);
        s.objectLayerHeader = LayerStackHeading("ObjectLayer", stack, s, false);
        s.transform.SetAsLastSibling(); // enabled after the headings, so they hear its refresh
    }

    /// <summary>A layer stack heading: its button folds its layer's list (items go beside it, under the list).</summary>
    static LayerStackHeadingUI LayerStackHeading(string name, Transform stack, LayerStackPanel panel, bool terrain)
    {
        // The heading's holder, named TerrainLayer or ObjectLayer, contains the Heading button.
        var list = CoreViews.Node(name, stack);
        var h = Button("Heading", list.transform, null).gameObject.AddComponent<LayerStackHeadingUI>();
        h.panel = panel;
        // showTerrainLayer picks which layer list this heading stands for.
        h.showTerrainLayer = terrain;
        // The Indicator child is stored as toggledIndicator.
        h.toggledIndicator = CoreViews.Node("Indicator", h.transform).transform;
        h.GetComponent<DrasavoButton>().onClick.AddListener(h.Toggle);
        return h;
    }

    /// <summary>The Map Tools tabs of this part: the map's file details and tile list, its missing content, and optimising.</summary>
    static void MapToolsPanels(CartographerTierMenuActivation menu)
    {
        Transform info = menu.t2MapToolsMapInfo.objs[0].transform;
        var f = info.gameObject.AddComponent<MapFileSettingsPanel>();
        // Each name is both the child's name and the public field it fills, so a node named
        // fileSizeText goes into the field fileSizeText. GetField returns null for a name that is
        // not a public field, and SetValue would then throw.
        foreach (string text in new[] { "mapNameText", "creationDateText", "lastModifiedText", "createdByText", "filenameText", "fileSizeText", "assetsUsedText" })
            typeof(MapFileSettingsPanel).GetField(text).SetValue(f, CoreViews.Node(text, info, typeof(DrasavoText)).GetComponent<DrasavoText>());
        Button("GenerateTileList", info, f.GenerateTileList);
        Button("ShowMapInBrowser", info, f.ShowMapInBrowser);

        // The missing-assets tab holds a Holder for entries, an auto-find progress slider with its
        // status text, and three action buttons.
        Transform missing = menu.t2MapToolsMissingAssets.objs[0].transform;
        var m = missing.gameObject.AddComponent<CartographerMissingContentPanel>();
        m.holder = CoreViews.Node("Holder", missing).transform;
        m.missingContentAutoFindSlider = CoreViews.Slider("AutoFindProgress", missing);
        m.missingContentAutoFinderUpdateText = CoreViews.Node("AutoFindStatus", missing, typeof(DrasavoText)).GetComponent<DrasavoText>();
        Button("AutoFind", missing, m.AutoFindContent);
        Button("SaveChanges", missing, m.SaveChanges);
        Button("ClearAll", missing, m.ClearAllMissingAssets);

        // The six optimise checkboxes carry no listener; MapOptimisePanel only keeps references to
        // them, and the Optimise button runs BeginOptimiseMap.
        Transform optimise = menu.t2MapToolsOptimise.objs[0].transform;
        var o = optimise.gameObject.AddComponent<MapOptimisePanel>();
        o.flattenTerrainToggle = Checkbox("FlattenTerrain", optimise, null);
        o.flattenLinesToggle = Checkbox("FlattenLines", optimise, null);
        o.flattenObjectsToggle = Checkbox("FlattenObjects", optimise, null);
        o.onlyRenderThisLevelToggle = Checkbox("OnlyThisLevel", optimise, null);
        o.lowerAssetQualityToggle = Checkbox("LowerAssetQuality", optimise, null);
        o.openOptimisedMapWhenCompleteToggle = Checkbox("OpenWhenComplete", optimise, null);
        Button("Optimise", optimise, o.BeginOptimiseMap);
    }

    /// <summary>
    /// The map's settings tabs: each option a checkbox or colour swatch named by its option
    /// (SetMapOption shows the kept value and its setter keeps the change), the barrier and map
    /// icon colours, and the window position reset.
    /// </summary>
    static void SettingsPanels(CartographerTierMenuActivation menu)
    {
        // All map options below go into the Map settings tab's panel.
        Transform map = menu.t2SettingsMap.objs[0].transform;
        // Each entry is Option:Setter. SnapToGrid:SetSnapToGrid makes a checkbox named SnapToGrid
        // whose SetMapOption has myOption SnapToGrid and whose changes call SetSnapToGrid.
        foreach (string option in new[] { "GridBehindObjects:SetGridBehindObjects", "SnapToGrid:SetSnapToGrid", "AutoScrollEncounter:SetAutoScroll",
            "BarriersVisible:SetShowBarriers", "UseDefaultLineWidth:SetUseDefaultLineWidth", "DoubleClickActivatesContentLinks:SetDoubleClickActivatesContentLinks",
            "DoubleClickEndsPlacement:SetDoubleClickEndsPlacement", "DuplicateOffset:SetDuplicateOffset", "ShowContentWindowWhenSelecting:SetShowContentWindowWhenContentSelected",
            "HiddenContentTransparent:SetHiddenContentTransparent", "ContentFadeIn:SetContentFadeInOnPlacement", "ContentFadeOnHide:SetContentFadeOnUnhide",
            "ContentFadeOut:SetContentFadeOutOnDelete" })
            Option(map, option);
        // The colour options follow the same pattern but build swatches, and a click calls the
        // named parameterless setter.
        foreach (string option in new[] { "MapBGColour:SetCartographerBGColour", "SelectionBracketColor:SetSelectionBracketColor",
            "SubSelectionBracketColor:SetSubSelectionBracketColor", "SelectionBoxColor:SetSelectionBoxColor", "AltTextColour:SetAltTextColour" })
            ColourOption(map, option);
        // There is one node per barrier type: for example, WallBarrierColour with myBarrierType
        // Wall, whose swatch calls SetBarrierColor.
        foreach (string barrier in new[] { "Wall", "Door", "Window", "Other" })
        {
            var b = CoreViews.Node(barrier + "BarrierColour", map).AddComponent<SetBarrierColour>();
            b.myBarrierType = barrier;
            b.myColour = ColourSwatch("Colour", b.transform, b.SetBarrierColor);
        }
        // The reset button has no component of its own. It borrows the SetMapOption on the
        // MapBGColour swatch built above, so it must come after the colour loop.
        Button("ResetWindowPositions", map, null).onClick.AddListener(map.Find("MapBGColour").GetComponent<SetMapOption>().ResetWindowPositions);

        // The Autosave tab holds a single option.
        Option(menu.t2SettingsAutosave.objs[0].transform, "AutosaveToggle:SetAutosaveEnabled");
        foreach (string option in new[] { "EnableLevelShadow:SetLevelShadowEnabled", "DarkenLowerLevels:SetDarkenLowerLevels", "HideLowerLevels:SetLowerLevelsHidden",
            "ShowUpperLevel:SetShowLevelAbove", "ReverseLayerStackOrder:SetReverseLayerStack" })
            Option(menu.t2SettingsLayering.objs[0].transform, option);
        Transform lighting = menu.t2SettingsLighting.objs[0].transform;
        foreach (string option in new[] { "DynamicLightsEnabled:SetDynamicLightsEnabled", "DynamicLightsAutoUpdate:SetDynamicLightsAutoUpdate", "LightFade:SetLightFadesOnChange" })
            Option(lighting, option);
        // Update Lighting likewise borrows the SetMapOption of the DynamicLightsEnabled checkbox,
        // so it must follow the lighting loop.
        Button("UpdateLighting", lighting, null).onClick.AddListener(lighting.Find("DynamicLightsEnabled").GetComponent<SetMapOption>().DynamicLightingManualUpdate);

        foreach (string icon in new[] { "AmbiencePreset", "Bookmark", "File", "Folder", "GenericLink", "HotkeyProfile", "LightSource", "Map", "MediaFile",
            "Playlist", "Note", "ScreenProfile", "SFXPalette", "SFX", "Song", "TimeOfDay", "UIWindow", "WebLink" }) // MapOptions.mapIconDefaultColour's icons
        {
            // Each icon gets a node named after the icon plus IconColour (for example
            // MapIconColour), holding a swatch that calls SetOverlayColor.
            var c = CoreViews.Node(icon + "IconColour", menu.t2SettingsDefaultIconColour.objs[0].transform).AddComponent<MapContentLinkDefaultColourOption>();
            c.myIcon = icon;
            c.iconColour = ColourSwatch("Colour", c.transform, c.SetOverlayColor);
        }
    }

    /// <summary>A checkbox for "Option:Setter": SetMapOption for the option, the change going to its setter.</summary>
    static void Option(Transform panel, string optionAndSetter)
    {
        // Splitting on the colon gives parts[0], the option and checkbox name, and parts[1], the
        // setter name.
        string[] parts = optionAndSetter.Split(':');
        var box = Checkbox(parts[0], panel, null);
        var o = box.gameObject.AddComponent<SetMapOption>();
        o.myOption = parts[0];
        // CreateDelegate looks up the named method on this SetMapOption at runtime. It throws
        // ArgumentException if no instance method of that name takes a bool and returns void.
        box.onValueChanged.AddListener((UnityEngine.Events.UnityAction<bool>)Delegate.CreateDelegate(typeof(UnityEngine.Events.UnityAction<bool>), o, parts[1]));
    }

    /// <summary>A colour swatch for "Option:Setter": SetMapOption for the option, a click opening the colour prompt through its setter.</summary>
    static void ColourOption(Transform panel, string optionAndSetter)
    {
        string[] parts = optionAndSetter.Split(':');
        // The swatch's button is on the same object, so GetComponent<DrasavoButton> on the
        // SetMapOption finds it.
        var o = ColourSwatch(parts[0], panel, null).gameObject.AddComponent<SetMapOption>();
        o.myOption = parts[0];
        // The setter is bound as a parameterless UnityAction, and a name that matches no such
        // method makes CreateDelegate throw.
        o.GetComponent<DrasavoButton>().onClick.AddListener((UnityEngine.Events.UnityAction)Delegate.CreateDelegate(typeof(UnityEngine.Events.UnityAction), o, parts[1]));
    }

    /// <summary>
    /// With a null onClick, the button is returned without a listener so the caller can attach its
    /// own.
    /// </summary>
    static DrasavoButton Button(string name, Transform parent, UnityEngine.Events.UnityAction onClick)
    {
        var b = MenuButton(name, parent);
        if (onClick != null)
            b.onClick.AddListener(onClick);
        return b;
    }

    static DrasavoCheckbox Checkbox(string name, Transform parent, UnityEngine.Events.UnityAction<bool> onChanged)
    {
        // Each checkbox is an Image plus a DrasavoCheckbox, with the Image as target graphic; as
        // with Button, null means no listener.
        var c = CoreViews.Node(name, parent, typeof(Image), typeof(DrasavoCheckbox)).GetComponent<DrasavoCheckbox>();
        c.targetGraphic = c.GetComponent<Image>();
        if (onChanged != null)
            c.onValueChanged.AddListener(onChanged);
        return c;
    }

    static DrasavoInputField Field(string name, Transform parent)
    {
        var f = CoreViews.Node(name, parent, typeof(Image), typeof(DrasavoInputField)).GetComponent<DrasavoInputField>();
        // The field's text component comes from CoreViews.Text on the field object itself.
        f.textComponent = CoreViews.Text(f.gameObject);
        return f;
    }

    /// <summary>A colour swatch: its image shows the colour; a click opens the colour prompt.</summary>
    static DrasavoColourSelector ColourSwatch(string name, Transform parent, UnityEngine.Events.UnityAction onClick)
    {
        // A swatch is a button with a DrasavoColourSelector on the same object. The selector is
        // returned, and the button stays reachable through GetComponent.
        var b = Button(name, parent, onClick);
        return b.gameObject.AddComponent<DrasavoColourSelector>();
    }

    static DrasavoButton MenuButton(string name, Transform parent)
    {
        // Every button built here has the same two components, with its own Image as target
        // graphic.
        var g = CoreViews.Node(name, parent, typeof(Image), typeof(DrasavoButton));
        var b = g.GetComponent<DrasavoButton>();
        b.targetGraphic = g.GetComponent<Image>();
        return b;
    }

    /// <summary>
    /// The object every placed piece of content is built on (the scene sets it as
    /// GameObjectReference.mapBaseObject): its renderer and collider are added by the tile
    /// renderer and shape the preset asks for.
    /// </summary>
    static GameObject MapBaseObject()
    {
        // Only the two scripts are added; Node adds no renderer or collider here.
        return Node("MapBaseObject", typeof(MapObjectUpgrade), typeof(MapClickableObject));
    }

    /// <summary>A plain object with the components; a sprite renderer gets the default sprite material, as in Unity.</summary>
    static GameObject Node(string name, params Type[] components)
    {
        // Unlike CoreViews.Node, this takes no parent, so the object is created at the scene root.
        var g = new GameObject(name);
        // Types are added in the order given. The pattern test matches only SpriteRenderer, so
        // objects with MeshRenderer or LineRenderer get no material here.
        foreach (Type t in components)
            if (g.AddComponent(t) is SpriteRenderer sprite)
                sprite.sharedMaterial = Resources.Load<Material>("Materials/Sprites-Default");
        return g;
    }
}
