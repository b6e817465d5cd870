/*
 * Builds the core UI objects in code and registers them with Resources by path, then adds core's
 * controls to an already loaded main scene. Register hands Resources.Register one factory lambda
 * per path. Each factory assembles its tree with the shared helpers at the foot of the class:
 * Node, Text, TextButton, Slider, ImageButton and Window. The factories also wire each button to
 * its owning component's handler. RegisterOnUILayer and OnUILayer move whole trees to the "UI"
 * layer, so presses on them are not taken as presses on the map. AddToMainScene looks up existing
 * scene objects, hangs panels and buttons under them, and calls QuickAccessMenu last.
 */
using System;
using SixThreeZero.UI;
using TMPro;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.EventSystems;
using UnityEngine.UI;

/// <summary>
/// The core part's prefabs: the canvases, the prompts PromptManager opens, tooltips, the dragged
/// content, the taskbar button and the plain text and button widgets; and core's part of the main scene.
/// </summary>
public static class CoreViews
{
    /// <summary>
    /// Each entry passes a path and a lambda that builds a fresh tree and returns its root; the
    /// lambda runs whenever Resources invokes it, not while this method runs. Entries added through
    /// RegisterOnUILayer also have their whole tree moved to the "UI" layer after building.
    /// </summary>
    public static void Register()
    {
        // The language table (first line: the languages; then one key per line with its translations,
        // tab-separated). The keys are the English texts, so English alone needs no rows.
        Resources.Register("Languages/Localisation", () => new TextAsset("English\n"));
        // Both layer canvases come from the Canvas helper below, which adds a scaler, a raycaster
        // and PersistantObject to a root with no parent.
        Resources.Register("Prefabs/UI/PopupCanvas", () => Canvas("PopupCanvas"));
        Resources.Register("Prefabs/UI/PopunderCanvas", () => Canvas("PopunderCanvas"));
        // One display's canvas set: the display's UI canvas (raycaster), its popup and popunder
        // layers, the cover that hides the UI (shown by Toggle UI), the camera and the display's name.
        Resources.Register("Prefabs/UI/ExtendedCanvas", () =>
        {
            // The root carries ExtendedCanvas and HideCartographerUI. Each part the ExtendedCanvas
            // fields point to is built as a direct child of this root, except the display name,
            // which hangs under the UI canvas.
            var g = Node("ExtendedCanvas", null, typeof(ExtendedCanvas), typeof(HideCartographerUI));
            var e = g.GetComponent<ExtendedCanvas>();
            // Only this canvas gets a GraphicRaycaster; the popup and popunder layers built next
            // have a scaler but no raycaster of their own.
            e.extendedCanvas = Node("Canvas", g.transform, typeof(Canvas), typeof(FixedCanvasScaler), typeof(GraphicRaycaster));
            e.popupCanvas = Node("PopupCanvas", g.transform, typeof(Canvas), typeof(FixedCanvasScaler));
            e.popunderCanvas = Node("PopunderCanvas", g.transform, typeof(Canvas), typeof(FixedCanvasScaler));
            // The cover is its own Canvas with an Image. It is turned off straight away, so the
            // prefab starts with the UI visible.
            e.hideUIImage = Node("HideUI", g.transform, typeof(Canvas), typeof(Image));
            e.hideUIImage.SetActive(false);
            // The camera is created directly rather than through Node, so it has a plain Transform
            // instead of a RectTransform. It is parented with worldPositionStays false so it keeps
            // its local zero position under the root.
            e.extendedCam = new GameObject("Camera").AddComponent<Camera>();
            e.extendedCam.transform.SetParent(g.transform, false);
            // The display's name text is placed under the raycasting UI canvas rather than the
            // root, so it is drawn on that canvas.
            e.displayName = Node("DisplayName", e.extendedCanvas.transform, typeof(DrasavoText)).GetComponent<DrasavoText>();
            return g;
        });
        // The fonts FontReference holds: the UI font, the dyslexia-friendly one and the 5e stat block font.
        foreach (string font in new[] { "Fonts/Standard", "Fonts/Dyslexic", "Fonts/DnD5e" })
            Resources.Register(font, () => new TMP_FontAsset());
        // A bare DrasavoText on a root node; being registered through RegisterOnUILayer, it ends
        // up on the "UI" layer like the other widgets.
        RegisterOnUILayer("Prefabs/UI/ArkenText", () => Node("ArkenText", null, typeof(DrasavoText)));
        // The TextButton helper returns the button component, so .gameObject is needed to give the
        // factory the root object it must return.
        RegisterOnUILayer("Prefabs/UI/DrasavoTextButton", () => TextButton("DrasavoTextButton", null).gameObject);

        // The menu's heading text is a child of the menu, and its entries go under the "Buttons"
        // child. That child's VerticalLayoutGroup stacks the RightClickButton instances placed
        // there.
        RegisterOnUILayer("Prefabs/UI/RightClickMenu", () =>
        {
            var g = Node("RightClickMenu", null, typeof(Image), typeof(RightClickMenu2));
            var m = g.GetComponent<RightClickMenu2>();
            m.myHeadingText = Text(g);
            m.buttonList = Node("Buttons", g.transform, typeof(VerticalLayoutGroup)).transform;
            return g;
        });
        RegisterOnUILayer("Prefabs/UI/RightClickButton", () =>
        {
            // A right-click entry is a text button with RightClickButton2 added. Its checkmark and
            // sub-options arrow are separate child images that the component holds.
            var b = TextButton("RightClickButton", null);
            var r = b.gameObject.AddComponent<RightClickButton2>();
            r.checkmark = Node("Checkmark", b.transform, typeof(Image));
            r.subOptionsButton = Node("SubOptions", b.transform, typeof(Image));
            return b.gameObject;
        });
        RegisterOnUILayer("Prefabs/UI/RightClickDivider", () => Node("RightClickDivider", null, typeof(Image)));
        // A left click follows the link; the fade copy of its icon plays over it, hidden until then.
        RegisterOnUILayer("Prefabs/UI/DrasavoBarButton", () =>
        {
            // The root holds the raw image, the clickable image button, its tooltip and the
            // ArkenBarButton logic; the fade child built next is a second raw image with its own
            // SidePanelButtonFade.
            var g = Node("DrasavoBarButton", null, typeof(ArkenUIRawImage), typeof(ArkenImageButton), typeof(TooltipTextObject), typeof(ArkenBarButton));
            var b = g.GetComponent<ArkenBarButton>();
            b.fadebutton = Node("Fade", g.transform, typeof(ArkenUIRawImage), typeof(SidePanelButtonFade)).GetComponent<SidePanelButtonFade>();
            b.fadebutton.gameObject.SetActive(false);
            // The click is wired after the fade child exists, so ButtonPressed is hooked to a
            // fully built button.
            g.GetComponent<ArkenImageButton>().onClick.AddListener(b.ButtonPressed);
            return g;
        });

        // The prompt's message is a Text child, and its only button, "OK", calls ClosePrompt.
        RegisterOnUILayer("Prefabs/UI/Prompts/AlertPrompt", () =>
        {
            var g = Node("AlertPrompt", null, typeof(AlertPrompt));
            g.GetComponent<AlertPrompt>().promptText = Text(g);
            // GetComponent is called again here instead of through a local; it returns the same
            // AlertPrompt added by Node above.
            TextButton("OK", g.transform).onClick.AddListener(g.GetComponent<AlertPrompt>().ClosePrompt);
            return g;
        });
        RegisterOnUILayer("Prefabs/UI/Prompts/DontShowAgainAlertPrompt", () =>
        {
            var g = Node("DontShowAgainAlertPrompt", null, typeof(DontShowAgainAlertPrompt));
            var p = g.GetComponent<DontShowAgainAlertPrompt>();
            p.promptText = Text(g);
            // The "don't show again" checkbox is an Image plus ArkenCheckbox node that the prompt
            // keeps in dontShowAgainToggle, next to the OK button that closes it.
            p.dontShowAgainToggle = Node("DontShowAgain", g.transform, typeof(Image), typeof(ArkenCheckbox)).GetComponent<ArkenCheckbox>();
            TextButton("OK", g.transform).onClick.AddListener(p.ClosePrompt);
            return g;
        });
        RegisterOnUILayer("Prefabs/UI/Prompts/InputPrompt", () =>
        {
            // The text-entry prompt answers through Confirm (AnswerPrompt) and closes through
            // Cancel (ClosePrompt). Only the Confirm button is kept in a field.
            var g = Node("InputPrompt", null, typeof(TextEntryPrompt));
            var p = g.GetComponent<TextEntryPrompt>();
            p.promptText = Text(g);
            p.textInput = Node("Input", g.transform, typeof(Image), typeof(DrasavoInputField)).GetComponent<DrasavoInputField>();
            // The input field draws its text through a Text child made under the field itself, not
            // under the prompt root.
            p.textInput.textComponent = Text(p.textInput.gameObject);
            p.confirmButton = TextButton("Confirm", g.transform);
            p.confirmButton.onClick.AddListener(p.AnswerPrompt);
            TextButton("Cancel", g.transform).onClick.AddListener(p.ClosePrompt);
            return g;
        });
        RegisterOnUILayer("Prefabs/UI/Prompts/ErrorPrompt", () =>
        {
            var g = Node("ErrorPrompt", null, typeof(ErrorPrompt));
            // The ErrorPrompt's text is set through a fresh GetComponent call, and the component
            // is then fetched again into p for the three buttons.
            g.GetComponent<ErrorPrompt>().myText = Text(g);
            var p = g.GetComponent<ErrorPrompt>();
            p.tellMeMoreBtn = TextButton("TellMeMore", g.transform);
            p.tellMeMoreBtn.onClick.AddListener(p.TellMeMore);
            TextButton("OK", g.transform).onClick.AddListener(p.ClosePrompt);
            // Three buttons in creation order: TellMeMore (the only one kept in a field), OK to
            // close, and Quit, which calls QuitToolkit.
            TextButton("Quit", g.transform).onClick.AddListener(p.QuitToolkit);
            return g;
        });
        RegisterOnUILayer("Prefabs/UI/Prompts/YesNoPrompt", () =>
        {
            var g = Node("YesNoPrompt", null, typeof(YesNoPrompt));
            var p = g.GetComponent<YesNoPrompt>();
            p.promptText = Text(g);
            // Each lambda passes its own constant, so Yes answers AnswerPrompt(true) and No
            // answers AnswerPrompt(false) on the same prompt.
            TextButton("Yes", g.transform).onClick.AddListener(() => p.AnswerPrompt(true));
            TextButton("No", g.transform).onClick.AddListener(() => p.AnswerPrompt(false));
            return g;
        });
        RegisterOnUILayer("Prefabs/UI/Prompts/TempPrompt", () =>
        {
            // The CanvasGroup on the root is handed to the prompt as its g field, and the
            // TimeRemaining slider is stored beside the message text.
            var g = Node("TempPrompt", null, typeof(CanvasGroup), typeof(TempPromptObject));
            var p = g.GetComponent<TempPromptObject>();
            p.promptText = Text(g);
            p.g = g.GetComponent<CanvasGroup>();
            p.timeRemainingSlider = Slider("TimeRemaining", g.transform);
            return g;
        });
        RegisterOnUILayer("Prefabs/UI/Prompts/SliderPrompt", () =>
        {
            // The slider and the typed value are tied both ways. Moving the slider calls
            // SetSliderValue, and finishing an edit in the field calls ValueFinishedEntering on
            // the SliderUIValue, which knows the slider through mySlider.
            var g = Node("SliderPrompt", null, typeof(SliderPrompt));
            var p = g.GetComponent<SliderPrompt>();
            p.promptText = Text(g);
            p.slider = Slider("Slider", g.transform);
            var field = Node("Value", g.transform, typeof(Image), typeof(DrasavoInputField)).GetComponent<DrasavoInputField>();
            field.textComponent = Text(field.gameObject);
            // SliderUIValue is added to the input field's own object rather than to the prompt
            // root, so it sits next to the field whose end-of-edit event it handles.
            p.sliderValue = field.gameObject.AddComponent<SliderUIValue>();
            p.sliderValue.mySlider = p.slider;
            field.onEndEdit.AddListener(p.sliderValue.ValueFinishedEntering);
            p.slider.onValueChanged.AddListener(p.SetSliderValue);
            return g;
        });
        RegisterOnUILayer("Prefabs/UI/Prompts/ColourPrompt", () =>
        {
            // The panel's Image lets presses land on it. UI_ColorPicker and AColorPicker share the
            // root, and AColorPicker reaches the picker through the field set next.
            var g = Node("ColourPrompt", null, typeof(Image), typeof(UI_ColorPicker), typeof(AColorPicker)); // its panel takes presses over the map
            var p = g.GetComponent<AColorPicker>();
            p.picker = g.GetComponent<UI_ColorPicker>();
            p.presetHolder = Node("Presets", g.transform).transform;
            // The preset row is looked up by path when this factory runs, not when Register runs.
            // That path is registered further down in Register, which has finished before any
            // caller can build this prompt.
            p.presetPrefab = Resources.Load<GameObject>("Prefabs/UI/Prompts/ColourPromptPreset");
            // The eyedropper is a plain Button node. The prompt keeps the GameObject, and the
            // click is wired through GetComponent on it.
            p.eyedropperButton = Node("Eyedropper", g.transform, typeof(Button));
            p.eyedropperButton.GetComponent<Button>().onClick.AddListener(p.Eyedropper);
            TextButton("Default", g.transform).onClick.AddListener(p.ResetToDefault);
            TextButton("AddPreset", g.transform).onClick.AddListener(p.AddColourPreset);
            TextButton("Close", g.transform).onClick.AddListener(p.Close);
            return g;
        });
        RegisterOnUILayer("Prefabs/UI/Prompts/ColourPromptPreset", () =>
        {
            // One preset swatch: its Image is stored in the component's i field, and a click on
            // the Button calls SelectColour.
            var g = Node("ColourPromptPreset", null, typeof(Image), typeof(Button), typeof(ColourPromptPreset));
            g.GetComponent<ColourPromptPreset>().i = g.GetComponent<Image>();
            g.GetComponent<Button>().onClick.AddListener(g.GetComponent<ColourPromptPreset>().SelectColour);
            return g;
        });
        RegisterOnUILayer("Prefabs/UI/LoadbarPrompt", () =>
        {
            // The load bar prompt is registered at "Prefabs/UI/LoadbarPrompt", outside the Prompts
            // folder the other prompts use. Callers must load it by that exact path.
            var g = Node("LoadbarPrompt", null, typeof(LoadBarPrompt));
            var p = g.GetComponent<LoadBarPrompt>();
            p.titleText = Text(g);
            // The title comes from the Text helper, while the status line is a separately named
            // "Status" DrasavoText; the "Progress" slider follows.
            p.statusText = Node("Status", g.transform, typeof(DrasavoText)).GetComponent<DrasavoText>();
            p.progressBar = Slider("Progress", g.transform);
            return g;
        });
        // The tooltip box is registered with plain Resources.Register, so its tree keeps the
        // default layer. Its thumbnail starts hidden until a tooltip needs one.
        Resources.Register("Prefabs/UI/TooltipTextBox", () =>
        {
            var g = Node("TooltipTextBox", null, typeof(Image), typeof(TooltipText));
            var t = g.GetComponent<TooltipText>();
            t.myText = Text(g);
            t.thumbnailImg = Node("Thumbnail", g.transform, typeof(RawImage)).GetComponent<RawImage>();
            t.thumbnailImg.gameObject.SetActive(false);
            return g;
        });
        Resources.Register("Prefabs/UI/DraggedContent", () =>
        {
            // The dragged-content root combines a CanvasGroup, an image and DraggedContent. It
            // holds two texts, the main one from Text and a "Type" child, and is also left off the
            // "UI" layer.
            var g = Node("DraggedContent", null, typeof(CanvasGroup), typeof(DrasavoUIImage), typeof(DraggedContent));
            var d = g.GetComponent<DraggedContent>();
            d.myText = Text(g);
            d.typeText = Node("Type", g.transform, typeof(DrasavoText)).GetComponent<DrasavoText>();
            return g;
        });
        RegisterOnUILayer("Prefabs/UI/Windows/TaskbarWindowButton", () =>
        {
            var g = Node("TaskbarWindowButton", null, typeof(DrasavoText), typeof(ArkenTextImageButton), typeof(TaskbarWindowButton));
            var button = g.GetComponent<ArkenTextImageButton>();
            // The taskbar button's label is both its target graphic and its text component. Its
            // three graphic lists start empty, not null.
            button.targetGraphic = button.textComponent = g.GetComponent<DrasavoText>();
            button.extraImages = new System.Collections.Generic.List<Graphic>();
            button.backgroundImages = new System.Collections.Generic.List<Graphic>();
            button.otherImages = new System.Collections.Generic.List<Graphic>();
            var b = g.GetComponent<TaskbarWindowButton>();
            b.windowIcon = Node("Icon", g.transform, typeof(RawImage)).GetComponent<RawImage>();
            b.closeBtn = Node("Close", g.transform, typeof(Button));
            // The close cross calls CloseWindow, while a click anywhere else on the button calls
            // WindowSelected.
            b.closeBtn.GetComponent<Button>().onClick.AddListener(b.CloseWindow);
            button.onClick.AddListener(b.WindowSelected);
            return g;
        });
        // One image in its own window, with the button that shows it to players.
        Resources.Register("Prefabs/UI/Windows/StandaloneImageWindow", () =>
        {
            // The shared window frame is built and switched off before the image content is added,
            // so the prefab's root starts inactive.
            var g = Window("StandaloneImageWindow", "image window");
            g.SetActive(false);
            var s = g.AddComponent<StandaloneImageWindow>();
            // StandaloneImageWindow finds the frame it was added to through GetComponent on the
            // same root that Window created.
            s.window = g.GetComponent<ArkenWindowUI>();
            s.img = Node("Image", g.transform, typeof(RawImage)).GetComponent<RawImage>();
            s.showToPlayersBtn = TextButton("ShowToPlayers", g.transform);
            // The ShowToPlayers text button is kept on the component and calls
            // ShowContentToPlayers.
            s.showToPlayersBtn.onClick.AddListener(s.ShowContentToPlayers);
            return g;
        });
        // A pinned side-menu entry on the pinned-menu bar: its icon opens the entry, a right click
        // on it offers to remove it.
        RegisterOnUILayer("Prefabs/UI/Cartographer/T2MenuShortcutButton", () =>
        {
            // The component sits on the root, while the clickable part is the "Icon" child. The
            // icon carries the raw image, tooltip, PassClickToOther and the image button.
            var g = Node("T2MenuShortcutButton", null, typeof(T2MenuShortcutButton));
            var b = g.GetComponent<T2MenuShortcutButton>();
            var icon = Node("Icon", g.transform, typeof(DrasavoUIRawImage), typeof(TooltipTextObject), typeof(PassClickToOther), typeof(DrasavoImageButton));
            // The raw image on the same icon is the button's target graphic, and a click calls the
            // root component's ButtonPressed.
            icon.GetComponent<DrasavoImageButton>().targetGraphic = icon.GetComponent<DrasavoUIRawImage>();
            icon.GetComponent<DrasavoImageButton>().onClick.AddListener(b.ButtonPressed);
            // The icon's PassClickToOther is handed to the root component as passthrough.
            b.passthrough = icon.GetComponent<PassClickToOther>();
            return g;
        });
    }

