using System;
using System.Reflection;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// The map tools' prefabs: measurements, bookmarks, pings, status overlay icons, fog and grid
/// markers, the effect rows of the effects panel, light sources, the vision attachments and the
/// token indicators. (SelectionArea, XbyXIndicator and PolyTerrainMarker are the maps-model views'.)
/// </summary>
public static class MapsToolsViews
{
    const string Effects = "Prefabs/UI/Cartographer/Effects/EffectUI-";

    public static void Register()
    {
        Resources.Register("Prefabs/UI/Measurement/MeasurementToolStraight", () => Measurement<MeasurementToolStraight>("MeasurementToolStraight"));
        Resources.Register("Prefabs/UI/Measurement/MeasurementToolArc", () =>
        {
            GameObject g = Measurement<MeasurementArcTool>("MeasurementToolArc");
            Fill(g, g.GetComponent<MeasurementArcTool>(), "line1", "line2");
            g.GetComponent<MeasurementArcTool>().line1.gameObject.AddComponent<DrasavoUIImage>();
            g.GetComponent<MeasurementArcTool>().line2.gameObject.AddComponent<DrasavoUIImage>();
            return g;
        });

        Resources.Register("Prefabs/UI/Prompts/BookmarkCreationPrompt", () =>
        {
            GameObject g = CoreViews.Node("BookmarkCreationPrompt", null, typeof(BookmarkCreationPrompt));
            Fill(g, g.GetComponent<BookmarkCreationPrompt>(), "confirmButton", "bookmarkNameInput", "bookmarkDescriptionInput");
            return g;
        });
        Resources.Register("Prefabs/Map/MapBookmarkButton", () =>
        {
            GameObject g = CoreViews.Node("MapBookmarkButton", null, typeof(MapBookmarkButton));
            MapBookmarkButton b = g.GetComponent<MapBookmarkButton>();
            Fill(g, b, "deleteButton");
            b.myText = CoreViews.Node("Text", g.transform, typeof(DrasavoText), typeof(ArkenTextImageButton)).GetComponent<ArkenTextImageButton>();
            b.myText.targetGraphic = b.myText.textComponent = b.myText.GetComponent<DrasavoText>();
            b.myText.extraImages = new System.Collections.Generic.List<Graphic>();
            b.myText.backgroundImages = new System.Collections.Generic.List<Graphic>();
            b.myText.otherImages = new System.Collections.Generic.List<Graphic>();
            return g;
        });
        Resources.Register("Prefabs/Map/MapBookmarkIconIndicator", () =>
        {
            GameObject g = CoreViews.Node("MapBookmarkIconIndicator", null, typeof(MapBookmarkIndicatorIcon));
            MapBookmarkIndicatorIcon i = g.GetComponent<MapBookmarkIndicatorIcon>();
            Fill(g, i, "bookmarkNameBackground", "bookmarkIcon", "rimImage", "descriptionRimImage", "bookmarkNameText", "bookmarkDescriptionText", "bookmarkDescriptionBackground");
            i.bookmarkNameBackground.gameObject.AddComponent<Image>();
            i.bookmarkDescriptionBackground.gameObject.AddComponent<Image>();
            return g;
        });

        foreach (string ping in new[] { "StandardPing", "QuestionPing", "AlertPing" })
        {
            Resources.Register("Prefabs/Scenario/MapPing/" + ping, () =>
            {
                GameObject g = CoreViews.Node(ping, null, typeof(Image), typeof(MapPingObject));
                MapPingObject p = g.GetComponent<MapPingObject>();
                p.myRenderer = g.GetComponent<Image>();
                p.myAnimSprites = new System.Collections.Generic.List<Sprite> { Resources.Load<Sprite>("Sprites/Pings/" + ping) };
                return g;
            });
        }

        Resources.Register("Prefabs/Map/MapOverlayIconHolder", () => CoreViews.Node("MapOverlayIconHolder", null, typeof(HorizontalLayoutGroup)));
        Resources.Register("Prefabs/Map/MapOverlayIcon", () =>
        {
            GameObject g = CoreViews.Node("MapOverlayIcon", null, typeof(Image), typeof(DrasavoImageButton), typeof(TooltipTextObject), typeof(MapOverlayIcon));
            g.GetComponent<DrasavoImageButton>().onClick.AddListener(g.GetComponent<MapOverlayIcon>().Clicked);
            return g;
        });

        // The file browser asset's window the painter link opens (nothing takes its answer).
        Resources.Register("Prefabs/UI/FileBrowser", () => CoreViews.Node("FileBrowser", null, typeof(Image)));
        Resources.Register("Prefabs/UI/Point", () => CoreViews.Node("Point", null, typeof(Image)));
        Resources.Register("Prefabs/UI/UIPointer", () => CoreViews.Node("UIPointer", null, typeof(Image)));

        foreach (string grid in new[] { "BattleMapGrid", "BattleMapHexGrid", "BattleMapHexGridPointyTop", "BattleMapIsoGrid", "BattleMapGridMed", "BattleMapGridBig" })
        {
            Resources.Register("Prefabs/Map/" + grid, () =>
            {
                GameObject g = CoreViews.Node(grid, null, typeof(SpriteRenderer), typeof(GridObject));
                GridObject o = g.GetComponent<GridObject>();
                o.baseSpriteName = grid;
                o.fullSprite = Resources.Load<Sprite>("Sprites/Grid/" + grid);
                o.halfSprite = Resources.Load<Sprite>("Sprites/Grid/" + grid + "Half");
                o.dotSprite = Resources.Load<Sprite>("Sprites/Grid/" + grid + "Dot");
                return g;
            });
        }

        Effect<BlinkEffectUI>("Blink", "blinkSpeedSlider");
        Effect<DoubleClickEffectUI>("DoubleClick", "selectedFile");
        Effect<FloatEffectUI>("Float", "floatDirectionSlider", "floatDistanceSlider", "floatSpeedSlider");
        Effect<LightBlinkEffectUI>("LightBlink", "waitTimeSlider", "waitTimeVarianceSlider", "maxBlinkCountSlider");
        Effect<LightFlickerEffectUI>("LightFlicker", "intensitySlider");
        Effect<LineScrollEffectUI>("LineScroll", "scrollSpeedSlider", "reverseCheckbox");
        Effect<PivotRotateEffectUI>("PivotRotation", "speedSlider", "clockwiseCheckbox");
        Effect<PulseEffectUI>("Pulse", "scaleAmountSlider", "onTimeSlider", "offTimeSlider");
        Effect<RotateEffectUI>("Rotation", "speedSlider", "clockwiseCheckbox");
        Effect<ShakeEffectUI>("Shake", "intensitySlider");
        Effect<SoundTriggerEffectUI>("SoundTrigger", "selectedFile", "triggerType", "playWhileHiddenTrigger", "variableSoundTrigger", "volumeSlider");
        Effect<TileScrollEffectUI>("TileScroll", "scrollDirectionSlider", "scrollSpeedSlider");

        // An object's drop shadow: its sprite drawn black in the shadow material.
        Resources.Register("Materials/ObjectDropShadow", () => new Material((Shader)null) { name = "ObjectDropShadow" });
        Resources.Register("Prefabs/Map/MapBaseDropShadow", () =>
        {
            GameObject g = Plain("MapBaseDropShadow", typeof(SpriteRenderer), typeof(MapDropShadowUpgrade));
            g.GetComponent<SpriteRenderer>().sharedMaterial = Resources.Load<Material>("Materials/ObjectDropShadow");
            return g;
        });
        Resources.Register("Prefabs/Map/LightSource", () => Plain("LightSource", typeof(ZippyLights2D)));
        Resources.Register("Prefabs/Map/RegularVisionAttachment", () => Plain("RegularVisionAttachment", typeof(SpriteRenderer)));
        Resources.Register("Prefabs/Map/NightvisionAttachment", () => Plain("NightvisionAttachment", typeof(MeshFilter), typeof(MeshRenderer), typeof(MapObjectVisionMeshGen)));
        Resources.Register("Prefabs/Map/DarkvisionAttachment", () => Plain("DarkvisionAttachment", typeof(MeshFilter), typeof(MeshRenderer), typeof(MapObjectVisionMeshGen)));
        Resources.Register("Prefabs/Map/TokenIdentifierText", () => Plain("TokenIdentifierText", typeof(TextMeshPro), typeof(MapObjectTokenIdentiferAttachment)));
        Resources.Register("Prefabs/Map/StatRadialIndicator", () =>
        {
            GameObject g = CoreViews.Node("StatRadialIndicator", null, typeof(DrasavoUIImage), typeof(MapObjectIndicatorAttachment));
            MapObjectIndicatorAttachment a = g.GetComponent<MapObjectIndicatorAttachment>();
            a.myImg = g.GetComponent<DrasavoUIImage>();
            Fill(g, a, "indicatorState");
            a.colorGradient = new Gradient();
            return g;
        });
    }

