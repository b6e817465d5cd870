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
        Resources.Register("Prefabs/UI/PopupCanvas", () => Canvas("PopupCanvas"));
        Resources.Register("Prefabs/UI/PopunderCanvas", () => Canvas("PopunderCanvas"));
        Resources.Register("Prefabs/UI/ArkenText", () => Node("ArkenText", null, typeof(DrasavoText)));
        Resources.Register("Prefabs/UI/DrasavoTextButton", () => TextButton("DrasavoTextButton", null).gameObject);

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
            p.textInput = Node("Input", g.transform, typeof(DrasavoInputField)).GetComponent<DrasavoInputField>();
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
            p.timeRemainingSlider = Node("TimeRemaining", g.transform, typeof(DrasavoSlider)).GetComponent<DrasavoSlider>();
            return g;
        });
        Resources.Register("Prefabs/UI/Prompts/SliderPrompt", () =>
        {
            var g = Node("SliderPrompt", null, typeof(SliderPrompt));
            var p = g.GetComponent<SliderPrompt>();
            p.promptText = Text(g);
            p.slider = Node("Slider", g.transform, typeof(DrasavoSlider)).GetComponent<DrasavoSlider>();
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
            p.progressBar = Node("Progress", g.transform, typeof(DrasavoSlider)).GetComponent<DrasavoSlider>();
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
            var g = Node("DraggedContent", null, typeof(CanvasGroup), typeof(DraggedContent));
            var d = g.GetComponent<DraggedContent>();
            d.myText = Text(g);
            d.typeText = Node("Type", g.transform, typeof(DrasavoText)).GetComponent<DrasavoText>();
            return g;
        });
        Resources.Register("Prefabs/UI/Windows/TaskbarWindowButton", () =>
        {
            var g = Node("TaskbarWindowButton", null, typeof(Image), typeof(TaskbarWindowButton));
            var b = g.GetComponent<TaskbarWindowButton>();
            b.windowIcon = Node("Icon", g.transform, typeof(RawImage)).GetComponent<RawImage>();
            b.closeBtn = Node("Close", g.transform, typeof(Button));
            return g;
        });
    }

    static GameObject Canvas(string name)
    {
        return Node(name, null, typeof(Canvas), typeof(FixedCanvasScaler), typeof(GraphicRaycaster), typeof(PersistantObject));
    }

    static TextButton TextButton(string name, Transform parent)
    {
        var g = Node(name, parent, typeof(Image), typeof(TextButton));
        var b = g.GetComponent<TextButton>();
        b.targetGraphic = g.GetComponent<Image>();
        b.textComponent = Text(g);
        return b;
    }

    static DrasavoText Text(GameObject parent)
    {
        return Node("Text", parent.transform, typeof(DrasavoText)).GetComponent<DrasavoText>();
    }

    static GameObject Node(string name, Transform parent, params Type[] components)
    {
        var g = new GameObject(name, typeof(RectTransform));
        if (parent != null)
            g.transform.SetParent(parent, false);
        foreach (Type t in components)
            g.AddComponent(t);
        return g;
    }
}