    /// <summary>
    /// Core's part of the main scene: the accessibility (with the language choice) and quality
    /// settings panels and the auto-link options under the side menu's settings tabs, the side
    /// menus' collapsing, the first-run accessibility offer and the taskbar's minimise-all button.
    /// </summary>
    public static void AddToMainScene(Transform canvas)
    {
        // FindObjectOfType returns null when the scene has no such object. The member accesses
        // below then throw, so this method must run only after the scene holding the tier menu,
        // the Taskbar and the DrasavoBar is loaded.
        var menu = UnityEngine.Object.FindObjectOfType<CartographerTierMenuActivation>();

        // Each settings page is reached as objs[0] of its tier-menu entry. The panel is hung under
        // that first object, so the entry must have at least one object.
        var accessibility = Node("AccessibilitySettings", menu.t2SettingsAccessibility.objs[0].transform).AddComponent<AccessibilitySettingsPanel>();
        Transform panel = accessibility.transform;
        accessibility.dyslexicFontToggle = LibraryViews.Checkbox("DyslexicFont", panel);
        accessibility.dyslexicFontToggle.onValueChanged.AddListener(accessibility.SetDyslexicFont);
        accessibility.selectionFadeEffectToggle = LibraryViews.Checkbox("SelectionFadeEffect", panel);
        accessibility.selectionFadeEffectToggle.onValueChanged.AddListener(accessibility.SetSelectionFadeEffectValue);
        ArkenDropdown uiSize = Dropdown("UISize", panel, "Small", "Medium", "Large", "Huge");
        uiSize.onValueChanged.AddListener(accessibility.SetUISize);
        // uiSizeOption is not public, so it is set by reflection using NonPublic and Instance. If
        // the field were renamed, GetField would return null and SetValue would throw.
        typeof(AccessibilitySettingsPanel).GetField("uiSizeOption", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance).SetValue(accessibility, uiSize);
        // The dropdown's option index follows the order given: 0 Pan, 1 Open content link, 2 Click
        // to drag. SetMiddleMouseMode receives that index.
        accessibility.middleMouseOption = Dropdown("MiddleMouse", panel, "Pan", "Open content link", "Click to drag");
        accessibility.middleMouseOption.onValueChanged.AddListener(accessibility.SetMiddleMouseMode);
        accessibility.doubleClickTiming = LibraryViews.TextField("DoubleClickTiming", panel);
        accessibility.doubleClickTiming.onEndEdit.AddListener(accessibility.SetDoubleClickTimingValue);
        accessibility.clickDragThreshold = LibraryViews.TextField("ClickDragThreshold", panel);
        accessibility.clickDragThreshold.onEndEdit.AddListener(accessibility.SetClickDragThreshold);
        // The language panel is a child of the accessibility panel. Its dropdown gets no options
        // here, unlike the other dropdowns built through the helper.
        var language = Node("LanguageSettings", panel).AddComponent<LanguageSettingsPanel>();
        language.languageDropdown = Dropdown("Language", language.transform);
        language.languageDropdown.onValueChanged.AddListener(language.LanguageSelected);

        // The quality panel hooks its own controls.
        var quality = Node("QualitySettings", menu.t2SettingsQuality.objs[0].transform).AddComponent<QualitySettingsPanel>();
        // panel is reused as the current parent; from here on it is the quality panel, and later
        // the auto-link node.
        panel = quality.transform;
        quality.frameRateText = Node("FrameRate", panel, typeof(DrasavoText)).GetComponent<DrasavoText>();
        // These options fix the index each dropdown reports: image quality runs 0 to 3 (Low to
        // Full), fog and lighting 0 to 2, and render mode 0 or 1.
        quality.imageQualityDropdown = Dropdown("ImageQuality", panel, "Low", "Medium", "High", "Full");
        quality.fogQualityDropdown = Dropdown("FogQuality", panel, "Low", "Medium", "High");
        quality.lightingQualityDropdown = Dropdown("LightingQuality", panel, "Low", "Medium", "High");
        quality.renderModeDropdown = Dropdown("RenderMode", panel, "Standard", "Performance");
        quality.framerateInput = LibraryViews.TextField("MaxFramerate", panel);
        quality.undoRedoSizeInput = LibraryViews.TextField("UndoRedoQueueSize", panel);
        quality.thumbnailPlacementThreshold = Slider("ThumbnailPlacementThreshold", panel);
        // RightClickToSetValue is added onto the threshold slider's own object.
        quality.thumbnailPlacementThreshold.gameObject.AddComponent<RightClickToSetValue>();
        TextButton("ClearUndoRedoQueue", panel).onClick.AddListener(quality.ClearUndoRedoQueue);

        // Auto-link: one switch per content type AutoLink knows, "first match only" (NONE) and the
        // shortest name linked.
        panel = Node("AutoLinkSettings", menu.t2SettingsNotes.objs[0].transform).transform;
        // Ten content types plus NONE each get a node named "AutoLink-" followed by the enum name,
        // such as "AutoLink-Map", holding a SetAutoLinkSetting and its "Toggle" checkbox.
        foreach (ArkenIndexItem.ContentType type in new[] { ArkenIndexItem.ContentType.AmbiencePreset, ArkenIndexItem.ContentType.EncyclopediaMedia,
            ArkenIndexItem.ContentType.Map, ArkenIndexItem.ContentType.MapTile, ArkenIndexItem.ContentType.Note, ArkenIndexItem.ContentType.Playlist,
            ArkenIndexItem.ContentType.SFX, ArkenIndexItem.ContentType.SFXPalette, ArkenIndexItem.ContentType.Song, ArkenIndexItem.ContentType.Token,
            ArkenIndexItem.ContentType.NONE })
        {
            // The content type is stored before anything else, so each setting knows which type
            // its toggle belongs to.
            var setting = Node("AutoLink-" + type, panel).AddComponent<SetAutoLinkSetting>();
            setting.myContentType = type;
            setting.myToggle = LibraryViews.Checkbox("Toggle", setting.transform);
            // Only the NONE entry gets a listener here, to SetFindFirstLinkOnly; the toggles of
            // the ten content types are left without one in this method.
            if (type == ArkenIndexItem.ContentType.NONE)
                setting.myToggle.onValueChanged.AddListener(setting.SetFindFirstLinkOnly);
        }
        // The minimum-length setting is one text field whose end of edit calls SetValue on the
        // SetAutoLinkInt component.
        var minimum = Node("AutoLink-MinContentLength", panel).AddComponent<SetAutoLinkInt>();
        minimum.myInput = LibraryViews.TextField("Input", minimum.transform);
        minimum.myInput.onEndEdit.AddListener(minimum.SetValue);

        // The two side menu strips, each with its collapse arrow and button; the switch that makes
        // them collapsible is an accessibility setting.
        var sides = Node("SideMenus", menu.transform);
        // The two strips are direct children of "SideMenus". Each collapse arrow is created inside
        // its own strip by the CollapseArrow helper, with the matching toggle method as the click
        // handler.
        var collapse = sides.AddComponent<ExpandContractSideMenu>();
        collapse.sideMenuT1 = Node("SideMenuT1", sides.transform, typeof(ArkenUIImage)).GetComponent<RectTransform>();
        collapse.sideMenuT2 = Node("SideMenuT2", sides.transform, typeof(ArkenUIImage)).GetComponent<RectTransform>();
        collapse.t1CollapseArrow = CollapseArrow(collapse.sideMenuT1, collapse.ToggleT1Collapse);
        collapse.t2CollapseArrow = CollapseArrow(collapse.sideMenuT2, collapse.ToggleT2Collapse);
        // Both text-content lists start empty, and the T3 content panel starts hidden.
        collapse.t1TextContent = new System.Collections.Generic.List<GameObject>();
        collapse.t2TextContent = new System.Collections.Generic.List<GameObject>();
        collapse.t3ContentPanel = Node("T3Content", sides.transform);
        collapse.t3ContentPanel.SetActive(false);
        // The collapsible switch is placed on the accessibility panel built earlier, so that panel
        // must be created before this line.
        collapse.sideMenusCollapsibleToggle = LibraryViews.Checkbox("SideMenusCollapsible", accessibility.transform);
        collapse.sideMenusCollapsibleToggle.onValueChanged.AddListener(collapse.SetMenusCollapsible);

        // Woken with the scene, after the prompt manager.
        new GameObject("FirstTimeAccessibility").AddComponent<FirstTimeAccessibility>().leftMenu = menu;

        // The minimise-all button is added to the taskbar holder's parent, making it a sibling of
        // the holder rather than one of its children.
        var taskbar = UnityEngine.Object.FindObjectOfType<Taskbar>().holder;
        var minimiseAll = Node("MinimiseAllWindows", taskbar.parent, typeof(Image), typeof(Button), typeof(MinimiseAllWindowsBtn));
        minimiseAll.GetComponent<Button>().onClick.AddListener(minimiseAll.GetComponent<MinimiseAllWindowsBtn>().Minimise);

        // The Arkenbar's add button sits beside its holder, whose children DrasavoBar rebuilds, at the bar's foot.
        var bar = UnityEngine.Object.FindObjectOfType<DrasavoBar>();
        // The add button is a child of the bar itself, not of the holder whose children the bar
        // rebuilds.
        var addContent = Node("AddArkenbarContent", bar.transform, typeof(Image), typeof(Button), typeof(AddArkenbarContentBtn));
        ((RectTransform)addContent.transform).anchoredPosition = new Vector2(0, 25 - Screen.height / 2f);
        ((RectTransform)addContent.transform).sizeDelta = new Vector2(50, 50);
        // The button's click calls Selected on AddArkenbarContentBtn, which shares its GameObject.
        addContent.GetComponent<Button>().onClick.AddListener(addContent.GetComponent<AddArkenbarContentBtn>().Selected);

        // The quick-access menu is built last, after the settings pages it hangs its Quick Access
        // rows on are already in place.
        QuickAccessMenu(menu);
    }