    /// <summary>
    /// The map tools' managers in the main scene, each setting the static instance the Toolkit
    /// reaches: camera movement with the grid (one object, as GridManagement finds MapMovement
    /// beside it), rotation, the animation stepper, the video thumbnailer, the ambient light, the
    /// status overlays and the widget strip with one tinted widget per slot.
    /// </summary>
    public static void AddToMainScene(Transform canvas)
    {
        UnityEngine.Object.FindObjectOfType<PromptManager>().bookmarkCreationPromptObj = Resources.Load<GameObject>("Prefabs/UI/Prompts/BookmarkCreationPrompt");
        // The tools place what they make under the scene's map holder, which a map load clears.
        Transform holder = GameObject.FindGameObjectWithTag("MapTileHolder").transform;
        UnityEngine.Object.FindObjectOfType<PlaceMapTile>().mapTileHolder = holder;
        UnityEngine.Object.FindObjectOfType<MapManagerUpgrade>().mapTileHolder = holder;

        GameObject map = new GameObject("MapManagement");
        MapMovement movement = map.AddComponent<MapMovement>();
        movement.minZoom = 2f;
        movement.smallMedRange = 20f;
        movement.medRange = 40f;
        movement.medBigRange = 80f;
        movement.bigRange = 160f;
        movement.maxZoom = 320f;
        GridManagement grid = map.AddComponent<GridManagement>();
        grid.gridHolder = new GameObject("GridHolder");
        grid.smallGridHolder = new GameObject("SmallGrid").transform;
        grid.mediumGridHolder = new GameObject("MediumGrid").transform;
        grid.bigGridHolder = new GameObject("BigGrid").transform;
        foreach (Transform t in new[] { grid.smallGridHolder, grid.mediumGridHolder, grid.bigGridHolder })
            t.SetParent(grid.gridHolder.transform, false);

        // Both map cameras keep their fog per map level, which the map saves and loads.
        foreach (string tag in new[] { "MainCamera", "PlayerMapCam" })
        {
            GameObject cam = GameObject.FindGameObjectWithTag(tag);
            cam.AddComponent<FoW.FogOfWarChunkManager>();
            cam.AddComponent<FogOfWarCamera>();
        }

        // The player screen's camera takes the player view hotkeys; its UI camera follows it.
        PlayerCamera player = GameObject.FindGameObjectWithTag("PlayerMapCam").AddComponent<PlayerCamera>();
        player.uiCam = GameObject.FindGameObjectWithTag("PlayerMapUICam").GetComponent<Camera>();

        Plain("RotateMap", typeof(RotateMap));
        Plain("AnimationManager", typeof(AnimationManager));
        // Imported videos get their thumbnails from a frame this player opens.
        GameObject thumbnails = Plain("VideoThumbnailGenerator", typeof(RenderHeads.Media.AVProVideo.MediaPlayer), typeof(VideoThumbnailGenerator));
        thumbnails.GetComponent<VideoThumbnailGenerator>().mp = thumbnails.GetComponent<RenderHeads.Media.AVProVideo.MediaPlayer>();
        GameObject ambient = Plain("AmbientLight", typeof(Light));
        AmbientLight light = ambient.AddComponent<AmbientLight>();
        light.colorsForTime = new Gradient();
        light.colorsForTime.SetKeys(
            new[] { new GradientColorKey(new Color(0.1f, 0.1f, 0.25f), 0f), new GradientColorKey(Color.white, 0.5f), new GradientColorKey(new Color(0.1f, 0.1f, 0.25f), 1f) },
            new[] { new GradientAlphaKey(1f, 0f), new GradientAlphaKey(1f, 1f) });
        Plain("OverlayManager", typeof(OverlayManager)).GetComponent<OverlayManager>().lockAllcanvas = CoreViews.Node("LockAllCanvas", canvas);

        // The side menu: each tab a button over one panel, the T1 and T2 tabs each one group.
        GameObject menu = CoreViews.Node("CartographerMenu", canvas);
        menu.SetActive(false);
        CartographerTierMenuActivation tiers = menu.AddComponent<CartographerTierMenuActivation>();
        foreach (FieldInfo f in typeof(CartographerTierMenuActivation).GetFields())
        {
            if (f.FieldType == typeof(DrasavoButton))
                f.SetValue(tiers, CoreViews.Node(f.Name, menu.transform, typeof(Image), typeof(DrasavoButton)).GetComponent<DrasavoButton>());
            if (f.FieldType != typeof(SwapTabsWithGroup))
                continue;
            GameObject panel = CoreViews.Node(f.Name + "Panel", menu.transform);
            panel.SetActive(false);
            SwapTabsWithGroup tab = CoreViews.Node(f.Name, menu.transform, typeof(Image), typeof(DrasavoButton)).AddComponent<SwapTabsWithGroup>();
            tab.buttonGroup = f.Name.Substring(0, 2);
            tab.objs = new System.Collections.Generic.List<GameObject> { panel };
            f.SetValue(tiers, tab);
        }
        tiers.currentT1MenuText = CoreViews.Text(menu);
        menu.SetActive(true);

        GameObject strip = CoreViews.Node("WidgetHolder", canvas, typeof(DrasavoVerticalLayoutGroup));
        WidgetManager widgets = strip.AddComponent<WidgetManager>();
        widgets.defaultColour = Color.white;
        widgets.otherWidgetScrollView = CoreViews.Node("WidgetScrollView", strip.transform, typeof(Image)).GetComponent<RectTransform>();
        widgets.otherWidgetHolder = CoreViews.Node("OtherWidgets", widgets.otherWidgetScrollView).GetComponent<RectTransform>();
        widgets.allWidgetObjects = new System.Collections.Generic.List<GameObject>();
        widgets.widgetNameObjects = new System.Collections.Generic.List<GameObject>();
        foreach (FieldInfo f in typeof(WidgetManager).GetFields())
        {
            if (f.FieldType != typeof(GameObject))
                continue;
            GameObject w = CoreViews.Node(f.Name, widgets.otherWidgetHolder, typeof(DrasavoUIImage));
            widgets.widgetNameObjects.Add(CoreViews.Node("Name", w.transform));
            widgets.allWidgetObjects.Add(w);
            f.SetValue(widgets, w);
        }
    }

