/*
 * Edits one numeric note default, chosen by the key in myVar, from either an input field or a
 * slider. Start shows the current value. Both SetNumber overloads truncate the new value to an
 * int, store it in NoteDefaultValues and save it to config under the same key.
 */
using UnityEngine;

public class DefaultNoteNumber : MonoBehaviour
{
    public string myVar;
    public float myNumber;

    // Start is called before the first frame update
    void Start()
    {

        // The hline thickness and text size keys need a DrasavoInputField on this object, and the
        // caret width key needs a DrasavoSlider.
        switch (myVar)
        {
            case "NoteHLineThickness":
                GetComponent<DrasavoInputField>().text = NoteDefaultValues._hLineDefaultThickness.ToString();
                break;
            case "NoteTextSize":
                GetComponent<DrasavoInputField>().text = NoteDefaultValues._textDefaultSize.ToString();
                break;
            case "CaretWidth":
                GetComponent<DrasavoSlider>().value = NoteDefaultValues._caretWidth;
                break;
            default:
                break;
        }
    }

    /// <summary>
    /// Text that is not numeric is ignored and leaves every value unchanged. Parsing uses the
    /// current culture. Values are truncated, so "3.7" becomes 3.
    /// </summary>
    public void SetNumber(string s)
    {
        float n;
        if (!float.TryParse(s, out n))
        {
            return;
        }
        myNumber = n;

        switch (myVar)
        {
            case "NoteHLineThickness":
                NoteDefaultValues._hLineDefaultThickness = (int)n;
                break;
            case "NoteTextSize":
                NoteDefaultValues._textDefaultSize = (int)n;
                break;
            case "CaretWidth":
                NoteDefaultValues._caretWidth = (int)myNumber;
                break;
            default:
                break;
        }

        // Saved as an int even though myNumber is a float.
        ConfigFileManager.SetConfigVariable(myVar, (int)myNumber);
    }

    /// <summary>
    /// Slider overload. The value is truncated before it is stored, so 2.9 becomes 2 and myNumber
    /// keeps that truncated value.
    /// </summary>
    public void SetNumber(float s)
    {
        myNumber = (int)s;
        switch (myVar)
        {
            case "NoteHLineThickness":
                NoteDefaultValues._hLineDefaultThickness = (int)myNumber;
                break;
            case "NoteTextSize":
                NoteDefaultValues._textDefaultSize = (int)myNumber;
                break;
            case "CaretWidth":
                NoteDefaultValues._caretWidth = (int)myNumber;
                break;
            default:
                break;
        }

        ConfigFileManager.SetConfigVariable(myVar, (int)myNumber);
    }
}
