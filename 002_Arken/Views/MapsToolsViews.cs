/*
 * Builds the map tools' interface in code rather than from authored assets. Register maps resource
 * paths to factories that assemble measurement tools, bookmark rows, pings, overlay icons, grid
 * objects, effect rows, materials and map attachments on demand. AddToMainScene runs once against
 * a scene that already holds the tagged cameras and core managers: it adds the map managers, then
 * builds the widget strip, the side-menu panels and the widgets in a fixed order, because later
 * steps read components that earlier ones added. Panel, Controls, Fill and Control use reflection
 * to give each component's fields child nodes carrying the right controls, so the wiring code can
 * attach listeners to fields that are already populated.
 */
using System;
using System.Reflection;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

/// <summary>
/// The map tools' prefabs: measurements, bookmarks, pings, status overlay icons, fog and grid
/// markers, the effect rows of the effects panel, light sources, the vision attachments and the
/// token indicators. (SelectionArea, XbyXIndicator and PolyTerrainMarker are the maps-model views'.)
/// </summary>
public static class MapsToolsViews
{
    /// <summary>
    /// Prefix shared by every effect row's path. Effect appends the row's name, so "Blink" is
    /// registered as Prefabs/UI/Cartographer/Effects/EffectUI-Blink, and that row's root node is
    /// named EffectUI-Blink.
    /// </summary>
    const string Effects = "Prefabs/UI/Cartographer/Effects/EffectUI-";