    /// <summary>
    /// The quick-access menu on the popup canvas, shown beside the selection: its nine items in the
    /// order of the Quick Access settings (hide, lock and group through GeneralButtons, the transform
    /// item with the X-only and Y-only move locks, select all of the selected kind, delete, the
    /// colour page for manipulation, the shortcut item opening the pinned-menu bar while
    /// hovered), then the link button and the expand button. The Settings - Quick Access page holds a
    /// row per item (shown, up, down, colour); the page wakes with the scene, as the menu reads its
    /// settings from the start, and then hides.
    /// </summary>
    static void QuickAccessMenu(CartographerTierMenuActivation menu)
    {
        // The menu lives on display 0's popup canvas. It carries both QuickMenu and
        // GeneralButtons, which share the item buttons created below.
        var quick = Node("QuickMenu", CanvasManager.PopupCanvasForDisplay(0), typeof(QuickMenu), typeof(GeneralButtons)).GetComponent<QuickMenu>();
        var general = quick.GetComponent<GeneralButtons>();
        GameObject page = menu.t2SettingsQuickAccess.objs[0];
        // The page is activated so its components wake with the scene. DisableOnStart is added
        // afterwards, and, as the summary says, hides the page again.
        page.SetActive(true);
        page.AddComponent<DisableOnStart>();
        var settings = quick.settingsMenu = Node("QuickAccessSettings", page.transform).AddComponent<MapQuickAccessMenuSettingsPanel>();
        quick.menuItems = new System.Collections.Generic.List<GameObject>();
        // Each tuple gives the button and row name, the field-name stem and the name of the
        // visibility setter. menuItems receives the buttons in this order: Select, Delete, Hide,
        // Lock, Group, Transform, Layer, Manipulation, Shortcut.
        foreach (var (item, field, setter) in new[] { ("Select", "select", "SetSelectVisible"), ("Delete", "delete", "SetDeleteVisible"), ("Hide", "hide", "SetHiddenVisible"),
            ("Lock", "lock", "SetLockVisible"), ("Group", "group", "SetGroupVisible"), ("Transform", "tranform", "SetTransformVisible"), ("Layer", "layer", "SetLayerVisible"),
            ("Manipulation", "manipulation", "SetManipulationVisible"), ("Shortcut", "quickAccess", "SetShortcutVisible") })
        {
            DrasavoImageButton button = ImageButton(item, quick.transform);
            quick.menuItems.Add(button.gameObject);
            var row = Node(item, settings.transform);
            ArkenCheckbox shown = LibraryViews.Checkbox("Shown", row.transform);
            // The setter is bound by name to the settings panel through Delegate.CreateDelegate. A
            // method name that does not exist with a bool parameter makes that call throw.
            shown.onValueChanged.AddListener((UnityAction<bool>)Delegate.CreateDelegate(typeof(UnityAction<bool>), settings, setter));
            // foreach gives each pass its own item variable, so each row's Up, Down and Colour
            // lambdas pass that row's own name, such as "Lock".
            TextButton("Up", row.transform).onClick.AddListener(() => settings.MoveButtonUp(item));
            TextButton("Down", row.transform).onClick.AddListener(() => settings.MoveButtonDown(item));
            TextButton("Colour", row.transform).onClick.AddListener(() => settings.EditSettingColour(item));
            // The three fields are found by composing names. For the stem "hide" they are hideBtn
            // (the row), hideVisibleBtn (the checkbox) and quickAccesshideBtn (the menu button).
            // GetField without flags finds only public fields.
            typeof(MapQuickAccessMenuSettingsPanel).GetField(field + "Btn").SetValue(settings, row);
            typeof(MapQuickAccessMenuSettingsPanel).GetField(field + "VisibleBtn").SetValue(settings, shown);
            typeof(MapQuickAccessMenuSettingsPanel).GetField("quickAccess" + field + "Btn").SetValue(settings, button.gameObject);
        }
        // Transform.Find looks only at direct children by name. These buttons are found because
        // the loop above named each one after its item under the quick menu.
        var items = quick.transform;
        general.hideButton = items.Find("Hide").GetComponent<DrasavoImageButton>();
        general.hideButton.onClick.AddListener(general.ToggleHidden);
        general.lockButton = items.Find("Lock").GetComponent<DrasavoImageButton>();
        general.lockButton.onClick.AddListener(general.ToggleLocked);
        general.groupButton = items.Find("Group").GetComponent<DrasavoImageButton>();
        general.groupButton.onClick.AddListener(general.ToggleGrouped);
        // Transform, Layer and Manipulation open tier-menu pages by their titles through
        // ExternalMenuOpen.
        items.Find("Transform").GetComponent<DrasavoImageButton>().onClick.AddListener(() => menu.ExternalMenuOpen("Menu - Customize - Transforms"));
        items.Find("Layer").GetComponent<DrasavoImageButton>().onClick.AddListener(() => menu.ExternalMenuOpen("Menu - Layering - Layering"));
        // CurrentlySelectedPreset is read inside the lambda, so each click uses whatever is
        // selected at that moment.
        items.Find("Select").GetComponent<DrasavoImageButton>().onClick.AddListener(() => RightClickButton2.TriggerButtonClickedExternal(new RightClickProperty("Select all of selected object", new ContentItem("", SelectedContentManager.CurrentlySelectedPreset), null)));
        items.Find("Delete").GetComponent<DrasavoImageButton>().onClick.AddListener(() => TileManager.instance.DeleteTilesExternal());
        items.Find("Manipulation").GetComponent<DrasavoImageButton>().onClick.AddListener(() => menu.ExternalMenuOpen("Menu - Customize - Colour"));
        // State 1 locks movement to X and state 2 to Y. Each button is a child of the Transform
        // button and presses the hotkey of the same name through InputManager.
        foreach (var (state, hotkey) in new[] { (1, "Toggle X Movement Only"), (2, "Toggle Y Movement Only") })
        {
            DrasavoImageButton lockPosition = ImageButton(hotkey, items.Find("Transform"));
            lockPosition.gameObject.AddComponent<QuickMenuLockPositionButton>().myState = state;
            lockPosition.onClick.AddListener(() => InputManager.ExternalHotkeyPress(hotkey));
        }
        // The pinned-menu bar, filled with the pinned entries each time it opens.
        quick.shortcutBtn = items.Find("Shortcut").gameObject;
        // The pinned-menu bar is a hidden child of the Shortcut button. The HoverActivation added
        // next holds it as g, with empty lists of other hovers and dropdowns.
        var bar = Node("T2MenuShortcuts", quick.shortcutBtn.transform, typeof(Image), typeof(T2MenuShortcuts));
        bar.SetActive(false);
        bar.GetComponent<T2MenuShortcuts>().holder = Node("Holder", bar.transform).transform;
        var hover = quick.shortcutBtn.AddComponent<HoverActivation>();
        hover.g = bar;
        hover.otherHovers = new System.Collections.Generic.List<HoverActivation>();
        hover.dropdownsInHover = new System.Collections.Generic.List<DrasavoDropdown>();

        // The link and expand buttons are added after the loop, so they are not in menuItems and
        // have no Quick Access settings row.
        quick.linkBtn = ImageButton("Link", items).gameObject;
        // The drag handler is an event wrapping CreateDraggable from the QuickAccessMenuLinkBtn
        // added to the same button.
        quick.linkBtn.AddComponent<DragEventHolder>().dragEvent = Event(quick.linkBtn.AddComponent<QuickAccessMenuLinkBtn>().CreateDraggable);
        DrasavoImageButton expand = ImageButton("MenuStart", items);
        expand.onClick.AddListener(quick.ActivateMenu);
        quick.menuStart = expand.gameObject;
        // This runs after every child is created, including the lock buttons, the hidden bar and
        // the link and expand buttons. Any child added after this line would keep the default
        // layer.
        OnUILayer(quick.transform); // the menu stands over the map
    }

