using System;
using SixThreeZero.UI;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// The core part's prefabs: the canvases, the prompts PromptManager opens, tooltips, the dragged
/// content, the taskbar button and the plain text and button widgets.
/// </summary>
public static class CoreViews
{
    public static void Register()
    {
        // The language table (first line: the languages; then one key per line with its translations,
        // tab-separated). The keys are the English texts, so English alone needs no rows.
        Resources.Register("Languages/Localisation", () => new TextAsset("English\n"));
        Resources.Register("Prefabs/UI/PopupCanvas", () => Canvas("PopupCanvas"));
        Resources.Register("Prefabs/UI/PopunderCanvas", () => Canvas("PopunderCanvas"));
        // One display's canvas set: the display's UI canvas (raycaster), its popup and popunder
        // layers, the cover that hides the UI, the camera and the display's name.
        Resources.Register("Prefabs/UI/ExtendedCanvas", () =>
        {
            var g = Node("ExtendedCanvas", null, typeof(ExtendedCanvas));
            var e = g.GetComponent<ExtendedCanvas>();
            e.extendedCanvas = Node("Canvas", g.transform, typeof(Canvas), typeof(FixedCanvasScaler), typeof(GraphicRaycaster));
            e.popupCanvas = Node("PopupCanvas", g.transform, typeof(Canvas), typeof(FixedCanvasScaler));
            e.popunderCanvas = Node("PopunderCanvas", g.transform, typeof(Canvas), typeof(FixedCanvasScaler));
            e.hideUIImage = Node("HideUI", g.transform, typeof(Canvas), typeof(Image));
            e.extendedCam = new GameObject("Camera").AddComponent<Camera>();
            e.extendedCam.transform.SetParent(g.transform, false);
            e.displayName = Node("DisplayName", e.extendedCanvas.transform, typeof(DrasavoText)).GetComponent<DrasavoText>();
            return g;
        });
        Resources.Register("Prefabs/UI/ArkenText", () => Node("ArkenText", null, typeof(DrasavoText)));
        Resources.Register("Prefabs/UI/DrasavoTextButton", () => TextButton("DrasavoTextButton", null).gameObject);

        Resources.Register("Prefabs/UI/RightClickMenu", () =>
        {
            var g = Node("RightClickMenu", null, typeof(Image), typeof(RightClickMenu2));
            var m = g.GetComponent<RightClickMenu2>();
            m.myHeadingText = Text(g);
            m.buttonList = Node("Buttons", g.transform, typeof(VerticalLayoutGroup)).transform;
            return g;
        });
        Resources.Register("Prefabs/UI/RightClickButton", () =>
        {
            var b = TextButton("RightClickButton", null);
            var r = b.gameObject.AddComponent<RightClickButton2>();
            r.checkmark = Node("Checkmark", b.transform, typeof(Image));
            r.subOptionsButton = Node("SubOptions", b.transform, typeof(Image));
            return b.gameObject;
        });
        Resources.Register("Prefabs/UI/RightClickDivider", () => Node("RightClickDivider", null, typeof(Image)));
        Resources.Register("Prefabs/UI/DrasavoBarButton", () =>
            Node("DrasavoBarButton", null, typeof(ArkenUIRawImage), typeof(ArkenImageButton), typeof(TooltipTextObject), typeof(ArkenBarButton)));

        Resources.Register("Prefabs/UI/Prompts/AlertPrompt", () =>
        {
            var g = Node("AlertPrompt", null, typeof(AlertPrompt));
            g.GetComponent<AlertPrompt>().promptText = Text(g);
            return g;
        });
        Resources.Register("Prefabs/UI/Prompts/DontShowAgainAlertPrompt", () =>
        {
            var g = Node("DontShowAgainAlertPrompt", null, typeof(DontShowAgainAlertPrompt));
            var p = g.GetComponent<DontShowAgainAlertPrompt>();
            p.promptText = Text(g);
            p.dontShowAgainToggle = Node("DontShowAgain", g.transform, typeof(ArkenCheckbox)).GetComponent<ArkenCheckbox>();
            return g;
        });
        Resources.Register("Prefabs/UI/Prompts/InputPrompt", () =>
        {
            var g = Node("InputPrompt", null, typeof(TextEntryPrompt));
            var p = g.GetComponent<TextEntryPrompt>();
            p.promptText = Text(g);
            p.textInput = Node("Input", g.transform, typeof(Image), typeof(DrasavoInputField)).GetComponent<DrasavoInputField>();
            p.textInput.textComponent = Text(p.textInput.gameObject);
            p.confirmButton = TextButton("Confirm", g.transform);
            return g;
        });
        Resources.Register("Prefabs/UI/Prompts/ErrorPrompt", () =>
        {
            var g = Node("ErrorPrompt", null, typeof(ErrorPrompt));
            g.GetComponent<ErrorPrompt>().myText = Text(g);
            g.GetComponent<ErrorPrompt>().tellMeMoreBtn = TextButton("TellMeMore", g.transform);
            return g;
        });
        Resources.Register("Prefabs/UI/Prompts/YesNoPrompt", () =>
        {
            var g = Node("YesNoPrompt", null, typeof(YesNoPrompt));
            g.GetComponent<YesNoPrompt>().promptText = Text(g);
            return g;
        });
        Resources.Register("Prefabs/UI/Prompts/TempPrompt", () =>
        {
            var g = Node("TempPrompt", null, typeof(CanvasGroup), typeof(TempPromptObject));
            var p = g.GetComponent<TempPromptObject>();
            p.promptText = Text(g);
            p.g = g.GetComponent<CanvasGroup>();
            p.timeRemainingSlider = Slider("TimeRemaining", g.transform);
            return g;
        });
        Resources.Register("Prefabs/UI/Prompts/SliderPrompt", () =>
        {
            var g = Node("SliderPrompt", null, typeof(SliderPrompt));
            var p = g.GetComponent<SliderPrompt>();
            p.promptText = Text(g);
            p.slider = Slider("Slider", g.transform);
            p.sliderValue = Node("Value", g.transform, typeof(SliderUIValue)).GetComponent<SliderUIValue>();
            p.sliderValue.mySlider = p.slider;
            return g;
        });
        Resources.Register("Prefabs/UI/Prompts/ColourPrompt", () =>
        {
            var g = Node("ColourPrompt", null, typeof(UI_ColorPicker), typeof(AColorPicker));
            var p = g.GetComponent<AColorPicker>();
            p.picker = g.GetComponent<UI_ColorPicker>();
            p.presetHolder = Node("Presets", g.transform).transform;
            p.presetPrefab = Resources.Load<GameObject>("Prefabs/UI/Prompts/ColourPromptPreset");
            p.eyedropperButton = Node("Eyedropper", g.transform, typeof(Button));
            return g;
        });
        Resources.Register("Prefabs/UI/Prompts/ColourPromptPreset", () =>
        {
            var g = Node("ColourPromptPreset", null, typeof(Image), typeof(ColourPromptPreset));
            g.GetComponent<ColourPromptPreset>().i = g.GetComponent<Image>();
            return g;
        });
        Resources.Register("Prefabs/UI/LoadbarPrompt", () =>
        {
            var g = Node("LoadbarPrompt", null, typeof(LoadBarPrompt));
            var p = g.GetComponent<LoadBarPrompt>();
            p.titleText = Text(g);
            p.statusText = Node("Status", g.transform, typeof(DrasavoText)).GetComponent<DrasavoText>();
            p.progressBar = Slider("Progress", g.transform);
            return g;
        });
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
            var g = Node("DraggedContent", null, typeof(CanvasGroup), typeof(DrasavoUIImage), typeof(DraggedContent));
            var d = g.GetComponent<DraggedContent>();
            d.myText = Text(g);
            d.typeText = Node("Type", g.transform, typeof(DrasavoText)).GetComponent<DrasavoText>();
            return g;
        });
        Resources.Register("Prefabs/UI/Windows/TaskbarWindowButton", () =>
        {
            var g = Node("TaskbarWindowButton", null, typeof(DrasavoText), typeof(ArkenTextImageButton), typeof(TaskbarWindowButton));
            var button = g.GetComponent<ArkenTextImageButton>();
            button.targetGraphic = button.textComponent = g.GetComponent<DrasavoText>();
            button.extraImages = new System.Collections.Generic.List<Graphic>();
            button.backgroundImages = new System.Collections.Generic.List<Graphic>();
            button.otherImages = new System.Collections.Generic.List<Graphic>();
            var b = g.GetComponent<TaskbarWindowButton>();
            b.windowIcon = Node("Icon", g.transform, typeof(RawImage)).GetComponent<RawImage>();
            b.closeBtn = Node("Close", g.transform, typeof(Button));
            return g;
        });
    }

    /// <summary>
    /// A window's frame as the window prefabs share it: ArkenWindowUI with its header text and icon,
    /// resizer, fullscreen icon and one default and minimum size per UI size (0-3). Window views
    /// ("Prefabs/UI/Windows/&lt;name&gt;") add their content to it.
    /// </summary>
    public static GameObject Window(string name, string type)
    {
        var g = Node(name, null, typeof(Image), typeof(ArkenWindowUI));
        var w = g.GetComponent<ArkenWindowUI>();
        w.windowName = name;
        w.windowType = type;
        w.minSize = new System.Collections.Generic.List<Vector2> { new Vector2(200, 200), new Vector2(300, 300), new Vector2(400, 400), new Vector2(500, 500) };
        w.defaultSize = new System.Collections.Generic.List<Vector2> { new Vector2(400, 300), new Vector2(600, 450), new Vector2(800, 600), new Vector2(1000, 750) };
        var header = Node("Header", g.transform, typeof(DoubleClickWindowHeader));
        header.GetComponent<DoubleClickWindowHeader>().window = w;
        w.headerText = Text(header);
        w.headerIcon = Node("Icon", header.transform, typeof(ArkenUIRawImage)).GetComponent<ArkenUIRawImage>();
        w.fullscreenImage = Node("Fullscreen", header.transform, typeof(ArkenUIImage), typeof(TooltipTextObject)).GetComponent<ArkenUIImage>();
        w.resizer = Node("Resizer", g.transform).GetComponent<RectTransform>();
        w.resizerIcon = Node("ResizerIcon", w.resizer, typeof(ArkenUIImage)).GetComponent<ArkenUIImage>();
        return g;
    }

    static GameObject Canvas(string name)
    {
        return Node(name, null, typeof(Canvas), typeof(FixedCanvasScaler), typeof(GraphicRaycaster), typeof(PersistantObject));
    }

    /// <summary>A text button: the label is its own graphic, on the same object.</summary>
    internal static TextButton TextButton(string name, Transform parent)
    {
        var g = Node(name, parent, typeof(DrasavoText), typeof(TextButton));
        var b = g.GetComponent<TextButton>();
        b.targetGraphic = b.textComponent = g.GetComponent<DrasavoText>();
        return b;
    }

    /// <summary>A slider as DrasavoSlider recolours it: its track is its graphic, with a fill and a handle image.</summary>
    internal static DrasavoSlider Slider(string name, Transform parent)
    {
        var s = Node(name, parent, typeof(Image), typeof(DrasavoSlider)).GetComponent<DrasavoSlider>();
        s.targetGraphic = s.GetComponent<Image>();
        s.fillRect = Node("Fill", s.transform, typeof(Image)).GetComponent<RectTransform>();
        s.handleRect = Node("Handle", s.transform, typeof(Image)).GetComponent<RectTransform>();
        return s;
    }

    internal static DrasavoText Text(GameObject parent)
    {
        return Node("Text", parent.transform, typeof(DrasavoText)).GetComponent<DrasavoText>();
    }

    internal static GameObject Node(string name, Transform parent, params Type[] components)
    {
        var g = new GameObject(name, typeof(RectTransform));
        if (parent != null)
            g.transform.SetParent(parent, false);
        foreach (Type t in components)
            g.AddComponent(t);
        return g;
    }
}