    /// <summary>
    /// Registers one factory per path. Each lambda builds its object only when it is called, so the
    /// sprites, materials and other registered paths it loads are looked up at that moment. A C#
    /// foreach variable is fresh in every iteration, so each lambda made in the loops below keeps
    /// its own ping or grid name.
    /// </summary>
    public static void Register()
    {
        // Measurement builds the parts every tool shares, and the straight tool needs nothing
        // more.
        Resources.Register("Prefabs/UI/Measurement/MeasurementToolStraight", () => Measurement<MeasurementToolStraight>("MeasurementToolStraight"));
        Resources.Register("Prefabs/UI/Measurement/MeasurementToolArc", () =>
        {
            GameObject g = Measurement<MeasurementArcTool>("MeasurementToolArc");
            // On top of Measurement's parts, Fill gives the arc's two lines fresh child nodes.
            // This has to happen before the next two lines read line1 and line2, which would
            // otherwise still be null. The image added to each node is what draws the line.
            Fill(g, g.GetComponent<MeasurementArcTool>(), "line1", "line2");
            g.GetComponent<MeasurementArcTool>().line1.gameObject.AddComponent<DrasavoUIImage>();
            g.GetComponent<MeasurementArcTool>().line2.gameObject.AddComponent<DrasavoUIImage>();
            return g;
        });

        CoreViews.RegisterOnUILayer("Prefabs/UI/Prompts/BookmarkCreationPrompt", () =>
        {
            GameObject g = CoreViews.Node("BookmarkCreationPrompt", null, typeof(BookmarkCreationPrompt));
            BookmarkCreationPrompt p = g.GetComponent<BookmarkCreationPrompt>();
            Fill(g, p, "bookmarkNameInput", "bookmarkDescriptionInput");
            // Fill builds the two inputs from their declared field types. The confirm button is a
            // text button under the prompt, and clicking it answers the prompt.
            p.confirmButton = CoreViews.TextButton("confirmButton", g.transform);
            p.confirmButton.onClick.AddListener(p.AnswerPrompt);
            return g;
        });
        Resources.Register("Prefabs/Map/MapBookmarkButton", () =>
        {
            GameObject g = CoreViews.Node("MapBookmarkButton", null, typeof(MapBookmarkButton));
            MapBookmarkButton b = g.GetComponent<MapBookmarkButton>();
            Fill(g, b, "deleteButton");
            // One node carries both the DrasavoText and the ArkenTextImageButton. The chained
            // assignment on the next line makes that same text both the button's target graphic
            // and its text component, so the label is the clickable part.
            b.myText = CoreViews.Node("Text", g.transform, typeof(DrasavoText), typeof(ArkenTextImageButton)).GetComponent<ArkenTextImageButton>();
            b.myText.targetGraphic = b.myText.textComponent = b.myText.GetComponent<DrasavoText>();
            // The three graphic lists start as empty lists rather than null.
            b.myText.extraImages = new System.Collections.Generic.List<Graphic>();
            b.myText.backgroundImages = new System.Collections.Generic.List<Graphic>();
            b.myText.otherImages = new System.Collections.Generic.List<Graphic>();
            // The row's name goes to the bookmark; its delete and edit buttons do as named.
            b.myText.onClick.AddListener(b.GoToBookmark);
            // Fill made deleteButton a bare node. The Image is added before the button so the
            // button has something to draw.
            b.deleteButton.AddComponent<Image>();
            b.deleteButton.AddComponent<DrasavoButton>().onClick.AddListener(b.DeleteBookmark);
            CoreViews.TextButton("Edit", g.transform).onClick.AddListener(b.EditBookmark);
            return g;
        });
        Resources.Register("Prefabs/Map/MapBookmarkIconIndicator", () =>
        {
            GameObject g = CoreViews.Node("MapBookmarkIconIndicator", null, typeof(MapBookmarkIndicatorIcon));
            MapBookmarkIndicatorIcon i = g.GetComponent<MapBookmarkIndicatorIcon>();
            // Fill creates all seven parts by their field types. Only the two backgrounds then get
            // an Image on their object, so they render as panels behind the name and description
            // texts.
            Fill(g, i, "bookmarkNameBackground", "bookmarkIcon", "rimImage", "descriptionRimImage", "bookmarkNameText", "bookmarkDescriptionText", "bookmarkDescriptionBackground");
            i.bookmarkNameBackground.gameObject.AddComponent<Image>();
            i.bookmarkDescriptionBackground.gameObject.AddComponent<Image>();
            return g;
        });

        foreach (string ping in new[] { "StandardPing", "QuestionPing", "AlertPing" })
        {
            Resources.Register("Prefabs/Scenario/MapPing/" + ping, () =>
            {
                // A ping is a UI image driven by MapPingObject, whose myRenderer is that same
                // Image. Its animation list holds a single frame, the sprite with the ping's own
                // name; for example, AlertPing loads Sprites/Pings/AlertPing.
                GameObject g = CoreViews.Node(ping, null, typeof(Image), typeof(MapPingObject));
                MapPingObject p = g.GetComponent<MapPingObject>();
                p.myRenderer = g.GetComponent<Image>();
                p.myAnimSprites = new System.Collections.Generic.List<Sprite> { Resources.Load<Sprite>("Sprites/Pings/" + ping) };
                return g;
            });
        }

        // The layout group lines the holder's overlay icons up in a row.
        Resources.Register("Prefabs/Map/MapOverlayIconHolder", () => CoreViews.Node("MapOverlayIconHolder", null, typeof(HorizontalLayoutGroup)));
        Resources.Register("Prefabs/Map/MapOverlayIcon", () =>
        {
            // The icon is an image button with a tooltip. Its click goes to the MapOverlayIcon on
            // the same object.
            GameObject g = CoreViews.Node("MapOverlayIcon", null, typeof(Image), typeof(DrasavoImageButton), typeof(TooltipTextObject), typeof(MapOverlayIcon));
            g.GetComponent<DrasavoImageButton>().onClick.AddListener(g.GetComponent<MapOverlayIcon>().Clicked);
            return g;
        });

        // The file browser asset's window the painter link opens: its stand-in answers without a window, so nothing is shown.
        Resources.Register("Prefabs/UI/FileBrowser", () =>
        {
            // The node is deactivated before it is returned, so it comes back as an inactive,
            // empty object.
            GameObject g = CoreViews.Node("FileBrowser", null);
            g.SetActive(false);
            return g;
        });
        Resources.Register("Prefabs/UI/Point", () => CoreViews.Node("Point", null, typeof(Image)));
        Resources.Register("Prefabs/UI/UIPointer", () => CoreViews.Node("UIPointer", null, typeof(Image)));

        foreach (string grid in new[] { "BattleMapGrid", "BattleMapHexGrid", "BattleMapHexGridPointyTop", "BattleMapIsoGrid", "BattleMapGridMed", "BattleMapGridBig" })
        {
            Resources.Register("Prefabs/Map/" + grid, () =>
            {
                // A grid object keeps its base name and three sprite variants looked up by suffix.
                // For BattleMapHexGrid these are Sprites/Grid/BattleMapHexGrid,
                // BattleMapHexGridHalf and BattleMapHexGridDot.
                GameObject g = CoreViews.Node(grid, null, typeof(SpriteRenderer), typeof(GridObject));
                GridObject o = g.GetComponent<GridObject>();
                o.baseSpriteName = grid;
                o.fullSprite = Resources.Load<Sprite>("Sprites/Grid/" + grid);
                o.halfSprite = Resources.Load<Sprite>("Sprites/Grid/" + grid + "Half");
                o.dotSprite = Resources.Load<Sprite>("Sprites/Grid/" + grid + "Dot");
                return g;
            });
        }

        // Slider ranges hold each effect's defaults (e.g. a rotate speed of 30, a blink speed of 2).
        Effect<BlinkEffectUI>("Blink", r => r.blinkSpeedSlider.maxValue = 10f, "blinkSpeedSlider");
        // Each Effect call lists the fields Fill must build, then a wire action that runs after
        // them. Here wire adds a Select button that starts SelectContent.
        Effect<DoubleClickEffectUI>("DoubleClick", r => CoreViews.TextButton("Select", r.transform).onClick.AddListener(r.SelectContent), "selectedFile");
        Effect<FloatEffectUI>("Float", r => { r.floatDirectionSlider.maxValue = 360f; r.floatDistanceSlider.maxValue = 5f; r.floatSpeedSlider.maxValue = 10f; }, "floatDirectionSlider", "floatDistanceSlider", "floatSpeedSlider");
        // waitTimeVarianceSlider is built but keeps the range CoreViews.Slider gave it, since wire
        // widens only the other two sliders.
        Effect<LightBlinkEffectUI>("LightBlink", r => { r.waitTimeSlider.maxValue = 30f; r.maxBlinkCountSlider.maxValue = 20f; }, "waitTimeSlider", "waitTimeVarianceSlider", "maxBlinkCountSlider");
        // A null wire is accepted, because Effect invokes it with ?.; this row gets only its
        // intensity slider, its enable toggle and its Remove button.
        Effect<LightFlickerEffectUI>("LightFlicker", null, "intensitySlider");
        Effect<LineScrollEffectUI>("LineScroll", r => r.reverseCheckbox.onValueChanged.AddListener(r.SetReverse), "scrollSpeedSlider", "reverseCheckbox");
        Effect<PivotRotateEffectUI>("PivotRotation", r => r.speedSlider.maxValue = 360f, "speedSlider", "clockwiseCheckbox");
        Effect<PulseEffectUI>("Pulse", r => { r.scaleAmountSlider.maxValue = 5f; r.onTimeSlider.maxValue = 10f; r.offTimeSlider.maxValue = 10f; }, "scaleAmountSlider", "onTimeSlider", "offTimeSlider");
        Effect<RotateEffectUI>("Rotation", r => r.speedSlider.maxValue = 360f, "speedSlider", "clockwiseCheckbox");
        Effect<ShakeEffectUI>("Shake", r => r.intensitySlider.maxValue = 5f, "intensitySlider");
        Effect<SoundTriggerEffectUI>("SoundTrigger", r =>
        {
            // The dropdown lists the Trigger enum's names in declaration order, so option index i
            // is the i-th declared name.
            Options(r.triggerType, Enum.GetNames(typeof(ObjectEffectSoundTrigger.Trigger)));
            r.volumeSlider.onValueChanged.AddListener(r.SetVolume);
            CoreViews.TextButton("Select", r.transform).onClick.AddListener(r.SelectSFX);
            CoreViews.TextButton("Play", r.transform).onClick.AddListener(r.PlaySFX);
            CoreViews.TextButton("Stop", r.transform).onClick.AddListener(r.StopSFX);
        }, "selectedFile", "triggerType", "playWhileHiddenTrigger", "variableSoundTrigger", "volumeSlider");
        Effect<TileScrollEffectUI>("TileScroll", r => { r.scrollDirectionSlider.maxValue = 360f; r.scrollSpeedSlider.maxValue = 10f; }, "scrollDirectionSlider", "scrollSpeedSlider");

        // An object's drop shadow: its sprite drawn black in the shadow material.
        Resources.Register("Materials/ObjectDropShadow", () => new Material((Shader)null) { name = "ObjectDropShadow" });
        // A single-image, text or link object's material, and the one that ignores the time of day.
        Resources.Register("Materials/SingleTile", () => new Material((Shader)null) { name = "SingleTile" });
        Resources.Register("Materials/SingleTileNoLight", () => new Material((Shader)null) { name = "SingleTileNoLight" });
        // The map background's layers' material (MapBackgroundTexture gives each layer its own copy).
        Resources.Register("Materials/WorldSpaceMaterial", () => new Material((Shader)null) { name = "WorldSpaceMaterial" });
        // The renderer loads the ObjectDropShadow material registered above by the same path and
        // uses it as its shared material. Every drop shadow built here therefore points at that
        // one material rather than a copy.
        Resources.Register("Prefabs/Map/MapBaseDropShadow", () =>
        {
            GameObject g = Plain("MapBaseDropShadow", typeof(SpriteRenderer), typeof(MapDropShadowUpgrade));
            g.GetComponent<SpriteRenderer>().sharedMaterial = Resources.Load<Material>("Materials/ObjectDropShadow");
            return g;
        });
        // Plain objects sit at the scene root with only the components listed. The two mesh-based
        // vision attachments differ only in name, each pairing a mesh filter and renderer with a
        // MapObjectVisionMeshGen.
        Resources.Register("Prefabs/Map/LightSource", () => Plain("LightSource", typeof(ZippyLights2D)));
        Resources.Register("Prefabs/Map/RegularVisionAttachment", () => Plain("RegularVisionAttachment", typeof(SpriteRenderer)));
        Resources.Register("Prefabs/Map/NightvisionAttachment", () => Plain("NightvisionAttachment", typeof(MeshFilter), typeof(MeshRenderer), typeof(MapObjectVisionMeshGen)));
        Resources.Register("Prefabs/Map/DarkvisionAttachment", () => Plain("DarkvisionAttachment", typeof(MeshFilter), typeof(MeshRenderer), typeof(MapObjectVisionMeshGen)));
        // The identifier uses the world-space TextMeshPro component, not the UI text, alongside
        // its attachment script.
        Resources.Register("Prefabs/Map/TokenIdentifierText", () => Plain("TokenIdentifierText", typeof(TextMeshPro), typeof(MapObjectTokenIdentiferAttachment)));
        Resources.Register("Prefabs/Map/StatRadialIndicator", () =>
        {
            // myImg is the node's own DrasavoUIImage. The new Gradient starts as Unity's default
            // white-to-white gradient until keys are set on it.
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
    /// status overlays, the fog brush, the blank map at start, the tools' panels under the side
    /// menu's tabs (built by MapsModelViews) and the widget strip with each widget on its slot.
    /// </summary>
    public static void AddToMainScene(Transform canvas)
    {
        // The scene must already hold a PromptManager, PlaceMapTile, MapManagerUpgrade,
        // MapObjectTransforms and CartographerTierMenuActivation, plus objects tagged
        // MapTileHolder, PlayerMapCam, PlayerMapUICam and ExportMapCam. If any of them is absent,
        // setup stops with an exception at its first use. The prompt is fetched by the path
        // Register gave its factory.
        UnityEngine.Object.FindObjectOfType<PromptManager>().bookmarkCreationPromptObj = Resources.Load<GameObject>("Prefabs/UI/Prompts/BookmarkCreationPrompt");
        // The tools place what they make under the scene's map holder, which a map load clears.
        Transform holder = GameObject.FindGameObjectWithTag("MapTileHolder").transform;
        // Both placers share this one holder, so tiles placed either way end up under the same
        // parent.
        UnityEngine.Object.FindObjectOfType<PlaceMapTile>().mapTileHolder = holder;
        UnityEngine.Object.FindObjectOfType<MapManagerUpgrade>().mapTileHolder = holder;

        GameObject map = new GameObject("MapManagement");
        MapMovement movement = map.AddComponent<MapMovement>();
        // Zoom limits run from 2 to 320. From 20 upward each range is double the one before: 20,
        // 40, 80, 160, then the 320 maximum.
        movement.minZoom = 2f;
        movement.smallMedRange = 20f;
        movement.medRange = 40f;
        movement.medBigRange = 80f;
        movement.bigRange = 160f;
        movement.maxZoom = 320f;
        GridManagement grid = map.AddComponent<GridManagement>();
        // The three size holders become children of one GridHolder. Passing false to SetParent
        // keeps each one's local position at that holder's origin instead of preserving its world
        // placement.
        grid.gridHolder = new GameObject("GridHolder");
        grid.smallGridHolder = new GameObject("SmallGrid").transform;
        grid.mediumGridHolder = new GameObject("MediumGrid").transform;
        grid.bigGridHolder = new GameObject("BigGrid").transform;
        foreach (Transform t in new[] { grid.smallGridHolder, grid.mediumGridHolder, grid.bigGridHolder })
            t.SetParent(grid.gridHolder.transform, false);

        // The player screen's camera takes the player view hotkeys; its UI camera follows it.
        PlayerCamera player = GameObject.FindGameObjectWithTag("PlayerMapCam").AddComponent<PlayerCamera>();
        player.uiCam = GameObject.FindGameObjectWithTag("PlayerMapUICam").GetComponent<Camera>();
        // The export camera records MP4/WEBM exports (ExportUI.ExportVid).
        GameObject exportCam = GameObject.FindGameObjectWithTag("ExportMapCam");
        exportCam.AddComponent<FFmpegOut.CameraCapture>();
        exportCam.AddComponent<FFmpegOut.FrameRateController>();

        // SidePanels later finds this RotateMap with FindObjectOfType for the rotation panel, so
        // it has to exist before SidePanels runs.
        Plain("RotateMap", typeof(RotateMap));
        Plain("AnimationManager", typeof(AnimationManager));
        // Imported videos get their thumbnails from a frame this player opens.
        GameObject thumbnails = Plain("VideoThumbnailGenerator", typeof(RenderHeads.Media.AVProVideo.MediaPlayer), typeof(VideoThumbnailGenerator));
        // The generator's mp is the MediaPlayer on its own object, added in the same Plain call.
        thumbnails.GetComponent<VideoThumbnailGenerator>().mp = thumbnails.GetComponent<RenderHeads.Media.AVProVideo.MediaPlayer>();
        GameObject ambient = Plain("AmbientLight", typeof(Light));
        AmbientLight light = ambient.AddComponent<AmbientLight>();
        light.colorsForTime = new Gradient();
        // The colour runs dark blue at both ends and white at the middle, at full alpha
        // throughout. Blending linearly, evaluating at 0.25 gives halfway between (0.1, 0.1, 0.25)
        // and white, which is (0.55, 0.55, 0.625).
        light.colorsForTime.SetKeys(
            new[] { new GradientColorKey(new Color(0.1f, 0.1f, 0.25f), 0f), new GradientColorKey(Color.white, 0.5f), new GradientColorKey(new Color(0.1f, 0.1f, 0.25f), 1f) },
            new[] { new GradientAlphaKey(1f, 0f), new GradientAlphaKey(1f, 1f) });
        // The overlay manager's lockAllcanvas is a new empty node under the main canvas.
        Plain("OverlayManager", typeof(OverlayManager)).GetComponent<OverlayManager>().lockAllcanvas = CoreViews.Node("LockAllCanvas", canvas);

        // The fog brush: its sprite follows the mouse over the map, its unit paints while held.
        GameObject fogBrush = Plain("FogOfWarBrush", typeof(SpriteRenderer), typeof(FoW.FogOfWarUnit));
        // FogOfWarBrush wraps the FoW unit on its own object. The unit is switched off here, so
        // the brush starts without painting.
        FogOfWarBrush brush = fogBrush.AddComponent<FogOfWarBrush>();
        brush.brush = fogBrush.GetComponent<FoW.FogOfWarUnit>();
        brush.brush.enabled = false;
        brush.circleSprite = Resources.Load<Sprite>("Sprites/FogBrushCircle");
        brush.squareSprite = Resources.Load<Sprite>("Sprites/FogBrushSquare");
        // The blank map the Toolkit opens at start.
        Plain("StartWithMapOpen", typeof(StartWithMapOpen));

        // The selection's rotation and pivot handles follow the pointer while dragged and turn or
        // re-pivot the selection; the Alt highlighter shows the angle turned.
        MapObjectTransforms transforms = UnityEngine.Object.FindObjectOfType<MapObjectTransforms>();
        // The rotation graphic sits 100 units above its anchor.
        transforms.rotationGraphicObj.anchoredPosition = new Vector2(0f, 100f);
        // Both handles get MovableUI. Their press, drag and release then reach the six drag
        // methods through EventTrigger entries: start on press, update on drag, end on release.
        foreach (RectTransform handle in new[] { transforms.rotationObj, transforms.pivotObj })
            handle.gameObject.AddComponent<MovableUI>();
        Trigger(transforms.rotationObj.gameObject, EventTriggerType.PointerDown, transforms.DragRotationStart);
        Trigger(transforms.rotationObj.gameObject, EventTriggerType.Drag, transforms.DragRotation);
        Trigger(transforms.rotationObj.gameObject, EventTriggerType.PointerUp, transforms.DragRotationEnd);
        Trigger(transforms.pivotObj.gameObject, EventTriggerType.PointerDown, transforms.DragPivotStart);
        Trigger(transforms.pivotObj.gameObject, EventTriggerType.Drag, transforms.DragPivot);
        Trigger(transforms.pivotObj.gameObject, EventTriggerType.PointerUp, transforms.DragPivotEnd);
        GameObject alt = CoreViews.Node("AltHighlighter", canvas, typeof(AltHighlighter));
        // The highlighter's infoText is a text node created under it.
        alt.GetComponent<AltHighlighter>().infoText = CoreViews.Text(alt);

        // The order of these calls matters. WidgetStrip comes first, because SidePanels adds a
        // MeasurementWidget to widgets.measurementWidget and hooks the height slider to
        // widgets.SetHeight. Widgets reads that MeasurementWidget back with GetComponent.
        // MapToolsTabsAndToggles looks for the PlayerMapBoxUI that SidePanels created under the
        // canvas.
        CartographerTierMenuActivation menu = UnityEngine.Object.FindObjectOfType<CartographerTierMenuActivation>();
        WidgetManager widgets = WidgetStrip(canvas);
        SidePanels(menu, widgets, canvas);
        CustomizeTextLinkGroup(menu);
        Widgets(widgets);
        MapToolsTabsAndToggles(menu, canvas);
    }

    /// <summary>
    /// The widget strip: one tinted widget per WidgetManager slot, each with its name label and
    /// a close button (shown by the widget settings widget); the slots start hidden and the
    /// manager shows the ones config says.
    /// </summary>
    static WidgetManager WidgetStrip(Transform canvas)
    {
        // The scroll view and the OtherWidgets holder inside it receive every widget slot. Nothing
        // but the scroll view is placed directly on the strip.
        GameObject strip = CoreViews.Node("WidgetHolder", canvas, typeof(DrasavoVerticalLayoutGroup));
        WidgetManager widgets = strip.AddComponent<WidgetManager>();
        widgets.defaultColour = Color.white;
        widgets.otherWidgetScrollView = CoreViews.Node("WidgetScrollView", strip.transform, typeof(Image)).GetComponent<RectTransform>();
        widgets.otherWidgetHolder = CoreViews.Node("OtherWidgets", widgets.otherWidgetScrollView).GetComponent<RectTransform>();
        widgets.allWidgetObjects = new System.Collections.Generic.List<GameObject>();
        widgets.widgetNameObjects = new System.Collections.Generic.List<GameObject>();
        // Every public GameObject field of WidgetManager becomes a slot: a hidden node named after
        // the field, with a Name child, after which the field points at that node. The two lists
        // grow in step, so index k in allWidgetObjects and in widgetNameObjects is the same
        // widget. Fields of other types, such as the RectTransforms set above, are skipped.
        foreach (FieldInfo f in typeof(WidgetManager).GetFields())
        {
            if (f.FieldType != typeof(GameObject))
                continue;
            GameObject w = CoreViews.Node(f.Name, widgets.otherWidgetHolder, typeof(DrasavoUIImage));
            w.SetActive(false);
            widgets.widgetNameObjects.Add(CoreViews.Node("Name", w.transform));
            widgets.allWidgetObjects.Add(w);
            f.SetValue(widgets, w);
        }
        return widgets;
    }

    /// <summary>The widget names WidgetManager keeps each widget's state under.</summary>
    static readonly string[] WidgetNames = { "Map functions", "Edit", "Zoom", "Import", "Export", "Time of day", "Map level", "Bookmarks", "Player screen", "Grid", "Fog of war", "Dice", "Projection", "Ping", "Overlays", "Measurement", "Touch", "Lights", "Barriers", "Widget settings" };

    /// <summary>
    /// The Customize tabs Colour, Blocking, Line and Tile: each panel listens to its own sliders,
    /// checkboxes and fields; a slider press sets an undo point, the colour selectors and buttons
    /// call the handlers their names give.
    /// </summary>
    static void CustomizeColourBlockingLineTile(CartographerTierMenuActivation menu)
    {
        ImageManipulationPanel colour = Panel<ImageManipulationPanel>(menu.t2CustomizeColour.objs[0].transform);
        // Only a press records an undo point; the slider's value changes do not. A whole drag
        // therefore becomes one undo step, taken at the moment of the press.
        foreach (DrasavoSlider slider in new[] { colour.hueSlider, colour.satSlider, colour.briSlider, colour.opaSlider, colour.chromaToleranceSlider, colour.chromaReplacementAlphaSlider })
            Trigger(slider.gameObject, EventTriggerType.PointerDown, colour.SetUndoPoint);
        // Selector returns the image button on the colour selector, so each click starts the
        // matching colour handler.
        Selector(colour.tintSelection).onClick.AddListener(colour.SetTint);
        Selector(colour.chromaColourSelection).onClick.AddListener(colour.SetChromakeyColour);
        Selector(colour.chromaColourReplacementSelection).onClick.AddListener(colour.SetChromakeyReplacementColour);
        CoreViews.TextButton("ResetValues", colour.transform).onClick.AddListener(colour.ResetValues);
        Show(colour);

        BlockingPanel blocking = Panel<BlockingPanel>(menu.t2CustomizeBlocking.objs[0].transform);
        // Dropdown indices follow the listed order: 0 Standard, 1 Alpha friendly, 2 Tangible.
        // Options appends without clearing, so calling it twice would list every name twice.
        Options(blocking.colliderModeDropdown, "Standard", "Alpha friendly", "Tangible");
        Show(blocking);

        LinePanel line = Panel<LinePanel>(menu.t2CustomizeLine.objs[0].transform);
        // The line's five sliders follow the same one-undo-point-per-press rule as the colour
        // sliders.
        foreach (DrasavoSlider slider in new[] { line.lineWidth, line.startTaper, line.endTaper, line.lineScroll, line.lineFadeStartPoint })
            Trigger(slider.gameObject, EventTriggerType.PointerDown, line.SetUndoPoint);
        CoreViews.TextButton("FlipLinePoints", line.transform).onClick.AddListener(line.FlipLinePoints);
        CoreViews.TextButton("FlipX", line.transform).onClick.AddListener(line.FlipX);
        CoreViews.TextButton("FlipY", line.transform).onClick.AddListener(line.FlipY);
        Show(line);

        TilePanel tile = Panel<TilePanel>(menu.t2CustomizeTile.objs[0].transform);
        // Tile rotation covers a full turn, 0 to 360.
        tile.tileRotationSlider.maxValue = 360f;
        foreach (DrasavoSlider slider in new[] { tile.tileScaleSlider, tile.tileRotationSlider, tile.tileOffsetXSlider, tile.tileOffsetYSlider, tile.tileNoiseScaleSlider, tile.tileNoiseAdditionSlider })
            Trigger(slider.gameObject, EventTriggerType.PointerDown, tile.SetUndoPoint);
        CoreViews.TextButton("RandomiseTileNoise", tile.transform).onClick.AddListener(tile.RandomiseTileNoise);
        Show(tile);
    }

    /// <summary>The map tools' panels under the side menu's tabs (each tab's panel is objs[0]).</summary>
    static void SidePanels(CartographerTierMenuActivation menu, WidgetManager widgets, Transform canvas)
    {
        // Live play: fog of war, with the fog switch, fill/clear, brush size and function list.
        Transform fogTab = menu.t2LivePlayFogOfWar.objs[0].transform;
        // Brush functions are numbered 0 none, 1 erase, 2 brush, and shapes 0 circle, 1 square, 2
        // box drag, 3 polygon. The fog widget in Widgets sends the same shape numbers, so the two
        // must change together.
        FogOfWarPanel fog = Panel<FogOfWarPanel>(fogTab);
        fog.toggleFogOfWarBtn.onClick.AddListener(fog.ToggleFogOfWar);
        fog.fogOfWarWarningCheckbox.onValueChanged.AddListener(fog.FogOfWarWarningTextChanged);
        fog.gmFogStrengthSlider.onValueChanged.AddListener(fog.SetDMTransparency);
        Selector(fog.fogColourSelector).onClick.AddListener(fog.SetFogColour);
        Selector(fog.fogBrushColourSelector).onClick.AddListener(fog.SetFogBrushColour);
        // Manual and dynamic reveal share one setter and are told apart only by the bool.
        fog.manualFogReveal.onClick.AddListener(() => fog.SetDynamicFog(false));
        fog.dynamicFogReveal.onClick.AddListener(() => fog.SetDynamicFog(true));
        fog.ignoreTokenVisionToggle.onValueChanged.AddListener(fog.SetIgnoreTokenVision);
        fog.brushTypeNoneBtn.onClick.AddListener(() => fog.SetBrushFunction(0));
        fog.brushTypeEraseBtn.onClick.AddListener(() => fog.SetBrushFunction(1));
        fog.brushTypeBrushBtn.onClick.AddListener(() => fog.SetBrushFunction(2));
        fog.brushShapeCircleBtn.onClick.AddListener(() => fog.SetBrushShape(0));
        fog.brushShapeSquareBtn.onClick.AddListener(() => fog.SetBrushShape(1));
        fog.brushShapeBoxDragBtn.onClick.AddListener(() => fog.SetBrushShape(2));
        fog.brushShapePolygonBtn.onClick.AddListener(() => fog.SetBrushShape(3));
        fog.hideAlreadySeenCheckbox.onValueChanged.AddListener(fog.SetHideAlreadySeen);
        fog.simulateDarknessCheckbox.onValueChanged.AddListener(fog.SetSimulateDarkness);
        // Control builds the checkbox from its type. EnableFogOfWarButton is then added to the
        // checkbox's own object, and its handler listens to that checkbox.
        EnableFogOfWarButton enable = Control<ArkenCheckbox>("EnableFogOfWar", fogTab).gameObject.AddComponent<EnableFogOfWarButton>();
        enable.GetComponent<ArkenCheckbox>().onValueChanged.AddListener(enable.EnableFogOfWar);
        SetFogOfWarOption fill = CoreViews.Node("FogOptions", fogTab, typeof(SetFogOfWarOption)).GetComponent<SetFogOfWarOption>();
        CoreViews.TextButton("ResetFog", fill.transform).onClick.AddListener(fill.ResetFog);
        CoreViews.TextButton("ClearFog", fill.transform).onClick.AddListener(fill.ClearFog);
        // Brush size runs from 0.5 to 20. The FogOfWarBrushSize on the slider's own object
        // receives every value change.
        DrasavoSlider size = CoreViews.Slider("FogBrushSize", fogTab);
        size.minValue = 0.5f;
        size.maxValue = 20f;
        size.onValueChanged.AddListener(size.gameObject.AddComponent<FogOfWarBrushSize>().SetBrushSize);
        Show(fog);

        // Live play: measurement and ping.
        MeasurementPanel measure = Panel<MeasurementPanel>(menu.t2LivePlayMeasurement.objs[0].transform);
        // The arc covers up to a full 360 degrees, and every change resizes it.
        measure.arcSizeSlider.maxValue = 360f;
        measure.arcSizeSlider.onValueChanged.AddListener(measure.UpdateArcSize);
        measure.persistentCheckbox.onValueChanged.AddListener(measure.SetPersistent);
        measure.visibleToPlayerCheckbox.onValueChanged.AddListener(measure.SetVisibleToPlayers);
        measure.squareSizeInput.onEndEdit.AddListener(measure.SetSquareSize);
        // The dropdown passes its index as an int: 0 Feet, 1 Metres, 2 Inches.
        Options(measure.unitsDropdown, "Feet", "Metres", "Inches").onValueChanged.AddListener(measure.SetSquareUnits);
        Selector(measure.colourSelector).onClick.AddListener(measure.StartSetColour);
        measure.playerTextCheckbox.onValueChanged.AddListener(measure.SetPlayerTextActive);
        measure.coordinateTextCheckbox.onValueChanged.AddListener(measure.SetCoordinateTextActive);
        measure.distanceSquareTextCheckbox.onValueChanged.AddListener(measure.SetDistanceSquareTextActive);
        measure.distanceUnitsTextCheckbox.onValueChanged.AddListener(measure.SetDistanceUnitTextActive);
        // The clear button was a bare node, so it gets an image and then a button that removes all
        // measurements.
        measure.clearPersistentMeasurementsBtn.AddComponent<Image>();
        measure.clearPersistentMeasurementsBtn.AddComponent<DrasavoButton>().onClick.AddListener(measure.RemoveAllMeasurement);
        // SetMeasurement takes 0 for the straight tool and 1 for the arc.
        CoreViews.TextButton("Straight", measure.transform).onClick.AddListener(() => measure.SetMeasurement(0));
        CoreViews.TextButton("Arc", measure.transform).onClick.AddListener(() => measure.SetMeasurement(1));
        Show(measure);
        // The widget's MeasurementWidget is added here, not in Widgets, so its panel field can
        // point at this panel. Widgets later fetches the same component back.
        widgets.measurementWidget.AddComponent<MeasurementWidget>().panel = measure;

        PingMenu ping = Panel<PingMenu>(menu.t2LivePlayPing.objs[0].transform);
        // Ping indices are 0 standard, 1 alert, 2 question, and the ping widget uses the same
        // mapping.
        ping.standardPingBtn.onClick.AddListener(() => ping.SelectPing(0));
        ping.alertPingBtn.onClick.AddListener(() => ping.SelectPing(1));
        ping.questionPingBtn.onClick.AddListener(() => ping.SelectPing(2));
        Show(ping);

        // Live play: the player screen, with the player view box over the map.
        PlayerMapPanel player = Panel<PlayerMapPanel>(menu.t2LivePlayPlayerScreen.objs[0].transform, "playerBox");
        player.stopPlayerScreenBtn.AddComponent<Image>();
        player.stopPlayerScreenBtn.AddComponent<DrasavoButton>().onClick.AddListener(player.StopPlayerScreen);
        player.showMapProjectionBoxBtn.onClick.AddListener(player.TogglePlayerMapBoxVisible);
        player.playerMapFrozen.onValueChanged.AddListener(player.SetPlayerMapFrozen);
        player.playerMapHidden.onValueChanged.AddListener(player.SetPlayerMapHidden);
        player.showOverlayMasterToggle.onValueChanged.AddListener(player.SetPlayerOverlayActive);
        // Each master toggle and its sub toggle share one setter, so either of them drives the
        // same setting.
        player.showOverlaySubToggle.onValueChanged.AddListener(player.SetPlayerOverlayActive);
        player.linkToMapObjectMasterToggle.onValueChanged.AddListener(player.SetFollowLinkedObject);
        player.linkToMapObjectSubToggle.onValueChanged.AddListener(player.SetFollowLinkedObject);
        player.showFiltersMasterToggle.onValueChanged.AddListener(player.SetPlayerMapFilterEnabled);
        player.showFiltersSubToggle.onValueChanged.AddListener(player.SetPlayerMapFilterEnabled);
        player.playerMapOverlayVisibleForGM.onValueChanged.AddListener(player.SetOverlayVisibleForGM);
        player.playerMapOverlayVisibleWhenMapLoading.onValueChanged.AddListener(player.SetOverlayVisibleWhenMapLoading);
        player.playerMapOverlayTransparency.onValueChanged.AddListener(player.SetPlayerOverlayOpacity);
        player.selectObjectToLinkBtn.onClick.AddListener(player.SelectObjectToFollow);
        // Filter indices are 0 None, 1 Sepia, 2 Greyscale, 3 Night, 4 Blur.
        Options(player.playerMapFilterDropdown, "None", "Sepia", "Greyscale", "Night", "Blur").onValueChanged.AddListener(player.SetPlayerMapFilter);
        player.playerMapFilterStrengthSlider.onValueChanged.AddListener(player.SetPlayerMapFilterStrength);
        player.playerViewWidthInput.onEndEdit.AddListener(player.SetPlayerViewWidth);
        Selector(player.playerMapBorderColor).onClick.AddListener(player.StartPlayerMapBoxBorderColourSelection);
        player.mirrorDMViewToggle.onValueChanged.AddListener(player.SetLockToDMView);
        player.simulatePlayerScreenToggle.onValueChanged.AddListener(player.SetSimulatePlayerScreen);
        // PlayerBox leaves the box inactive, and this panel only keeps a reference to it.
        player.playerBox = PlayerBox(canvas).gameObject;
        foreach (DrasavoDropContentBox box in new[] { player.mapOverlayDropBox, player.globalOverlayDropBox })
        {
            // Both drop boxes accept only "visual media" content. Each gets its own image and
            // label.
            box.allowedContent = new System.Collections.Generic.List<string> { "visual media" };
            box.dropBoxImg = box.gameObject.AddComponent<DrasavoUIImage>();
            box.myText = CoreViews.Text(box.gameObject);
        }
        Show(player);

        // Map tools: bookmarks, grid, time of day and rotation.
        Transform bookmarkTab = menu.t2MapToolsBookmarks.objs[0].transform;
        BookmarkPanel bookmarks = Panel<BookmarkPanel>(bookmarkTab);
        Show(bookmarks);
        // Each button gets its own AddMapBookmarkButton. The cast is needed because the
        // conditional operator cannot type two bare method groups on its own; casting one of them
        // gives both the UnityAction type.
        foreach (string b in new[] { "AddBookmark", "SetStartPoint" })
        {
            DrasavoTextImageButton button = Control<DrasavoTextImageButton>(b, bookmarkTab);
            AddMapBookmarkButton add = button.gameObject.AddComponent<AddMapBookmarkButton>();
            button.onClick.AddListener(b == "AddBookmark" ? (UnityEngine.Events.UnityAction)add.AddBookmark : add.SetStartPoint);
        }

        MapGridSettingsPanel grid = Panel<MapGridSettingsPanel>(menu.t2MapToolsGrid.objs[0].transform);
        grid.noGridBtn.onClick.AddListener(grid.SetGridDisabled);
        // Grid shapes are numbered 0 square, 1 hex, 2 iso, the same numbers the grid widget sends.
        grid.squareGridBtn.onClick.AddListener(() => grid.SetGridShape(0));
        grid.hexGridBtn.onClick.AddListener(() => grid.SetGridShape(1));
        grid.isoGridBtn.onClick.AddListener(() => grid.SetGridShape(2));
        // Marking indices are 0 Full, 1 Half, 2 Dot.
        Options(grid.gridMarkingDropdown, "Full", "Half", "Dot").onValueChanged.AddListener(grid.SetGridMarkings);
        Selector(grid.gridColourSelector).onClick.AddListener(grid.SelectGridColour);
        grid.gridTransparencySlider.onValueChanged.AddListener(grid.SetGridTransparency);
        // Snap points top out at 4.
        grid.gridSnapPointsSlider.maxValue = 4f;
        grid.gridSnapPointsSlider.onValueChanged.AddListener(grid.SetGridSnapPoints);
        Show(grid);

        TimeOfDayPanel time = Panel<TimeOfDayPanel>(menu.t2MapToolsTimeOfDay.objs[0].transform);
        // Time of day and fade speed top out at 24. Shadow direction, distance and size use the
        // same 7, 10 and 3 maximums as the drop shadow panel's fields.
        time.timeOfDaySlider.maxValue = 24f;
        time.timeFadeSpeedSlider.maxValue = 24f;
        time.shadowDirectionSlider.maxValue = 7f;
        time.shadowDistanceSlider.maxValue = 10f;
        time.shadowSizeSlider.maxValue = 3f;
        Selector(time.customAmbienceColour).onClick.AddListener(time.StartSetCustomAmbienceColour);
        Show(time);

        MapRotationPanel rotation = Panel<MapRotationPanel>(menu.t2MapToolsMapRotation.objs[0].transform, "r");
        // Skipping r above keeps Controls from creating a second RotateMap on a child node. The
        // field is pointed at the one AddToMainScene made.
        rotation.r = UnityEngine.Object.FindObjectOfType<RotateMap>();
        rotation.mapRotationSlider.maxValue = 360f;
        rotation.mapRotationSlider.onValueChanged.AddListener(rotation.SetMapRotation);
        CoreViews.TextButton("ResetRotation", rotation.transform).onClick.AddListener(rotation.ResetMapRotation);
        Show(rotation);

        // Map building: light, shadow and blur brushes.
        LightPlacementPanel place = Panel<LightPlacementPanel>(menu.t2MapBuildingLight.objs[0].transform);
        // Valued gives the radius input its own slider, reaching 100, which the panel reads
        // through SliderUIValue.
        Valued(place.lightRadiusInput, 100f);
        Selector(place.lightColourSelector).onClick.AddListener(place.StartLightColourSelection);
        place.lightRadiusInput.onValueChanged.AddListener(place.SetRadius);
        place.lightFOVSlider.maxValue = 360f;
        place.lightFOVSlider.onValueChanged.AddListener(place.SetFOV);
        place.lightThroughFogToggle.onValueChanged.AddListener(place.SetThroughFog);
        place.flickerToggle.onValueChanged.AddListener(place.SetLightFlickers);
        place.blinkToggle.onValueChanged.AddListener(place.SetLightBlinks);
        place.emitsDarknessToggle.onValueChanged.AddListener(place.SetEmitsDarkness);
        place.lightIntensitySlider.onValueChanged.AddListener(place.SetLightIntensity);
        Options(place.updateTypeDropdown, "Dynamic", "Static").onValueChanged.AddListener(place.SetUpdateType);
        // Quality index 0 is Very high here, whereas the settings dropdown further down starts
        // with Low.
        Options(place.lightQualityDropdown, "Very high", "High", "Medium", "Low", "Very low").onValueChanged.AddListener(place.SetQuality);
        // Each tuple pairs an existing preset button with its key. The tuple is fresh in every
        // iteration, so each click passes its own key, for example "torch" from torchPresetBtn.
        foreach (var preset in new[] { (place.candlePresetBtn, "candle"), (place.campfirePresetBtn, "campfire"), (place.lanternPresetBtn, "lantern"), (place.torchPresetBtn, "torch"), (place.lampPresetBtn, "lamp"), (place.genericPresetBtn, "light") })
            preset.Item1.onClick.AddListener(() => place.LightPresets(preset.Item2));
        CoreViews.TextButton("PlaceLight", place.transform).onClick.AddListener(place.SetLightPlacement);
        Show(place);

        ShadowPlacementPanel shadows = Panel<ShadowPlacementPanel>(menu.t2MapBuildingShadows.objs[0].transform);
        // The lambda drops the slider's value, since SetShadowStrength is called without
        // arguments.
        shadows.shadowStrenthSlider.onValueChanged.AddListener(v => shadows.SetShadowStrength());
        shadows.shadowWidthSlider.maxValue = 10f;
        shadows.shadowWidthSlider.onValueChanged.AddListener(shadows.SetShadowWidth);
        shadows.singleSidedToggle.onValueChanged.AddListener(shadows.SetSingleSided);
        Show(shadows);

        BlurPlacementPanel blurBrush = Panel<BlurPlacementPanel>(menu.t2MapBuildingBlur.objs[0].transform);
        blurBrush.blurStrengthField.onValueChanged.AddListener(blurBrush.SetBlurStrength);
        Show(blurBrush);

        // Customize: the selection's light, video, animation, effects, blur, grid scaling and drop shadow.
        LightingPanel lighting = Panel<LightingPanel>(menu.t2CustomizeLight.objs[0].transform);
        Valued(lighting.lightRadiusInput, 100f);
        Selector(lighting.lightColourSelector).onClick.AddListener(lighting.SetLightColour);
        lighting.lightFOVSlider.maxValue = 360f;
        lighting.lightDirectionSlider.maxValue = 360f;
        Options(lighting.updateTypeDropdown, "Dynamic", "Static");
        Options(lighting.lightQualityDropdown, "Very high", "High", "Medium", "Low", "Very low");
        // The selection's light panel has no preset fields, so it gets text buttons named after
        // the same keys, each sending its own key.
        foreach (string preset in new[] { "candle", "campfire", "lantern", "torch", "lamp", "light" })
            CoreViews.TextButton(preset, lighting.transform).onClick.AddListener(() => lighting.LightPresets(preset));
        Show(lighting);

        VideoPanel video = Panel<VideoPanel>(menu.t2CustomizeVideo.objs[0].transform);
        video.videoPlaybackSpeed.maxValue = 4f;
        video.videoDelayTime.maxValue = 60f;
        video.videoVariance.maxValue = 60f;
        CoreViews.TextButton("ResetVideo", video.transform).onClick.AddListener(video.ResetVideo);
        Show(video);

        AnimationPanel animation = Panel<AnimationPanel>(menu.t2CustomizeAnimation.objs[0].transform);
        // The framerate input's slider reaches 60.
        Valued(animation.animationFramerateInput, 60f);
        animation.animationDelayTime.maxValue = 60f;
        animation.animationVariance.maxValue = 60f;
        Show(animation);

        EffectsPanel effects = Panel<EffectsPanel>(menu.t2CustomizeEffects.objs[0].transform);
        CoreViews.TextButton("AddEffect", effects.transform).onClick.AddListener(effects.OpenAddEffectPanel);
        ArkenCheckbox all = Control<ArkenCheckbox>("AllEffects", effects.transform);
        // isOn is set before the listener is added, so setting it cannot reach ToggleAllEffects.
        all.isOn = true;
        all.onValueChanged.AddListener(effects.ToggleAllEffects);
        CoreViews.TextButton("ClearEffects", effects.transform).onClick.AddListener(effects.ClearAllEffects);
        Show(effects);

        // The panel listens to its position and scale fields, rotation slider and move locks itself.
        TransformPanel transformPanel = Panel<TransformPanel>(menu.t2CustomizeTransforms.objs[0].transform);
        transformPanel.rotationSlider.maxValue = 360f;
        Trigger(transformPanel.rotationSlider.gameObject, EventTriggerType.PointerDown, transformPanel.SetUndoPoint);
        Trigger(transformPanel.rotationSlider.gameObject, EventTriggerType.PointerUp, transformPanel.FinishedRotating);
        // Both offset sliders run from -10 to 10. Their two PointerDown entries share one
        // EventTrigger and run in the order added: ResetOffsetSliderPosition, then SetUndoPoint.
        // OffsetSliderStopped runs on release.
        foreach (DrasavoSlider offset in new[] { transformPanel.positionXOffsetSlider, transformPanel.positionYOffsetSlider })
        {
            offset.minValue = -10f;
            offset.maxValue = 10f;
            Trigger(offset.gameObject, EventTriggerType.PointerDown, transformPanel.ResetOffsetSliderPosition);
            Trigger(offset.gameObject, EventTriggerType.PointerDown, transformPanel.SetUndoPoint);
            Trigger(offset.gameObject, EventTriggerType.PointerUp, transformPanel.OffsetSliderStopped);
        }
        transformPanel.positionXOffsetSlider.onValueChanged.AddListener(transformPanel.SetXPosOffset);
        transformPanel.positionYOffsetSlider.onValueChanged.AddListener(transformPanel.SetYPosOffset);
        transformPanel.flipXBtn.onClick.AddListener(transformPanel.FlipX);
        transformPanel.flipYBtn.onClick.AddListener(transformPanel.FlipY);
        // The lock checkbox is an extra child that Control builds by type, listened to by
        // SetLockScaleRatio.
        Control<DrasavoCheckbox>("LockScale", transformPanel.transform).onValueChanged.AddListener(transformPanel.SetLockScaleRatio);
        Show(transformPanel);

        BlurPanel blur = Panel<BlurPanel>(menu.t2CustomizeBlur.objs[0].transform);
        Show(blur);

        GridScalingPanel scaling = Panel<GridScalingPanel>(menu.t2CustomizeGridScaling.objs[0].transform);
        scaling.placingBtn.onClick.AddListener(scaling.SetPlacing);
        // Fill left the reset and confirm buttons as bare nodes, so each gets an image and then a
        // button.
        scaling.resetBtn.AddComponent<Image>();
        scaling.resetBtn.AddComponent<DrasavoButton>().onClick.AddListener(scaling.Reset);
        scaling.confirmBtn.AddComponent<Image>();
        scaling.confirmBtn.AddComponent<DrasavoButton>().onClick.AddListener(scaling.CalculateGridSize);
        Show(scaling);

        DropShadowPanel drop = Panel<DropShadowPanel>(menu.t2CustomizeShadows.objs[0].transform);
        // Size, distance and direction top out at 3, 10 and 7.
        drop.sizeField.maxValue = 3f;
        drop.distanceField.maxValue = 10f;
        drop.directionField.maxValue = 7f;
        Show(drop);
        // The Colour, Blocking, Line and Tile pages are built last among the Customize pages,
        // before the settings pages.
        CustomizeColourBlockingLineTile(menu);

        // Settings: widgets, status overlays, lighting and fog quality, map options.
        Transform widgetTab = menu.t2SettingsWidget.objs[0].transform;
        WidgetSettingsPanel strip = Panel<WidgetSettingsPanel>(widgetTab);
        strip.showWidgetNamesToggle.onValueChanged.AddListener(strip.ToggleWidgetNames);
        // The height slider talks to the widget manager directly, not to the settings panel.
        strip.widgetHeightSlider.onValueChanged.AddListener(widgets.SetHeight);
        Show(strip);
        foreach (string name in WidgetNames)
        {
            // Named builds the block like a panel and then renames its node from
            // WidgetSettingsBlock to the widget's name, so each of the twenty blocks is distinct.
            // The DrasavoText sits on the block's own object.
            WidgetSettingsBlock block = Named<WidgetSettingsBlock>(widgetTab, name);
            block.gameObject.AddComponent<DrasavoText>();
            block.myWidgetName = name;
            Selector(block.myColourSelector).onClick.AddListener(block.SetWidgetColourExternal);
            CoreViews.TextButton("ResetColour", block.transform).onClick.AddListener(block.ResetWidgetColour);
            Show(block);
        }

        // Each overlay gets a block named after it, and myOverlay holds the same name.
        foreach (string overlay in new[] { "Light", "Locked", "SuperLocked", "ContentLink", "Hidden", "Selection", "Animation", "Ambience", "WallPoints", "PolygonTilePoints", "Blocking", "BlockingDirection" })
        {
            MapOverlayOption option = Named<MapOverlayOption>(menu.t2SettingsIndicators.objs[0].transform, overlay);
            option.myOverlay = overlay;
            // Option indices are 0 Off, 1 With Alt, 2 Always.
            Options(option.selectedOption, "Off", "With Alt", "Always").onValueChanged.AddListener(option.OptionSelected);
            Selector(option.iconColour).onClick.AddListener(option.SetOverlayColor);
            // Only Ambience and Blocking keep a second colour. For the other overlays the child
            // Controls built for icon2Colour stays in the hierarchy, but the field is cleared.
            if (overlay == "Ambience" || overlay == "Blocking")
                Selector(option.icon2Colour).onClick.AddListener(option.SetAltOverlayColour);
            else
                option.icon2Colour = null;
            Show(option);
        }

        LightingSettingsPanel lightingQuality = Panel<LightingSettingsPanel>(menu.t2SettingsLighting.objs[0].transform);
        Options(lightingQuality.lightingQualityDropdown, "Low", "Medium", "High", "Very high");
        Show(lightingQuality);

        Transform mapSettings = menu.t2SettingsMap.objs[0].transform;
        // Each numeric option a field whose end of editing calls its setter.
        foreach (var option in new[] { ("AutosaveTimer", "SetAutosaveTimer"), ("CustomMoveAmount", "SetCustomMoveValue"), ("WASDMoveSpeed", "SetWASDMoveSpeed"), ("LinePlacementWidth", "SetDefaultLinePlacementWidth"), ("PingSize", "SetPingSize"), ("QuickMenuVisibleOptions", "SetQuickMenuVisibleOptions") })
        {
            // AutosaveTimer goes to the autosave tab; every other option goes to the map settings
            // tab.
            Transform parent = option.Item1 == "AutosaveTimer" ? menu.t2SettingsAutosave.objs[0].transform : mapSettings;
            TMP_InputField field = option.Item1 == "QuickMenuVisibleOptions" ? Control<DrasavoInputField>(option.Item1, parent) : Control<TMP_InputField>(option.Item1, parent);
            // The field is kept inactive while SetMapOptionFloat is added, so the component's
            // Awake and OnEnable run only after myOption is set, once the field is reactivated.
            field.gameObject.SetActive(false);
            SetMapOptionFloat set = field.gameObject.AddComponent<SetMapOptionFloat>();
            set.myOption = option.Item1;
            // The setter is bound by its method name, so the method must exist on
            // SetMapOptionFloat and take a string, or CreateDelegate throws. For example,
            // ("PingSize", "SetPingSize") makes a field named PingSize whose end of editing calls
            // set.SetPingSize with the entered text.
            field.onEndEdit.AddListener((UnityEngine.Events.UnityAction<string>)Delegate.CreateDelegate(typeof(UnityEngine.Events.UnityAction<string>), set, option.Item2));
            field.gameObject.SetActive(true);
        }
        // The shadow strength slider follows the same deactivate, configure, reactivate order as
        // the fields above.
        DrasavoSlider upper = CoreViews.Slider("UpperLevelShadowStrength", mapSettings);
        upper.gameObject.SetActive(false);
        SetMapOptionFloat upperOption = upper.gameObject.AddComponent<SetMapOptionFloat>();
        upperOption.myOption = "UpperLevelShadowStrength";
        upper.onValueChanged.AddListener(upperOption.SetUpperShadowStrength);
        upper.gameObject.SetActive(true);

        // The painter link sits with the content packs it imports.
        DPSPanel painter = Panel<DPSPanel>(menu.t2ContentPacks.objs[0].transform);
        // The painter panel's two buttons find and unlink the painter directory.
        CoreViews.TextButton("FindDPS", painter.transform).onClick.AddListener(painter.FindDPSDirectory);
        CoreViews.TextButton("UnlinkDPS", painter.transform).onClick.AddListener(painter.UnlinkDPS);
        Show(painter);
    }

    /// <summary>
    /// The Map Background and Locked Content tabs' panels; the map's background layers (a renderer
    /// each, following the map camera); and on the main canvas the Toggle UI switch, the player
    /// view box's button (its hotkeys show and hide the box) and the fog warning label.
    /// </summary>
    static void MapToolsTabsAndToggles(CartographerTierMenuActivation menu, Transform canvas)
    {
        // The same texture names the New Map tab offers.
        MapBackgroundSettingsPanel background = Panel<MapBackgroundSettingsPanel>(menu.t2MapToolsMapBackground.objs[0].transform);
        Selector(background.mapBGColourSelector).onClick.AddListener(background.SelectBackgroundColour);
        // Texture indices are 0 None and 1 Grass1.
        Options(background.mapBGTextureDropdown, "None", "Grass1").onValueChanged.AddListener(background.SetMapBackgroundTexture);
        CoreViews.TextButton("SetAsDefault", background.transform).onClick.AddListener(background.SetMapBackgroundAsDefault);
        Show(background);

        // The background holder is a root object with its four layers as children, ordered back to
        // front.
        MapBackgroundTexture layers = Plain("MapBackgroundTexture", typeof(MapBackgroundTexture)).GetComponent<MapBackgroundTexture>();
        foreach (string layer in new[] { "backLayer", "midLayer", "midLayer2", "frontLayer" })
        {
            GameObject g = Plain(layer, typeof(SpriteRenderer));
            g.transform.SetParent(layers.transform, false);
            // The fields are set by name through reflection, so the names in the array must match
            // MapBackgroundTexture's public fields exactly; a name that doesn't match makes
            // GetField return null and the SetValue call throws.
            typeof(MapBackgroundTexture).GetField(layer).SetValue(layers, g.transform);
        }

        LockedPanel locked = Panel<LockedPanel>(menu.t2MapToolsLockedContent.objs[0].transform);
        locked.everythingToggle.onValueChanged.AddListener(locked.EverythingToggled);
        CoreViews.TextButton("Lock", locked.transform).onClick.AddListener(locked.ProcessLock);
        CoreViews.TextButton("Unlock", locked.transform).onClick.AddListener(locked.ProcessUnlock);
        Show(locked);

        // HideCartographerUI sits on the main canvas itself.
        canvas.gameObject.AddComponent<HideCartographerUI>();
        GameObject view = CoreViews.Node("ToggleDMView", canvas);
        // The toggle stays inactive while it is assembled, so ToggleDMViewButton already has
        // playerViewUI when it first wakes.
        view.SetActive(false);
        view.AddComponent<Image>();
        view.AddComponent<DrasavoImageButton>().targetGraphic = view.GetComponent<Image>();
        view.AddComponent<TooltipTextObject>();
        ToggleDMViewButton toggle = view.AddComponent<ToggleDMViewButton>();
        // The true argument includes inactive objects, which the player box still is because
        // PlayerBox never shows it. This lookup depends on SidePanels having run first.
        toggle.playerViewUI = canvas.GetComponentInChildren<PlayerMapBoxUI>(true).gameObject;
        view.GetComponent<DrasavoImageButton>().onClick.AddListener(toggle.ToggleView);
        view.SetActive(true);
        // Shown while fog is on and the fog page's warning text checkbox is ticked.
        CoreViews.Node("FogOfWarWarningText", canvas, typeof(DrasavoText), typeof(FogOfWarWarningText)).GetComponent<DrasavoText>().Text = "Fog of war is on";
    }

    /// <summary>
    /// The Customize pages of a selected text (its words, size, outline and style; its colour
    /// swatches open the colour prompt), a content link (its two toggles and its activate button)
    /// and a group (its preset button).
    /// </summary>
    static void CustomizeTextLinkGroup(CartographerTierMenuActivation menu)
    {
        // The outline width slider records an undo point on press, the same pattern as the other
        // Customize pages.
        TextCustomisePanel text = Panel<TextCustomisePanel>(menu.t2CustomizeText.objs[0].transform);
        Selector(text.textColourSelector).onClick.AddListener(text.SetColour);
        Selector(text.outlineColour).onClick.AddListener(text.SetOutlineColour);
        Trigger(text.outlineWidth.gameObject, EventTriggerType.PointerDown, text.SetUndoPoint);
        Show(text);

        // The link panel's two toggles and its activate button each call the handler of the same
        // name.
        ContentLinkPanel link = Panel<ContentLinkPanel>(menu.t2CustomizeContentLink.objs[0].transform);
        link.useDefaultTintToggle.onValueChanged.AddListener(link.SetUseDefaultTint);
        link.visibleOnLowerLevelToggle.onValueChanged.AddListener(link.SetVisibleOnLowerLevels);
        CoreViews.TextButton("ActivateContentLink", link.transform).onClick.AddListener(link.ActivateContentLink);
        Show(link);

        // The group page carries only the preset button.
        GroupPanel group = Panel<GroupPanel>(menu.t2CustomizeGroup.objs[0].transform);
        CoreViews.TextButton("CreateGroupPreset", group.transform).onClick.AddListener(group.CreateGroupPreset);
        Show(group);
    }

    /// <summary>
    /// The player view box over the map (hidden until the player screen panel shows it): its
    /// header drags it, its corner resizes it, its buttons link it to the GM view, set it to one
    /// inch a square and open its bookmark menu.
    /// </summary>
    static PlayerMapBoxUI PlayerBox(Transform canvas)
    {
        // The box is built under the main canvas and stays inactive. Its header handles press and
        // release, and its resizer handles drag plus the cursor change on enter and exit.
        PlayerMapBoxUI box = Panel<PlayerMapBoxUI>(canvas);
        Trigger(box.header.gameObject, EventTriggerType.PointerDown, box.MouseDown);
        Trigger(box.header.gameObject, EventTriggerType.PointerUp, box.MouseUp);
        Trigger(box.resizer.gameObject, EventTriggerType.Drag, box.ResizeView);
        Trigger(box.resizer.gameObject, EventTriggerType.PointerEnter, box.SetResizeCursorOn);
        Trigger(box.resizer.gameObject, EventTriggerType.PointerExit, box.SetResizeCursorOff);
        box.playerScreenLinkBtn.onClick.AddListener(box.TogglePlayerMapLinked);
        CoreViews.TextButton("OneInch", box.transform).onClick.AddListener(box.ResetToOneInchSize);
        CoreViews.TextButton("Bookmarks", box.transform).onClick.AddListener(box.BookmarkButtonSelected);
        return box;
    }

    /// <summary>
    /// Reuses the EventTrigger already on the object, if one is there, so several entries share one
    /// component. Each call appends an entry whose callback ignores the event data. Entries on the
    /// same event run in the order they were added.
    /// </summary>
    static void Trigger(GameObject g, EventTriggerType type, UnityEngine.Events.UnityAction action)
    {
        EventTrigger trigger = g.GetComponent<EventTrigger>() ?? g.AddComponent<EventTrigger>();
        EventTrigger.Entry entry = new EventTrigger.Entry { eventID = type };
        entry.callback.AddListener(e => action());
        trigger.triggers.Add(entry);
    }

    /// <summary>A trigger entry calling action on target: in a prefab, the copy calls its own target.</summary>
    static void Trigger<T>(GameObject g, EventTriggerType type, T target, Action<T> action) where T : Component
    {
        EventTrigger trigger = g.GetComponent<EventTrigger>() ?? g.AddComponent<EventTrigger>();
        EventTrigger.Entry entry = new EventTrigger.Entry { eventID = type };
        // The target is captured by the lambda, and the action is called with it each time the
        // event fires.
        entry.callback.AddListener(e => action(target));
        trigger.triggers.Add(entry);
    }

    /// <summary>
    /// Each widget's own component on its slot, its buttons wired, each with a close button and
    /// a button opening its full panel where it has one.
    /// </summary>
    static void Widgets(WidgetManager widgets)
    {
        FogOfWarWidget fog = widgets.fogOfWarWidget.AddComponent<FogOfWarWidget>();
        // The mode button shows the mode's sprite.
        fog.fogVisionBtn = CoreViews.Node("fogVisionBtn", fog.transform, typeof(DrasavoUIImage), typeof(DrasavoButton)).GetComponent<DrasavoButton>();
        // fogVisionBtn is assigned before Controls runs, so Controls leaves it alone. The button
        // keeps the DrasavoUIImage built here instead of the plain Image Control would give it.
        fog.fogVisionBtn.targetGraphic = fog.fogVisionBtn.GetComponent<DrasavoUIImage>();
        fog.dynamicFogModeSprite = Resources.Load<Sprite>("Sprites/FogModeDynamic");
        fog.manualFogModeSprite = Resources.Load<Sprite>("Sprites/FogModeManual");
        Controls(fog);
        fog.toggleFogBtn.onClick.AddListener(fog.ToggleFog);
        fog.fogVisionBtn.onClick.AddListener(fog.ToggleFogMode);
        fog.brushFogBtn.onClick.AddListener(fog.PaintFog);
        fog.eraseFogBtn.onClick.AddListener(fog.EraseFog);
        fog.brushShapeCircleBtn.onClick.AddListener(() => fog.SetBrushShape(0));
        fog.brushShapeSquareBtn.onClick.AddListener(() => fog.SetBrushShape(1));
        fog.brushShapeBoxDragBtn.onClick.AddListener(() => fog.SetBrushShape(2));
        fog.brushShapePolygonBtn.onClick.AddListener(() => fog.SetBrushShape(3));
        // The brush and erase buttons are listed as the manual mode's options. The list they are
        // added to comes from Controls, so these Adds must follow it.
        fog.manualFogOptions.Add(fog.brushFogBtn.gameObject);
        fog.manualFogOptions.Add(fog.eraseFogBtn.gameObject);
        CoreViews.TextButton("Open", fog.transform).onClick.AddListener(fog.OpenFoWFullPanel);

        // Controls returns the component it fills, so adding the component and filling its fields
        // happen in one expression.
        BookmarksWidget bookmarks = Controls(widgets.bookmarksWidget.AddComponent<BookmarksWidget>());
        CoreViews.TextButton("CreateBookmark", bookmarks.transform).onClick.AddListener(bookmarks.CreateBookmark);
        bookmarks.bookmarksVisibleBtn.onClick.AddListener(bookmarks.ToggleBookmarkVisibility);
        CoreViews.TextButton("SetStartPoint", bookmarks.transform).onClick.AddListener(bookmarks.SetStartPoint);
        CoreViews.TextButton("Open", bookmarks.transform).onClick.AddListener(bookmarks.OpenFullBookmarkPanel);

        PingWidget ping = Controls(widgets.pingWidget.AddComponent<PingWidget>());
        ping.standardPingBtn.onClick.AddListener(() => ping.SelectPing(0));
        ping.alertPingBtn.onClick.AddListener(() => ping.SelectPing(1));
        ping.questionPingBtn.onClick.AddListener(() => ping.SelectPing(2));
        CoreViews.TextButton("Open", ping.transform).onClick.AddListener(ping.OpenPingMenu);

        OverlayWidget overlays = Controls(widgets.overlaysWidget.AddComponent<OverlayWidget>());
        overlays.hiddenBtn.onClick.AddListener(overlays.ToggleHiddenOverlay);
        overlays.lockedBtn.onClick.AddListener(overlays.ToggleLockedOverlay);
        CoreViews.TextButton("Open", overlays.transform).onClick.AddListener(overlays.OpenOverlaysMenu);

        PlayerOverlayWidget projection = Controls(widgets.playerOverlayWidget.AddComponent<PlayerOverlayWidget>());
        projection.playerSplashBtn.onClick.AddListener(projection.TogglePlayerOverlay);
        projection.playerFrozenBtn.onClick.AddListener(projection.TogglePlayerScreenFrozen);
        projection.playerHiddenBtn.onClick.AddListener(projection.TogglePlayerScreenHidden);

        MeasurementWidget measurement = widgets.measurementWidget.GetComponent<MeasurementWidget>();
        // i is copied into choice because a for-loop variable is shared across iterations. Without
        // the copy, every button would pass 4, the value i ends on.
        for (int i = 0; i < 4; i++)
        {
            int choice = i;
            CoreViews.TextButton("Measurement" + i, measurement.transform).onClick.AddListener(() => measurement.SelectMeasurement(choice));
        }
        CoreViews.TextButton("Open", measurement.transform).onClick.AddListener(measurement.OpenMeasurementMenu);

        GridWidget grid = Controls(widgets.gridOptionsWidget.AddComponent<GridWidget>());
        grid.noGridBtn.onClick.AddListener(grid.SetGridDisabled);
        grid.squareGridBtn.onClick.AddListener(() => grid.SetGridShape(0));
        grid.hexGridBtn.onClick.AddListener(() => grid.SetGridShape(1));
        grid.isoGridBtn.onClick.AddListener(() => grid.SetGridShape(2));
        CoreViews.TextButton("Open", grid.transform).onClick.AddListener(grid.OpenFullPanel);

        // The zoom widget has no wiring beyond the fields Controls builds.
        Controls(widgets.zoomWidget.AddComponent<ZoomWidget>());

        // The map level widget: the current level and a button up and down a level.
        MapLevelPanel levels = Controls(widgets.levelsWidget.AddComponent<MapLevelPanel>());
        // The level widget's up and down buttons each move one level.
        CoreViews.TextButton("MoveUp", levels.transform).onClick.AddListener(levels.MoveUpOneLevel);
        CoreViews.TextButton("MoveDown", levels.transform).onClick.AddListener(levels.MoveDownOneLevel);

        TimeOfDayWidget time = Controls(widgets.timeOfDayWidget.AddComponent<TimeOfDayWidget>());
        time.morningBtn.onClick.AddListener(time.Morning);
        time.noonBtn.onClick.AddListener(time.Noon);
        time.eveningBtn.onClick.AddListener(time.Evening);
        time.nightBtn.onClick.AddListener(time.Night);
        CoreViews.TextButton("Open", time.transform).onClick.AddListener(time.OpenAmbientLightingPanel);

        WidgetSettingsWidget settings = Controls(widgets.widgetSettingsWidget.AddComponent<WidgetSettingsWidget>());
        CoreViews.TextButton("CloseButtons", settings.transform).onClick.AddListener(settings.ToggleCloseButtons);
        foreach (string name in WidgetNames)
        {
            // Each widget slot gets a hidden close button that knows its widget's name. Every one
            // of them is listed in widgetCloseButtons.
            GameObject close = CoreViews.Node("Close", widgets.GetWidget(name).transform, typeof(Image), typeof(DrasavoButton), typeof(CloseWidgetButton));
            close.GetComponent<CloseWidgetButton>().myWidget = name;
            close.GetComponent<DrasavoButton>().onClick.AddListener(close.GetComponent<CloseWidgetButton>().CloseWidget);
            close.SetActive(false);
            settings.widgetCloseButtons.Add(close);
        }
    }

    /// <summary>A panel object named after its class (or the given name) under parent, still inactive, its controls filled.</summary>
    static T Panel<T>(Transform parent, params string[] skip) where T : Component
    {
        // The node is deactivated before the component is added, so T's Awake and OnEnable wait
        // until Show. Controls can therefore fill the fields, and callers can wire them, before
        // the panel first runs.
        GameObject g = CoreViews.Node(typeof(T).Name, parent);
        g.SetActive(false);
        return Controls(g.AddComponent<T>(), skip);
    }

    /// <summary>
    /// The panel is built under its class name first and renamed only afterwards.
    /// </summary>
    static T Named<T>(Transform parent, string name) where T : Component
    {
        T panel = Panel<T>(parent);
        panel.gameObject.name = name;
        return panel;
    }

    /// <summary>
    /// Activates the panel, which runs its Awake and OnEnable now that its fields are wired. Wiring
    /// added after Show misses them.
    /// </summary>
    static void Show(Component c)
    {
        c.gameObject.SetActive(true);
    }

    /// <summary>
    /// Gives each public field of c's class that is unset a child named after it: a GameObject,
    /// a transform, an empty list, or a control with its graphic (an input field that its class
    /// reads through SliderUIValue gets one, over a slider of its own).
    /// </summary>
    static T Controls<T>(T c, params string[] skip) where T : Component
    {
        // DeclaredOnly limits filling to fields declared on c's own class, so inherited public
        // fields stay as they are. A field is skipped if it is named in skip, already set, a
        // string, a Sprite, or a value type.
        foreach (FieldInfo f in c.GetType().GetFields(BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly))
        {
            Type t = f.FieldType;
            if (Array.IndexOf(skip, f.Name) >= 0 || f.GetValue(c) != null || t == typeof(string) || t == typeof(Sprite) || !(t.IsClass))
                continue;
            // A List<GameObject> field gets an empty list. A GameObject field gets a child node,
            // and a Transform or RectTransform field gets a child node's transform. Any other
            // component type goes to Control. Other class fields, such as a Gradient, stay null.
            if (t == typeof(System.Collections.Generic.List<GameObject>))
                f.SetValue(c, new System.Collections.Generic.List<GameObject>());
            else if (t == typeof(GameObject))
                f.SetValue(c, CoreViews.Node(f.Name, c.transform));
            else if (t == typeof(Transform) || t == typeof(RectTransform))
                f.SetValue(c, CoreViews.Node(f.Name, c.transform).transform);
            else if (typeof(Component).IsAssignableFrom(t))
                f.SetValue(c, Control(t, f.Name, c.transform));
        }
        return c;
    }

    static T Control<T>(string name, Transform parent) where T : Component
    {
        // The cast matches the type passed in, because Control adds a component of exactly that
        // type.
        return (T)Control(typeof(T), name, parent);
    }

    static Component Control(Type t, string name, Transform parent)
    {
        // The checks run most specific first. A dropdown or slider reaching the Selectable branch
        // would only get an Image. Slider and colour selector are matched by exact type, so their
        // subclasses fall through to later branches.
        if (typeof(ArkenDropdown).IsAssignableFrom(t))
            return LibraryViews.Dropdown(name, parent);
        if (t == typeof(DrasavoSlider))
            return CoreViews.Slider(name, parent);
        if (typeof(TextButton).IsAssignableFrom(t))
        {
            // A text button's DrasavoText is both its target graphic and its text component. A
            // DrasavoTextImageButton also gets its three graphic lists as empty lists.
            TextButton b = (TextButton)CoreViews.Node(name, parent, typeof(DrasavoText), t).GetComponent(t);
            b.targetGraphic = b.textComponent = b.GetComponent<DrasavoText>();
            if (b is DrasavoTextImageButton i)
            {
                i.extraImages = new System.Collections.Generic.List<Graphic>();
                i.backgroundImages = new System.Collections.Generic.List<Graphic>();
                i.otherImages = new System.Collections.Generic.List<Graphic>();
            }
            return b;
        }
        if (t == typeof(ArkenColourSelector))
        {
            // The colour selector is clickable through a DrasavoImageButton on the same node,
            // drawn by that node's Image. Selector later returns that button for wiring.
            GameObject g = CoreViews.Node(name, parent, typeof(Image), typeof(DrasavoImageButton), typeof(ArkenColourSelector));
            g.GetComponent<DrasavoImageButton>().targetGraphic = g.GetComponent<Image>();
            return g.GetComponent<ArkenColourSelector>();
        }
        if (typeof(Selectable).IsAssignableFrom(t))
        {
            // Any other Selectable draws with an Image on its node. An input field also gets a
            // text node as its text component.
            Selectable s = (Selectable)CoreViews.Node(name, parent, typeof(Image), t).GetComponent(t);
            s.targetGraphic = s.GetComponent<Image>();
            if (s is TMP_InputField field)
            {
                field.textComponent = CoreViews.Text(s.gameObject);
            }
            return s;
        }
        // Anything that isn't a control is just a node carrying that component.
        return CoreViews.Node(name, parent, t).GetComponent(t);
    }

    /// <summary>A field its panel sets through SliderUIValue, over a slider of its own.</summary>
    static void Valued(TMP_InputField field, float max)
    {
        // The slider is a child of the field and runs up to max. SliderUIValue on the field holds
        // it as mySlider.
        DrasavoSlider slider = CoreViews.Slider("Slider", field.transform);
        slider.maxValue = max;
        field.gameObject.AddComponent<SliderUIValue>().mySlider = slider;
    }

    /// <summary>
    /// Requires a selector built by Control, since only that branch adds the DrasavoImageButton
    /// being looked up.
    /// </summary>
    static DrasavoImageButton Selector(ArkenColourSelector selector)
    {
        return selector.GetComponent<DrasavoImageButton>();
    }

    static T Options<T>(T dropdown, params string[] options) where T : TMP_Dropdown
    {
        // Appends the options in order, so the dropdown's index i is options[i]. Returning the
        // dropdown's own type lets callers chain onValueChanged.
        foreach (string option in options)
            dropdown.options.Add(new TMP_Dropdown.OptionData(option));
        return dropdown;
    }

    static GameObject Measurement<T>(string name) where T : MeasurementTool
    {
        // The tool node carries a UI image and the tool component. Fill builds its text point and
        // both buttons as nodes.
        GameObject g = CoreViews.Node(name, null, typeof(DrasavoUIImage), typeof(T));
        T m = g.GetComponent<T>();
        Fill(g, m, "textPoint", "clearMeasurementBtn", "moveMeasurementBtn");
        m.clearMeasurementBtn.AddComponent<Button>().onClick.AddListener(m.RemoveMeasurement);
        m.moveMeasurementBtn.AddComponent<Button>();
        // The move button drags through EventTrigger entries, StartMove on press and MoveTool on
        // drag, each calling the tool it was built for. Both buttons start hidden.
        Trigger(m.moveMeasurementBtn, EventTriggerType.PointerDown, m, t => t.StartMove());
        Trigger(m.moveMeasurementBtn, EventTriggerType.Drag, m, t => t.MoveTool());
        m.clearMeasurementBtn.SetActive(false);
        m.moveMeasurementBtn.SetActive(false);
        return g;
    }

    /// <summary>An effect row: its controls, its remove button, and what wire adds (ranges, handlers).</summary>
    static void Effect<T>(string name, Action<T> wire, params string[] fields) where T : EffectUIBase
    {
        // The row is built only when its path is loaded. Fill runs before wire, so wire can set
        // ranges on sliders that already exist.
        Resources.Register(Effects + name, () =>
        {
            GameObject g = CoreViews.Node("EffectUI-" + name, null, typeof(T));
            Fill(g, g.GetComponent<T>(), fields);
            // effectEnabledToggle and the Remove button are added to every row, beyond the fields
            // each caller lists.
            Fill(g, g.GetComponent<T>(), "effectEnabledToggle");
            CoreViews.TextButton("Remove", g.transform).onClick.AddListener(g.GetComponent<T>().RemoveEffect);
            wire?.Invoke(g.GetComponent<T>());
            return g;
        });
    }

    /// <summary>
    /// Sets each named field of c to a new child named after it: a GameObject, a transform, or the
    /// control (with its graphic) or component the field's type names.
    /// </summary>
    static void Fill(GameObject g, Component c, params string[] fields)
    {
        foreach (string f in fields)
        {
            // Fill also reaches non-public fields, and it overwrites any value already there. A
            // name that is not a field makes GetField return null and throws at FieldType. The
            // value is chosen by the field's type: a child node, its transform, or whatever
            // Control builds.
            FieldInfo field = c.GetType().GetField(f, BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance);
            Type t = field.FieldType;
            object value = t == typeof(GameObject) ? CoreViews.Node(f, g.transform)
                : t == typeof(Transform) || t == typeof(RectTransform) ? (object)CoreViews.Node(f, g.transform).transform
                : Control(t, f, g.transform);
            field.SetValue(c, value);
        }
    }

    static GameObject Plain(string name, params Type[] components)
    {
        // The object is created active at the scene root, and the components are added in the
        // order given.
        GameObject g = new GameObject(name);
        foreach (Type t in components)
            g.AddComponent(t);
        return g;
    }
}