    /// <summary>Registers a prefab that takes presses over the map (a prompt, a menu, a row a page or window fills) on the layer "UI", as OnUILayer does.</summary>
    public static void RegisterOnUILayer(string path, Func<GameObject> build)
    {
        // The wrapping lambda is what gets registered. Each time it runs, it builds the tree and
        // relayers all of it before returning the root.
        Resources.Register(path, () =>
        {
            GameObject g = build();
            OnUILayer(g.transform);
            return g;
        });
    }

    /// <summary>Puts a tree that stands over the map on the layer "UI", as the engine's UI prefabs are, so a press on it is not the map's (MapRaycast.CursorOnUI).</summary>
    internal static void OnUILayer(Transform root)
    {
        // Passing true includes inactive objects, and the result contains the root itself.
        // Children hidden at build time, such as a thumbnail or a hidden bar, are moved to "UI"
        // too.
        foreach (Transform ui in root.GetComponentsInChildren<Transform>(true))
            ui.gameObject.layer = LayerMask.NameToLayer("UI");
    }

    /// <summary>
    /// An image button whose Image on the same node is its target graphic.
    /// </summary>
    static DrasavoImageButton ImageButton(string name, Transform parent)
    {
        var b = Node(name, parent, typeof(Image), typeof(DrasavoImageButton)).GetComponent<DrasavoImageButton>();
        b.targetGraphic = b.GetComponent<Image>();
        return b;
    }