    static GameObject Measurement<T>(string name) where T : MeasurementTool
    {
        GameObject g = CoreViews.Node(name, null, typeof(DrasavoUIImage), typeof(T));
        T m = g.GetComponent<T>();
        Fill(g, m, "textPoint", "clearMeasurementBtn", "moveMeasurementBtn");
        m.clearMeasurementBtn.AddComponent<Button>();
        m.moveMeasurementBtn.AddComponent<Button>();
        m.clearMeasurementBtn.SetActive(false);
        m.moveMeasurementBtn.SetActive(false);
        return g;
    }

    static void Effect<T>(string name, params string[] fields) where T : EffectUIBase
    {
        Resources.Register(Effects + name, () =>
        {
            GameObject g = CoreViews.Node("EffectUI-" + name, null, typeof(T));
            Fill(g, g.GetComponent<T>(), fields);
            Fill(g, g.GetComponent<T>(), "effectEnabledToggle");
            return g;
        });
    }

    /// <summary>
    /// Sets each named field of c to a new child named after it: a GameObject, a transform, or the
    /// component the field's type names.
    /// </summary>
    static void Fill(GameObject g, Component c, params string[] fields)
    {
        foreach (string f in fields)
        {
            FieldInfo field = c.GetType().GetField(f, BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance);
            Type t = field.FieldType;
            GameObject child = CoreViews.Node(f, g.transform);
            object value = t == typeof(GameObject) ? child
                : t == typeof(Transform) || t == typeof(RectTransform) ? (object)child.transform
                : child.AddComponent(t);
            field.SetValue(c, value);
        }
    }

    static GameObject Plain(string name, params Type[] components)
    {
        GameObject g = new GameObject(name);
        foreach (Type t in components)
            g.AddComponent(t);
        return g;
    }
}
