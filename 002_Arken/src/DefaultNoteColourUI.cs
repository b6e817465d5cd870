/*
 * Edits one of the default note colours in NoteDefaultValues through a DrasavoColourSelector,
 * choosing which colour by the string in myVar. Start reads the current default and applies it
 * through SetColour. SetColour updates the selector, writes the static default and saves the
 * config value. SelectNewColour opens the selector with SetColour as its callback. OnDestroy saves
 * the colour again and refreshes the UI so the new defaults show up elsewhere.
 */
using TMPro;
using UnityEngine;

public class DefaultNoteColourUI : MonoBehaviour
{
    /// <summary>
    /// Chooses which NoteDefaultValues colour this control edits. It is also used as the config key
    /// name.
    /// </summary>
    public string myVar;
    /// <summary>
    /// The last colour applied. It is the starting colour handed to the selector and the value
    /// saved in OnDestroy.
    /// </summary>
    private Color myColour;

    /// <summary>
    /// Pushes the stored default through SetColour, so the selector shows it and the config is
    /// written at startup as well.
    /// </summary>
    private void Start()
    {
        switch (myVar)
        {
            case "NoteCategoryColour":
                SetColour(NoteDefaultValues._categoryDefaultColor);
                break;
            case "NoteTextColour":
                SetColour(NoteDefaultValues._textDefaultColor);
                break;
            case "NoteTextFieldColour":
                SetColour(NoteDefaultValues._fieldDefaultColor);
                break;
            case "NoteTextHeadingColour":
                SetColour(NoteDefaultValues._textFieldHeadingDefaultColor);
                break;
            case "NoteMediaFrameColour":
                SetColour(NoteDefaultValues._mediaFrameDefaultColor);
                break;
            case "NoteLinkColour":
                SetColour(NoteDefaultValues._linkDefaultColor);
                break;
            case "NoteHLineColour":
                SetColour(NoteDefaultValues._hLineDefaultColor);
                break;
            case "NoteStatBlockNameColour":
            case "NoteStatBlockFieldNameColour":
                SetColour(NoteDefaultValues._statBlockFieldDefaultNameColour);
                break;
            case "NoteStatBlockFrameColour":
            case "NoteStatBlockFieldFrameColour":
                SetColour(NoteDefaultValues._statBlockFieldDefaultFrameColour);
                break;
            case "NoteStatFieldNameColour":
                SetColour(NoteDefaultValues._statFieldDefaultNameColor);
                break;
            case "NoteStatFieldFrameColour":
                SetColour(NoteDefaultValues._statFieldDefaultFrameColor);
                break;
            case "NoteStatFieldCurrentValueColour":
                SetColour(NoteDefaultValues._statFieldCurrentValueDefaultColor);
                break;
            case "NoteStatFieldAltValueColour":
                SetColour(NoteDefaultValues._statFieldMaxValueValueDefaultColor);
                break;
            case "NoteSizeFieldHeadingColour":
                SetColour(NoteDefaultValues._sizeFieldHeadingDefaultColor);
                break;
            case "NoteVisionFieldHeadingColour":
                SetColour(NoteDefaultValues._visionFieldHeadingDefaultColor);
                break;
            default:
                break;
        }
    }

    /// <summary>
    /// Used both at startup and as the selector's callback, so every change is applied and saved
    /// immediately.
    /// </summary>
    private void SetColour(Color c)
    {
        myColour = c;
        DrasavoColourSelector colourSelector = GetComponent<DrasavoColourSelector>();
        // Looks for the selector on this object first, then on its children. If neither has one,
        // the next call throws.
        if (colourSelector == null)
        {
            colourSelector = GetComponentInChildren<DrasavoColourSelector>();
        }
        colourSelector.ExternalSetColour(c);
        switch (myVar)
        {
            case "NoteCategoryColour":
                NoteDefaultValues._categoryDefaultColor = c;
                break;
            case "NoteTextColour":
                NoteDefaultValues._textDefaultColor = c;
                break;
            case "NoteTextFieldColour":
                NoteDefaultValues._fieldDefaultColor = c;
                break;
            case "NoteTextHeadingColour":
                NoteDefaultValues._textFieldHeadingDefaultColor = c;
                break;
            case "NoteMediaFrameColour":
                NoteDefaultValues._mediaFrameDefaultColor = c;
                break;
            case "NoteLinkColour":
                NoteDefaultValues._linkDefaultColor = c;
                break;
            case "NoteHLineColour":
                NoteDefaultValues._hLineDefaultColor = c;
                break;
            case "NoteStatBlockFieldNameColour":
                NoteDefaultValues._statBlockFieldDefaultNameColour = c;
                break;
            case "NoteStatBlockFieldFrameColour":
                NoteDefaultValues._statBlockFieldDefaultFrameColour = c;
                break;
            case "NoteStatFieldNameColour":
                NoteDefaultValues._statFieldDefaultNameColor = c;
                break;
            case "NoteStatFieldFrameColour":
                NoteDefaultValues._statFieldDefaultFrameColor = c;
                break;
            case "NoteStatFieldCurrentValueColour":
                NoteDefaultValues._statFieldCurrentValueDefaultColor = c;
                break;
            case "NoteStatFieldAltValueColour":
                NoteDefaultValues._statFieldMaxValueValueDefaultColor = c;
                break;
            case "NoteSizeFieldHeadingColour":
                NoteDefaultValues._sizeFieldHeadingDefaultColor = c;
                break;
            case "NoteVisionFieldHeadingColour":
                NoteDefaultValues._visionFieldHeadingDefaultColor = c;
                break;
        }
        ConfigFileManager.SetConfigVariable(myVar, myColour);
    }

    /// <summary>
    /// Saves once more on teardown, then refreshes the UI so elements built from the defaults pick
    /// up the change.
    /// </summary>
    private void OnDestroy()
    {
        ConfigFileManager.SetConfigVariable(myVar, myColour);
        UISettings.RefreshUI();
    }

    public void SelectNewColour()
    {
        DrasavoColourSelector colourSelector = GetComponent<DrasavoColourSelector>();
        if (colourSelector == null)
        {
            colourSelector = GetComponentInChildren<DrasavoColourSelector>();
        }
        // Passes SetColour as the callback and the current colour for both colour arguments.
        colourSelector.SelectColour(SetColour, myColour, myColour);
    }
}