    /// <summary>
    /// The arrow image sits inside the given menu strip, and the clickable "CollapseMenuButton" is
    /// a child of the arrow that calls the given toggle.
    /// </summary>
    static ArkenUIImage CollapseArrow(Transform menu, UnityAction toggle)
    {
        var arrow = Node("CollapseArrow", menu, typeof(ArkenUIImage), typeof(TooltipTextObject)).GetComponent<ArkenUIImage>();
        Node("CollapseMenuButton", arrow.transform, typeof(Image), typeof(Button)).GetComponent<Button>().onClick.AddListener(toggle);
        return arrow;
    }

    /// <summary>
    /// The options are appended in the given order, so an option's position is the index
    /// onValueChanged reports. With no options given, the list added is empty.
    /// </summary>
    static ArkenDropdown Dropdown(string name, Transform parent, params string[] options)
    {
        ArkenDropdown d = LibraryViews.Dropdown(name, parent);
        d.AddOptions(new System.Collections.Generic.List<string>(options));
        return d;
    }

    /// <summary>
    /// A window's frame as the window prefabs share it: ArkenWindowUI with its header text and icon,
    /// resizer, fullscreen icon and one default and minimum size per UI size (0-3). Window views
    /// ("Prefabs/UI/Windows/&lt;name&gt;") add their content to it.
    /// </summary>
    public static GameObject Window(string name, string type)
    {
        // The frame root carries the background Image and ArkenWindowUI. The header, its buttons
        // and the resizer are built as children below.
        var g = Node(name, null, typeof(Image), typeof(ArkenWindowUI));
        // Only the root's layer is set here; children created afterwards keep the default layer,
        // since OnUILayer is not called on this tree.
        g.layer = LayerMask.NameToLayer("UI"); // the frame stands over the map: a press on the window is not the map's (MapRaycast.CursorOnUI)
        var w = g.GetComponent<ArkenWindowUI>();
        w.windowName = name;
        w.windowType = type;
        // Both lists are indexed by UI size 0 to 3, in the order of the UISize dropdown. At index
        // 2 (Large) a window opens at 800x600 and cannot shrink below 400x400.
        w.minSize = new System.Collections.Generic.List<Vector2> { new Vector2(200, 200), new Vector2(300, 300), new Vector2(400, 400), new Vector2(500, 500) };
        w.defaultSize = new System.Collections.Generic.List<Vector2> { new Vector2(400, 300), new Vector2(600, 450), new Vector2(800, 600), new Vector2(1000, 750) };
        // The header drags the window and a double click on it toggles fullscreen.
        var header = Node("Header", g.transform, typeof(DoubleClickWindowHeader), typeof(MovableUI));
        header.GetComponent<DoubleClickWindowHeader>().window = w;
        header.GetComponent<MovableUI>().baseTransform = g.transform;
        w.headerText = Text(header);
        w.headerIcon = Node("Icon", header.transform, typeof(ArkenUIRawImage)).GetComponent<ArkenUIRawImage>();
        w.fullscreenImage = Node("Fullscreen", header.transform, typeof(ArkenUIImage), typeof(TooltipTextObject)).GetComponent<ArkenUIImage>();
        // The fullscreen image is both the header button and the icon stored as fullscreenImage.
        // Minimise and Close follow as new header children with their own kinds.
        HeaderButton(w.fullscreenImage.gameObject, DrasavoWindowHeaderButton.WindowType.Maximise).onClick.AddListener(w.ToggleWindowFullScreen);
        HeaderButton(Node("Minimise", header.transform, typeof(ArkenUIImage)), DrasavoWindowHeaderButton.WindowType.Minimise).onClick.AddListener(w.Minimise);
        HeaderButton(Node("Close", header.transform, typeof(ArkenUIImage)), DrasavoWindowHeaderButton.WindowType.Close).onClick.AddListener(w.CloseWindow);
        // Dragging the link button drags a "WINDOW|<name>" link to drop elsewhere.
        var link = Node("Link", header.transform, typeof(ArkenUIImage));
        HeaderButton(link, DrasavoWindowHeaderButton.WindowType.Link);
        // The link button gets no click listener. Dragging it fires CreateLink through
        // DragEventHolder.
        link.AddComponent<DragEventHolder>().dragEvent = Event(w.CreateLink);
        // The corner handle is dragged (moving it resizes the window to it) and lights while hovered.
        w.resizer = Node("Resizer", g.transform, typeof(MovableUI), typeof(DragEventHolder), typeof(EventTrigger)).GetComponent<RectTransform>();
        w.resizerIcon = Node("ResizerIcon", w.resizer, typeof(ArkenUIImage)).GetComponent<ArkenUIImage>();
        var resize = w.resizer.GetComponent<DragEventHolder>();
        // UpdateSize runs on each drag event, and UpdateSizeComplete runs once when the drag ends.
        resize.dragEvent = Event(w.UpdateSize);
        resize.endDragEvent = Event(w.UpdateSizeComplete);
        var hover = w.resizer.GetComponent<EventTrigger>();
        // Entering the handle calls SetResizeCursor(true) and leaving it calls
        // SetResizeCursor(false).
        hover.triggers.Add(ResizeHover(EventTriggerType.PointerEnter, w, true));
        hover.triggers.Add(ResizeHover(EventTriggerType.PointerExit, w, false));
        return g;
    }

