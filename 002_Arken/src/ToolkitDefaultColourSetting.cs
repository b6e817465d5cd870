/*
 * Ties one colour swatch button to the UISettings colour named by myVar. On start it reads that
 * colour and its reset value, then runs the colour through SetColour. SetColour paints the button,
 * writes the colour back to UISettings, refreshes the UI colours and saves the colour to config.
 * SelectNewColour hands SetColour to the colour selector as its callback, together with the
 * current and reset colours, so colours the selector returns take the same path. The colour is
 * saved once more when the object is destroyed.
 */
using UnityEngine;
using UnityEngine.UI;

public class ToolkitDefaultColourSetting : MonoBehaviour
{
    /// <summary>
    /// Must match one of the case labels exactly. The same string is the config key under which the
    /// colour is saved.
    /// </summary>
    public string myVar;

    /// <summary>
    /// The colour currently shown and saved. Only SetColour assigns it.
    /// </summary>
    Color myColour;
    /// <summary>
    /// The value given to the colour selector for resetting, taken from the matching ...Reset
    /// field.
    /// </summary>
    Color resetColor;

    // Start is called before the first frame update
    void Start()
    { 
        // A name with no matching case skips SetColour, so the button is not painted at start.
        switch (myVar)
        {
            case "UIDarkColor":
                SetColour(UISettings.UIDarkColor);
                resetColor = UISettings.UIDarkColorReset;
                break;
            case "UILightColor":
                SetColour(UISettings.UILightColor);
                resetColor = UISettings.UILightColorReset;
                break;
            case "UIHighlightColor":
                SetColour(UISettings.UIHighlightColor);
                resetColor = UISettings.UIHighlightColorReset;
                break;
            case "UISelectedColor":
                SetColour(UISettings.UISelectedColor);
                resetColor = UISettings.UISelectedColorReset;
                break;
            case "UIT1BGColor":
                SetColour(UISettings.UIT1BGColor);
                resetColor = UISettings.UIT1BGColorReset;
                break;
            case "UIT2BGColor":
                 SetColour(UISettings.UIT2BGColor);
                resetColor = UISettings.UIT2BGColorReset;
                break;
            case "UIT3BGColor":
                 SetColour(UISettings.UIT3BGColor);
                resetColor = UISettings.UIT3BGColorReset;
                break;
            case "UIDividerColor":
                 SetColour(UISettings.UIDividerColor);
                resetColor = UISettings.UIDividerColorReset;
                break;
            case "UIArkenbarBGColor":
                 SetColour(UISettings.UIArkenbarBGColor);
                resetColor = UISettings.UIArkenbarBGColorReset;
                break;
            case "UITaskbarBGColor":
                SetColour(UISettings.UITaskbarBGColor);
                resetColor = UISettings.UITaskbarBGColorReset;
                break;
            case "UISelectionBoxBGColor":
                SetColour(UISettings.UISelectionBoxBGColor);
                resetColor = UISettings.UISelectionBoxBGColorReset;
                break;
            case "UIContentSelectorBGColor":
                SetColour(UISettings.UIContentSelectorBGColor);
                resetColor = UISettings.UIContentSelectorBGColorReset;
                break;
            case "UIContentLibraryBGColor":
                SetColour(UISettings.UIContentLibraryBGColor);
                resetColor = UISettings.UIContentLibraryBGColorReset;
                break;
        }
    }

    /// <summary>
    /// Used both at startup and as the selector callback. At startup it writes back the value just
    /// read, so each start re-saves the colour and refreshes the UI colours.
    /// </summary>
    void SetColour(Color c)
    {
        myColour = c;
        GetComponent<DrasavoImageButton>().SetDefaultColour(c);
        // Each case writes the new colour to its UISettings field before calling RefreshUIColour,
        // so the refresh already sees the new value.
        switch(myVar)
        {
            case "UIDarkColor":
                UISettings.UIDarkColor = c;
                UISettings.RefreshUIColour();
                break;
            case "UILightColor":
                UISettings.UILightColor = c;
                UISettings.RefreshUIColour();
                break;
            case "UIHighlightColor":
                UISettings.UIHighlightColor = c;
                UISettings.RefreshUIColour();
                break;
            case "UISelectedColor":
                UISettings.UISelectedColor = c;
                UISettings.RefreshUIColour();
                break;
            case "UIT1BGColor":
                UISettings.UIT1BGColor = c;
                UISettings.RefreshUIColour();
                break;
            case "UIT2BGColor":
                UISettings.UIT2BGColor = c;
                UISettings.RefreshUIColour();
                break;
            case "UIT3BGColor":
                UISettings.UIT3BGColor = c;
                UISettings.RefreshUIColour();
                break;
            case "UIDividerColor":
                UISettings.UIDividerColor = c;
                UISettings.RefreshUIColour();
                break;
           case "UIArkenbarBGColor":
                UISettings.UIArkenbarBGColor = c;
                UISettings.RefreshUIColour();
                break;
            case "UITaskbarBGColor":
                UISettings.UITaskbarBGColor = c;
                UISettings.RefreshUIColour();
                break;          
            case "UISelectionBoxBGColor":
                UISettings.UISelectionBoxBGColor = c;
                UISettings.RefreshUIColour();
                break;
            case "UIContentSelectorBGColor":
                UISettings.UIContentSelectorBGColor = c;
                UISettings.RefreshUIColour();
                break;
            case "UIContentLibraryBGColor":
                UISettings.UIContentLibraryBGColor = c;
                UISettings.RefreshUIColour();
                break;
        }
        // Saving here, after the switch, persists each change as soon as it arrives rather than
        // only on destroy.
        ConfigFileManager.SetConfigVariable(myVar, myColour);
        GetComponent<DrasavoImageButton>().RefreshButton();
    }

    void OnDestroy()
    {
        // Saves the last colour again when the object is destroyed.
        ConfigFileManager.SetConfigVariable(myVar, myColour);
    }

    public void SelectNewColour()
    {
        // Passes SetColour as the callback, along with the current colour and the reset colour.
        GetComponent<DrasavoColourSelector>().SelectColour(SetColour, myColour, resetColor);
    }
}
