/*
 * Holds the UI's colours, opacities, text sizes and option flags as static fields. LoadSettings
 * reads each one from ConfigFileManager with a default, puts back five base colours whose stored
 * alpha is zero, applies the saved UI size, overwrites NoteDefaultValues from config and
 * subscribes to hotkeys. SetUISize turns a size step into a percentage, rescales the text sizes
 * from that percentage, saves the step and raises OnUISizeChanged. RefreshUIColour raises
 * OnRefreshUIColour for listeners to pick up changed colours. Until LoadSettings runs, the fields
 * hold their initialiser values.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class UISettings
{
    public static void LoadSettings()
    {
        // Defaults are cast to Color so the lookup is made with a Color value; assigning the
        // result to the Color32 field converts it back.
        UILightColor = ConfigFileManager.GetVariable("UILightColor", (Color)new Color32(163, 164, 164, 255));
        UIHighlightColor = ConfigFileManager.GetVariable("UIHighlightColor", (Color)new Color32(255, 255, 255, 255));
        UISelectedColor = ConfigFileManager.GetVariable("UISelectedColor", (Color)new Color32(0, 120, 255, 255));
        UIDarkColor = ConfigFileManager.GetVariable("UIDarkColor", (Color)new Color32(90, 90, 90, 255));
        UIBackgroundColor = ConfigFileManager.GetVariable("UIBackgroundColor", (Color)new Color32(25, 25, 25, 255));
        UIT1BGColor = ConfigFileManager.GetVariable("UIT1BGColor", (Color)new Color32(0, 0, 0, 255));
        // The stored number is narrowed by the byte cast, so values outside 0 to 255 do not keep
        // their meaning; in an unchecked context 300 becomes 44.
        UIT1BGOpacity = (byte)ConfigFileManager.GetVariable("UIT1BGOpacity", 235);
        UIT2BGColor = ConfigFileManager.GetVariable("UIT2BGColor", (Color)new Color32(0, 0, 0, 255));
        UIT2BGOpacity = (byte)ConfigFileManager.GetVariable("UIT2BGOpacity", 235);
        UIT3BGColor = ConfigFileManager.GetVariable("UIT3BGColor", (Color)new Color32(0, 0, 0, 255));
        UIT3BGOpacity = (byte)ConfigFileManager.GetVariable("UIT3BGOpacity", 235);
        UIDividerColor = ConfigFileManager.GetVariable("UIDividerColor", (Color)new Color32(50, 50, 50, 240));
        UISelectionBoxBGColor = ConfigFileManager.GetVariable("UISelectionBoxBGColor", (Color)new Color32(0, 0, 0, 255));
        UISelectionBoxBGOpacity = (byte)ConfigFileManager.GetVariable("UISelectionBoxBGOpacity", 235);
        UIArkenbarBGColor = ConfigFileManager.GetVariable("UIArkenbarBGColor", (Color)new Color32(0, 0, 0, 255));
        UIArkenbarBGOpacity = (byte)ConfigFileManager.GetVariable("UIArkenbarBGOpacity", 235);
        UITaskbarBGColor = ConfigFileManager.GetVariable("UITaskbarBGColor", (Color)new Color32(0, 0, 0, 255));
        UITaskbarBGOpacity = (byte)ConfigFileManager.GetVariable("UITaskbarBGOpacity", 235);
        UIContentSelectorBGColor = ConfigFileManager.GetVariable("UIContentSelectorBGColor", (Color)new Color32(0, 0, 0, 240));
        // This default comes from the matching reset field rather than a literal.
        UIContentLibraryBGColor = ConfigFileManager.GetVariable("UIContentLibraryBGColor", (Color)UIContentLibraryBGColorReset);

        //reset weird states that cause issues
        if (UILightColor.a == 0) { UILightColor = new Color32(163, 164, 164, 255); }
        // Each of these five base colours goes back to its default when its alpha reads 0; the
        // tier, bar, selector, library and divider colours are not checked.
        if (UIHighlightColor.a == 0) { UIHighlightColor = new Color32(255, 255, 255, 255); }
        if (UISelectedColor.a == 0) { UISelectedColor = new Color32(0, 120, 255, 255); }
        if (UIDarkColor.a == 0) { UIDarkColor = new Color32(90, 90, 90, 255); }
        if (UIBackgroundColor.a == 0) { UIBackgroundColor = new Color32(25, 25, 25, 255); }

        //settings
        textSizeLarge = ConfigFileManager.GetVariable("TextSizeLarge", 72);
        textSizeMedium = ConfigFileManager.GetVariable("TextSizeMedium", 60);
        textSizeSmall = ConfigFileManager.GetVariable("TextSizeSmall", 48);
        // The saved size step is read here and applied by the SetUISize call below.
        UISize = ConfigFileManager.GetVariable("UISize", 1);
        dyslexicFont = ConfigFileManager.GetVariable("DyslexicFont", false);
        singleClickToOpen = ConfigFileManager.GetVariable("SingleClickOpen", false);
        selectionFadeEffect = ConfigFileManager.GetVariable("SelectionFadeEffect", true);
        // SetUISize recomputes all text sizes from fixed bases, replacing the three just read, and
        // it also writes UISize back to config and raises OnUISizeChanged.
        SetUISize(UISize);

        //note default values
        NoteDefaultValues._categoryDefaultColor = ConfigFileManager.GetVariable("NoteCategoryColour", NoteDefaultValues._categoryDefaultColor);
        // Each note default passes its current value as the fallback value for the lookup.
        NoteDefaultValues._textDefaultColor = ConfigFileManager.GetVariable("NoteTextColour", NoteDefaultValues._textDefaultColor);
        NoteDefaultValues._textDefaultSize = ConfigFileManager.GetVariable("NoteTextSize", NoteDefaultValues._textDefaultSize);
        NoteDefaultValues._textFieldHeadingDefaultColor = ConfigFileManager.GetVariable("NoteTextHeadingColour", NoteDefaultValues._textFieldHeadingDefaultColor);

        NoteDefaultValues._caretWidth = ConfigFileManager.GetVariable("NoteTextCaretWidth", NoteDefaultValues._caretWidth);

        NoteDefaultValues._fieldDefaultColor = ConfigFileManager.GetVariable("NoteTextFieldColour", NoteDefaultValues._fieldDefaultColor);
        NoteDefaultValues._mediaFrameDefaultColor = ConfigFileManager.GetVariable("NoteMediaFrameColour", NoteDefaultValues._mediaFrameDefaultColor);
        NoteDefaultValues._linkDefaultColor = ConfigFileManager.GetVariable("NoteLinkColour", NoteDefaultValues._linkDefaultColor);
        NoteDefaultValues._hLineDefaultColor = ConfigFileManager.GetVariable("NoteHLineColour", NoteDefaultValues._hLineDefaultColor);

        NoteDefaultValues._hLineDefaultThickness = ConfigFileManager.GetVariable("NoteHLineThickness", NoteDefaultValues._hLineDefaultThickness);

        NoteDefaultValues._statBlockFieldDefaultNameColour = ConfigFileManager.GetVariable("NoteStatBlockFieldNameColour", NoteDefaultValues._statBlockFieldDefaultNameColour);
        NoteDefaultValues._statBlockFieldDefaultFrameColour = ConfigFileManager.GetVariable("NoteStatBlockFieldFrameColour", NoteDefaultValues._statBlockFieldDefaultFrameColour);

        NoteDefaultValues._statFieldDefaultNameColor = ConfigFileManager.GetVariable("NoteStatFieldNameColour", NoteDefaultValues._statFieldDefaultNameColor);
        NoteDefaultValues._statFieldDefaultFrameColor = ConfigFileManager.GetVariable("NoteStatFieldFrameColour", NoteDefaultValues._statFieldDefaultFrameColor);
        NoteDefaultValues._statFieldCurrentValueDefaultColor = ConfigFileManager.GetVariable("NoteStatFieldCurrentValueColour", NoteDefaultValues._statFieldCurrentValueDefaultColor);
        NoteDefaultValues._statFieldMaxValueValueDefaultColor = ConfigFileManager.GetVariable("NoteStatFieldAltValueColour", NoteDefaultValues._statFieldMaxValueValueDefaultColor);

        NoteDefaultValues._visionFieldHeadingDefaultColor = ConfigFileManager.GetVariable("NoteVisionFieldHeadingColour", NoteDefaultValues._visionFieldHeadingDefaultColor);
        NoteDefaultValues._sizeFieldHeadingDefaultColor = ConfigFileManager.GetVariable("NoteSizeFieldHeadingColour", NoteDefaultValues._sizeFieldHeadingDefaultColor);

        //take note of hotkeys
        InputManager.OnHotkeyPressed += ProcessHotkey;
    }

    /// <summary>
    /// Copies of the default colours kept apart from the live fields below;
    /// UIContentLibraryBGColorReset also serves as that colour's fallback in LoadSettings.
    /// </summary>
    public static Color32 UILightColorReset = new Color32(163, 164, 164, 255);
    public static Color32 UIHighlightColorReset = new Color32(255, 255, 255, 255);
    public static Color32 UISelectedColorReset = new Color32(0, 120, 255, 255);
    public static Color32 UIDarkColorReset = new Color32(90, 90, 90, 255);
    public static Color32 UIBackgroundColorReset = new Color32(25, 25, 25, 255);
    public static Color32 UIT1BGColorReset = new Color32(0, 0, 0, 255);
    public static Color32 UIT2BGColorReset = new Color32(0, 0, 0, 255);
    public static Color32 UIT3BGColorReset = new Color32(0, 0, 0, 255);
    public static Color32 UIArkenbarBGColorReset = new Color32(0, 0, 0, 255);
    public static Color32 UITaskbarBGColorReset = new Color32(0, 0, 0, 255);
    public static Color32 UISelectionBoxBGColorReset = new Color32(0, 0, 0, 255);
    public static Color32 UIContentSelectorBGColorReset = new Color32(0, 0, 0, 240);
    public static Color32 UIContentLibraryBGColorReset = new Color32(0, 0, 0, 255);
    public static Color32 UIDividerColorReset = new Color32(50, 50, 50, 240);

    /// <summary>
    /// Live values read by the UI; the initialisers match the defaults, so they are usable before
    /// LoadSettings.
    /// </summary>
    public static Color32 UILightColor = new Color32(163, 164, 164, 255);
    public static Color32 UIHighlightColor = new Color32(255, 255, 255, 255);
    public static Color32 UISelectedColor = new Color32(0, 120, 255, 255);
    public static Color32 UIDarkColor = new Color32(90, 90, 90, 255);

    public static Color32 UIBackgroundColor = new Color32(25, 25, 25, 255);
    public static Color32 UIT1BGColor = new Color32(0, 0, 0, 255);
    /// <summary>
    /// Opacities are kept as separate bytes, while the matching colours carry their own alpha of
    /// 255.
    /// </summary>
    public static byte UIT1BGOpacity = 235;
    public static Color32 UIT2BGColor = new Color32(0, 0, 0, 255);
    public static byte UIT2BGOpacity = 235;
    public static Color32 UIT3BGColor = new Color32(0, 0, 0, 255);
    public static byte UIT3BGOpacity = 235;

    public static Color32 UISelectionBoxBGColor = new Color32(0, 0, 0, 255);
    public static byte UISelectionBoxBGOpacity = 235;
    public static Color32 UIArkenbarBGColor = new Color32(0, 0, 0, 255);
    public static byte UIArkenbarBGOpacity = 235;
    public static Color32 UITaskbarBGColor = new Color32(0, 0, 0, 255);
    public static byte UITaskbarBGOpacity = 235;
    public static Color32 UIContentSelectorBGColor = new Color32(0, 0, 0, 240);
    public static Color32 UIContentLibraryBGColor = new Color32(0, 0, 0, 255);
    public static Color32 UIDividerColor = new Color32(50, 50, 50, 240);

    public static Color32 DrasavoGreen = new Color32(38, 141, 79, 255);
    public static Color32 DrasavoRed = new Color32(200, 31, 16, 255);
    /// <summary>
    /// These return the Drasavo fields, so changing DrasavoGreen or DrasavoRed changes them too.
    /// </summary>
    public static Color32 ArkenGreen { get { return DrasavoGreen; } }
    public static Color32 ArkenRed { get { return DrasavoRed; } }
    public static Color32 DrasavoYellow = new Color32(255, 255, 0, 255);

    public static Color32 DrasavoWindowCloseBtn = new Color32(255, 121, 96, 255);
    public static Color32 DrasavoWindowMaximiseBtn = new Color32(83, 177, 92, 255);
    public static Color32 DrasavoWindowMinimiseBtn = new Color32(153, 198, 255, 255);
    public static Color32 DrasavoWindowLinkBtn = new Color32(245, 246, 151, 255);

    /// <summary>
    /// Starting values only; SetTextSize replaces them, and for the folder size it scales from 250,
    /// not 200, so step 1 gives 166.
    /// </summary>
    public static int textSizeFolder = 200;
    public static int textSizeLarge = 72;
    public static int textSizeMedium = 60;
    public static int textSizeSmall = 48;
    public static int textSizeVerySmall = 32;
    public static int textSizeTiny = 24;

    /// <summary>
    /// UISize is the step that SetUISize maps to a percentage; UIPercentage is derived from it and
    /// is not read from config.
    /// </summary>
    public static int UISize = 1;
    public static float UIPercentage = 1f;

    public static bool dyslexicFont = false;
    public static bool singleClickToOpen = false;
    public static bool selectionFadeEffect = true;

    public static event FloatEvent OnUISizeChanged;
    public static event VoidEvent OnRefreshUIColour;
    public static event VoidEvent OnRefreshText;

    /// <summary>
    /// Hotkeys are matched by exact name, and the step is clamped to 0..3; at 3, scale up still
    /// calls SetUISize(3), which saves again and raises the event.
    /// </summary>
    static void ProcessHotkey(string hotkey)
    {
        if (hotkey == "UI scale up")
        {
            SetUISize(Mathf.Clamp(UISize + 1, 0, 3));
        }
        else if (hotkey == "UI scale down")
        {
            SetUISize(Mathf.Clamp(UISize - 1, 0, 3));
        }
    }

    /// <summary>
    /// Steps map to 75, 100, 125 or 150 over a base of 150, giving 0.5, 0.667, 0.833 or 1.0; any
    /// other value gives 1.0, though UISize still stores it as passed.
    /// </summary>
    public static void SetUISize(int size)
    {
        UISettings.UISize = size;

        float baseSize = 150;
        float newSize;

        switch (UISize)
        {
            case 0:
                newSize = 75;
                break;
            case 1:
                newSize = 100;
                break;
            case 2:
                newSize = 125;
                break;
            case 3:
                newSize = 150;
                break;
            default:
                newSize = 150;
                break;
        }

        // At step 1, 100 / 150 is about 0.667, so textSizeLarge becomes 48 and textSizeMedium
        // becomes 40.
        float percent = newSize / baseSize;

        UIPercentage = percent;
        // Copies the percentage into TMP_UISettingsMirror, so code reading that class sees the
        // same value.
        TMP_UISettingsMirror.UIPercentage = UIPercentage;

        SetTextSize(percent);

        // The step is saved, not the percentage, so the next load maps it again through the switch
        // above.
        ConfigFileManager.SetConfigVariable("UISize", size);
        RefreshUI();
    }

    static void SetTextSize(float size)
    {
        // FloorToInt rounds fractional sizes down: 32 times 0.667 gives 21.
        textSizeFolder = Mathf.FloorToInt(250 * size);
        textSizeLarge = Mathf.FloorToInt(72 * size);
        textSizeMedium = Mathf.FloorToInt(60 * size);
        textSizeSmall = Mathf.FloorToInt(48 * size);
        textSizeVerySmall = Mathf.FloorToInt(32 * size);
        textSizeTiny = Mathf.FloorToInt(24 * size);
    }

    public static void RefreshUI()
    {
        // Raises the size event with the stored percentage without recomputing it; the null check
        // covers the case of no subscribers.
        if (OnUISizeChanged != null) { OnUISizeChanged(UISettings.UIPercentage); }
    }

    public static void RefreshUIColour()
    {
        // Nothing in LoadSettings raises this event, so colour listeners update only when this
        // method is called.
        if (OnRefreshUIColour != null) { OnRefreshUIColour(); }
    }

}
