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
    public static void Register()
    {
        Resources.Register("Prefabs/Map/MapBaseObject", MapBaseObject);
        Resources.Register("Prefabs/UI/LoadBar", () =>
        {
            var g = CoreViews.Node("LoadBar", null, typeof(LoadBar));
            var l = g.GetComponent<LoadBar>();
            l.bar = CoreViews.Node("Bar", g.transform, typeof(Image)).GetComponent<RectTransform>();
            l.statusText = CoreViews.Node("Status", g.transform, typeof(TextMeshProUGUI)).GetComponent<TextMeshProUGUI>();
            return g;
        });
        Resources.Register("Prefabs/Map/MapGhostTile", () => Node("MapGhostTile", typeof(SpriteRenderer)));
        Resources.Register("Prefabs/Map/MapBaseDropShadow", () =>
        {
            var g = Node("MapBaseDropShadow", typeof(SpriteRenderer), typeof(MapDropShadowUpgrade));
            g.GetComponent<SpriteRenderer>().sharedMaterial = Resources.Load<Material>("Materials/ObjectDropShadow");
            return g;
        });
        Resources.Register("Prefabs/Map/MapSingleTile", () => Node("MapSingleTile", typeof(SpriteRenderer)));
        Resources.Register("Prefabs/Map/GroupGhostObject", () => Node("GroupGhostObject", typeof(SpriteRenderer)));
        Resources.Register("Prefabs/Map/SelectionArea", () => Node("SelectionArea", typeof(SpriteRenderer)));
        Resources.Register("Prefabs/Map/EraserGhost", () => Node("EraserGhost", typeof(SpriteRenderer)));
        Resources.Register("Prefabs/Map/PolyTerrainMarker", () => Node("PolyTerrainMarker", typeof(SpriteRenderer)));
        Resources.Register("Prefabs/Map/HexTile", () => Node("HexTile", typeof(MeshFilter), typeof(MeshRenderer)));
        Resources.Register("Prefabs/Map/IsoTile", () => Node("IsoTile", typeof(MeshFilter), typeof(MeshRenderer)));
        Resources.Register("Prefabs/Map/MapBrushCap", () => Node("MapBrushCap", typeof(MeshFilter), typeof(MeshRenderer)));
        Resources.Register("Prefabs/Map/MapGhostBrush", () => Node("MapGhostBrush", typeof(MeshFilter), typeof(MeshRenderer)));
        Resources.Register("Prefabs/Map/MapGenericGhostBrush", () => Node("MapGenericGhostBrush", typeof(LineRenderer)));
        Resources.Register("Prefabs/Map/MapGhostWall", () =>
        {
            var g = Node("MapGhostWall", typeof(LineRenderer));
            g.GetComponent<LineRenderer>().positionCount = 2; // the preview segment's two ends
            return g;
        });
        Resources.Register("Prefabs/Map/MapGhostBarrier", () => Node("MapGhostBarrier", typeof(LineRenderer)));
        Resources.Register("Prefabs/Map/MapGhostTileText", () => Node("MapGhostTileText", typeof(MeshRenderer), typeof(TextMeshPro)));
        Resources.Register("Prefabs/Map/XbyXIndicator", () =>
        {
            var g = CoreViews.Node("XbyXIndicator", null, typeof(XbyXIndicator));
            g.GetComponent<XbyXIndicator>().myText = CoreViews.Node("Text", g.transform, typeof(TextMeshProUGUI)).GetComponent<TextMeshProUGUI>();
            return g;
        });
        Resources.Register("Prefabs/Map/ContentMoveHandle", () =>
        {
            var g = CoreViews.Node("ContentMoveHandle", null, typeof(Image), typeof(ContentMoveHandle));
            g.GetComponent<ContentMoveHandle>().myImg = g.GetComponent<Image>();
            return g;
        });
        Resources.Register("Prefabs/UI/Cartographer/CartographerContentButton", () =>
        {
            var g = CoreViews.Node("CartographerContentButton", null, typeof(Image), typeof(DrasavoButton), typeof(MultiSelectable), typeof(CartographerContentSelectionButton));
            var b = g.GetComponent<CartographerContentSelectionButton>();
            b.myImg = CoreViews.Node("Image", g.transform, typeof(RawImage)).GetComponent<RawImage>();
            b.myText = CoreViews.Node("Name", g.transform, typeof(DrasavoText)).GetComponent<DrasavoText>();
            b.contentTypeIcon = CoreViews.Node("ContentType", g.transform, typeof(Image), typeof(TooltipTextObject));
            b.contentTypeImg = b.contentTypeIcon.GetComponent<Image>();
            b.placementTypeIcon = CoreViews.Node("PlacementType", g.transform, typeof(Image));
            b.hoverImageObj = CoreViews.Node("Hover", g.transform);
            b.largeImage = CoreViews.Node("LargeImage", b.hoverImageObj.transform, typeof(DrasavoUIRawImage)).GetComponent<DrasavoUIRawImage>();
            b.delayedHover = g.AddComponent<DelayedHoverEffect>();
            b.hoverImageObj.SetActive(false);
            g.GetComponent<DrasavoButton>().onClick.AddListener(b.SelectContent);
            return g;
        });
        // The map browser: the folder tree of the map folder, and the chosen map's details, whose
        // description edits are saved to its meta and whose Open button opens it.
        Resources.Register("Prefabs/UI/Windows/Map Browser", () =>
        {
            var g = CoreViews.Window("Map Browser", "map browser");
            g.SetActive(false);
            var w = g.AddComponent<MapBrowserWindow>();
            w.folderArea = CoreViews.Node("Folders", g.transform).transform;
            var details = CoreViews.Node("Details", g.transform, typeof(MapBrowserPanel));
            details.SetActive(false);
            var p = w.selectionPanel = details.GetComponent<MapBrowserPanel>();
            p.mapNameText = CoreViews.Node("Name", details.transform, typeof(DrasavoText)).GetComponent<DrasavoText>();
            p.mapThumbnailImg = CoreViews.Node("Image", CoreViews.Node("Thumbnail", details.transform).transform, typeof(DrasavoUIRawImage)).GetComponent<DrasavoUIRawImage>();
            p.mapCreatorText = CoreViews.Node("Creator", details.transform, typeof(DrasavoText)).GetComponent<DrasavoText>();
            p.mapContentPackText = CoreViews.Node("Pack", details.transform, typeof(DrasavoText)).GetComponent<DrasavoText>();
            p.mapCreationDateText = CoreViews.Node("Created", details.transform, typeof(DrasavoText)).GetComponent<DrasavoText>();
            p.mapLastModifiedText = CoreViews.Node("Modified", details.transform, typeof(DrasavoText)).GetComponent<DrasavoText>();
            p.mapDescriptionField = CoreViews.Node("Description", details.transform, typeof(DrasavoInputField)).GetComponent<DrasavoInputField>();
            p.mapDescriptionField.onEndEdit.AddListener(p.SetDescription);
            CoreViews.TextButton("Open", details.transform).onClick.AddListener(p.OpenSelectedMap);
            return g;
        });
        Resources.Register("Prefabs/Map/UI/MissingContentButton", () =>
        {
            var g = CoreViews.Node("MissingContentButton", null, typeof(CartographerMissingContentButton));
            var b = g.GetComponent<CartographerMissingContentButton>();
            b.myImage = CoreViews.Node("Image", g.transform, typeof(Image)).GetComponent<Image>();
            b.replacementImgBorder = CoreViews.Node("ReplacementBorder", g.transform, typeof(DrasavoUIImage)).GetComponent<DrasavoUIImage>();
            b.notSelectedObj = CoreViews.Node("NotSelected", g.transform);
            b.tooltipSection = CoreViews.Node("Tooltip", g.transform, typeof(TooltipTextObject)).GetComponent<TooltipTextObject>();
            b.presetNameText = CoreViews.Node("Name", g.transform, typeof(DrasavoText)).GetComponent<DrasavoText>();
            return g;
        });
        Resources.Register("Prefabs/UI/Cartographer/Layering/LayerStackItem", () =>
        {
            var g = CoreViews.Node("LayerStackItem", null, typeof(MultiSelectable), typeof(LayerStackItemUI));
            var l = g.GetComponent<LayerStackItemUI>();
            l.layerPositionText = CoreViews.Node("Layer", g.transform, typeof(DrasavoText)).GetComponent<DrasavoText>();
            l.contentImg = CoreViews.Node("Image", g.transform, typeof(DrasavoUIRawImage), typeof(TooltipTextObject)).GetComponent<DrasavoUIRawImage>();
            l.imageHover = l.contentImg.GetComponent<TooltipTextObject>();
            l.myBtn = CoreViews.Node("Button", g.transform, typeof(DrasavoTextImageButton)).GetComponent<DrasavoTextImageButton>();
            l.myBtn.targetGraphic = l.myBtn.textComponent = CoreViews.Node("Text", l.myBtn.transform, typeof(DrasavoText)).GetComponent<DrasavoText>();
            return g;
        });
    }

    /// <summary>
    /// The map editor's parts of the main scene: the holder placed content goes under, the list of
    /// content a loaded map misses, the quick access shortcuts, the map cameras' fog levels, the map
    /// thumbnail camera, and the map menu (its first-tier and second-tier tabs, each opening its
    /// own panel).
    /// </summary>
    public static void AddToMainScene(Transform canvas)
    {
        Transform holder = GameObject.FindGameObjectWithTag("MapTileHolder").transform;
        var maps = UnityEngine.Object.FindObjectOfType<MapManagerUpgrade>();
        maps.mapTileHolder = holder;
        maps.missingContent = new GameObject("CartographerMissingContent").AddComponent<CartographerMissingContent>();
        UnityEngine.Object.FindObjectOfType<PlaceMapTile>().mapTileHolder = holder;
        // The quick access shortcuts the map's and its objects' right-click menus list.
        new GameObject("T3ShortcutManager").AddComponent<T3ShortcutManager>();

        // The map and player cameras look at the map from in front of it, and keep each level's
        // fog, which a saved map stores and loads.
        foreach (string cameraTag in new[] { "MainCamera", "PlayerMapCam" })
        {
            GameObject mapCamera = GameObject.FindGameObjectWithTag(cameraTag);
            mapCamera.transform.position = new Vector3(0f, 0f, -10f);
            mapCamera.AddComponent<FoW.FogOfWarChunkManager>();
            mapCamera.AddComponent<FogOfWarCamera>();
        }

        // The camera map thumbnails are taken with, rendering into its own texture when asked.
        var thumbnailCamera = new GameObject("MapThumbnailCamera").AddComponent<Camera>();
        thumbnailCamera.targetTexture = new RenderTexture(256, 256, 24);
        thumbnailCamera.enabled = false;
        thumbnailCamera.gameObject.AddComponent<CreateMapThumbnail>();

        var menuObject = CoreViews.Node("CartographerMenu", canvas);
        menuObject.SetActive(false);
        var menu = menuObject.AddComponent<CartographerTierMenuActivation>();
        menu.currentT1MenuText = CoreViews.Text(menuObject);
        menu.quickAccessShortcutBtn = MenuButton("QuickAccess", menuObject.transform);
        menu.closeBtn = MenuButton("Close", menuObject.transform);
        menu.forwardBtn = MenuButton("Forward", menuObject.transform);
        menu.backBtn = MenuButton("Back", menuObject.transform);
        foreach (System.Reflection.FieldInfo tabField in typeof(CartographerTierMenuActivation).GetFields())
        {
            if (tabField.FieldType != typeof(SwapTabsWithGroup))
                continue;
            var tab = MenuButton(tabField.Name, menuObject.transform).gameObject.AddComponent<SwapTabsWithGroup>();
            tab.buttonGroup = tabField.Name.Substring(0, 2);
            var panel = CoreViews.Node(tabField.Name + "Panel", menuObject.transform);
            panel.SetActive(false);
            tab.objs = new System.Collections.Generic.List<GameObject> { panel };
            tabField.SetValue(menu, tab);
        }
        menuObject.SetActive(true);
    }

    static DrasavoButton MenuButton(string name, Transform parent)
    {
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
        return Node("MapBaseObject", typeof(MapObjectUpgrade), typeof(MapClickableObject));
    }

    /// <summary>A plain object with the components; a sprite renderer gets the default sprite material, as in Unity.</summary>
    static GameObject Node(string name, params Type[] components)
    {
        var g = new GameObject(name);
        foreach (Type t in components)
            if (g.AddComponent(t) is SpriteRenderer sprite)
                sprite.sharedMaterial = Resources.Load<Material>("Materials/Sprites-Default");
        return g;
    }
}