    /// <summary>A window header button: its image is its graphic, coloured by its kind.</summary>
    static DrasavoImageButton HeaderButton(GameObject g, DrasavoWindowHeaderButton.WindowType type)
    {
        // The button's target graphic is whatever Image component the node already carries.
        var b = g.AddComponent<DrasavoImageButton>();
        b.targetGraphic = g.GetComponent<Image>();
        g.AddComponent<DrasavoWindowHeaderButton>().myWindowType = type;
        return b;
    }

    static UnityEvent Event(UnityAction action)
    {
        // Wraps a single action in a new UnityEvent, for DragEventHolder fields that take an event
        // rather than a method.
        var e = new UnityEvent();
        e.AddListener(action);
        return e;
    }

    static EventTrigger.Entry ResizeHover(EventTriggerType type, ArkenWindowUI w, bool hovered)
    {
        // Each entry captures its own hovered value, so the enter and exit entries pass opposite
        // flags to the same window.
        var entry = new EventTrigger.Entry { eventID = type };
        entry.callback.AddListener(d => w.SetResizeCursor(hovered));
        return entry;
    }

    static GameObject Canvas(string name)
    {
        // The root gets a raycaster and PersistantObject in addition to the canvas and scaler.
        return Node(name, null, typeof(Canvas), typeof(FixedCanvasScaler), typeof(GraphicRaycaster), typeof(PersistantObject));
    }

    /// <summary>A text button: the label is its own graphic, on the same object.</summary>
    internal static TextButton TextButton(string name, Transform parent)
    {
        // The label is both the target graphic and the text component, so the button's colour
        // states act on the text itself.
        var g = Node(name, parent, typeof(DrasavoText), typeof(TextButton));
        var b = g.GetComponent<TextButton>();
        b.targetGraphic = b.textComponent = g.GetComponent<DrasavoText>();
        return b;
    }

    /// <summary>A slider as DrasavoSlider recolours it: its track is its graphic, with a fill and a handle image.</summary>
    internal static DrasavoSlider Slider(string name, Transform parent)
    {
        // The slider's own Image is its track and target graphic. Fill and Handle are bare Image
        // children whose RectTransforms the slider drives.
        var s = Node(name, parent, typeof(Image), typeof(DrasavoSlider)).GetComponent<DrasavoSlider>();
        s.targetGraphic = s.GetComponent<Image>();
        s.fillRect = Node("Fill", s.transform, typeof(Image)).GetComponent<RectTransform>();
        s.handleRect = Node("Handle", s.transform, typeof(Image)).GetComponent<RectTransform>();
        return s;
    }

    internal static DrasavoText Text(GameObject parent)
    {
        // Every Text child is named "Text", so a node holding more than one of them must tell them
        // apart by field, not by name.
        return Node("Text", parent.transform, typeof(DrasavoText)).GetComponent<DrasavoText>();
    }

    /// <summary>
    /// Builds a UI node: a GameObject with a RectTransform, optionally parented, with the given
    /// components added in order.
    /// </summary>
    internal static GameObject Node(string name, Transform parent, params Type[] components)
    {
        // Passing RectTransform to the constructor gives the node a RectTransform from the start
        // instead of a plain Transform.
        var g = new GameObject(name, typeof(RectTransform));
        // With a null parent the node stays at the scene root. Otherwise SetParent with false
        // keeps its local position, rotation and scale unchanged under the parent.
        if (parent != null)
            g.transform.SetParent(parent, false);
        // Components are added in the order listed, so a later component can find an earlier one
        // on the same node when it is added.
        foreach (Type t in components)
            g.AddComponent(t);
        return g;
    }
}
