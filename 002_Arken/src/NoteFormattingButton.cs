/*
 * Formatting toolbar button for a note window; fontSetting decides which format each instance
 * controls. All buttons share a static selectedInput, the text field being edited. SetInput
 * updates it and fires OnInputChanged so every button recolours itself to show whether the current
 * selection carries its tag. Actions apply tags to the selection through the input's methods, then
 * select the field again and restore its highlight or reactivate it. Colour and size values arrive
 * through PromptManager callbacks, and size changes fire a private static event that refreshes
 * Size buttons' labels. Subscriptions made in Start are removed in OnDestroy.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using UnityEngine.EventSystems;

public class NoteFormattingButton : MonoBehaviour, IPointerEnterHandler, IPointerExitHandler {
    public ArkenTextCharacter.FontSettings fontSetting;
    /// <summary>
    /// Shared by every instance; while null, most actions return without doing anything.
    /// </summary>
    public static TextStringInputField selectedInput = null;
    /// <summary>
    /// Records which input was selected when a prompt opened, so SetTextSize can ignore a result
    /// after the selection has moved to another field.
    /// </summary>
    private TextStringInputField inputWhenPromptOpened = null;
    public Graphic myImg;
    public ArkenText buttonText;
    public Image colourImg = null;
    public StandaloneNoteWindow noteWindow;
    public static event BoolEvent OnInputChanged;
    /// <summary>
    /// Raised after size changes; only buttons whose fontSetting is Size subscribe in Start.
    /// </summary>
    private static event VoidEvent OnInternalTextSizeChanged;

    /// <summary>
    /// sameInput is true when the already selected field is set again. Color buttons use it to keep
    /// the current colour rather than reset it to the default.
    /// </summary>
    public static void SetInput(TextStringInputField i) {
        bool sameInput = selectedInput == i;
        selectedInput = i;

        if(OnInputChanged != null) {
            OnInputChanged(sameInput);
        }
    }

    void Start() {
        OnInputChanged += InputChanged;
        NoteDefaultValues.OnTextStateRefreshed += RefreshState;

        if (colourImg != null) {
            colourImg.color = NoteDefaultValues._textDefaultColor;
        }

        if(fontSetting == ArkenTextCharacter.FontSettings.Size) {
            buttonText.Text = NoteDefaultValues._currentTextSize.ToString();
            OnInternalTextSizeChanged += ShowTextSize;
        }
    }

    /// <summary>
    /// Bold, Italics, Underline and StrikeThrough buttons show the selected colour when the
    /// matching global state flag is on and the light colour otherwise; Color and Size buttons
    /// refresh their swatch or label.
    /// </summary>
    private void RefreshState() {
        switch (fontSetting) {
            case ArkenTextCharacter.FontSettings.Bold:
                myImg.color = NoteDefaultValues._currentBoldState ? UISettings.UISelectedColor : UISettings.UILightColor;
                break;
            case ArkenTextCharacter.FontSettings.Italics:
                myImg.color = NoteDefaultValues._currentItalicState ? UISettings.UISelectedColor : UISettings.UILightColor;
                break;
            case ArkenTextCharacter.FontSettings.Underline:
                myImg.color = NoteDefaultValues._currentUnderlineState ? UISettings.UISelectedColor : UISettings.UILightColor;
                break;
            case ArkenTextCharacter.FontSettings.StrikeThrough:
                myImg.color = NoteDefaultValues._currentStrikethroughState ? UISettings.UISelectedColor : UISettings.UILightColor;
                break;
        }

        if (fontSetting == ArkenTextCharacter.FontSettings.Color) {
            colourImg.color = NoteDefaultValues.CurrentTextColour;
        }

        if (fontSetting == ArkenTextCharacter.FontSettings.Size) {
            buttonText.Text = NoteDefaultValues._currentTextSize.ToString();
        }
    }

    private void InputChanged(bool sameInput) {
        // If there is no input selected, or this button should do nothing, deactivate it
        if(selectedInput == null || fontSetting == ArkenTextCharacter.FontSettings.Null) {
            myImg.color = UISettings.UILightColor;

            if (fontSetting == ArkenTextCharacter.FontSettings.Color) {
                colourImg.color = NoteDefaultValues.CurrentTextColour;
            }

            return;
        }

        // A caret with no highlighted text always shows as unselected, even when the surrounding
        // text has the tag.
        if (selectedInput.SelectionHasTag(fontSetting) && selectedInput.HighlightedText.Length > 0) {
            myImg.color = UISettings.UISelectedColor;
        } else {
            myImg.color = UISettings.UILightColor;
        }

        if (fontSetting == ArkenTextCharacter.FontSettings.Color) {

            // Moving to a different input resets the text colour to the default, while staying on
            // the same input only repaints the swatch with the current colour.
            if (sameInput) {
                colourImg.color = NoteDefaultValues.CurrentTextColour;
            } else {
                NoteDefaultValues.SetTextColour(NoteDefaultValues._textDefaultColor);
            }
            return;
        }

        if (fontSetting == ArkenTextCharacter.FontSettings.Size) {
            buttonText.Text = NoteDefaultValues._currentTextSize.ToString();
        }
    }

    /// <summary>
    /// Toggles the global state first, then tags the selection, selects the field again and
    /// reapplies its stored highlight range.
    /// </summary>
    public void Pressed() {
        if (selectedInput == null) { 
            return; 
        }

        NoteDefaultValues.ToggleCurrentState(fontSetting);

        selectedInput.SetTagOnSelected(fontSetting);
        selectedInput.Select();
        selectedInput.SetHighlightPosition(selectedInput.HighlightStartPosition, selectedInput.HighlightEndPosition);
    }

    /// <summary>
    /// With no input selected, the picker edits the default text colour through SetDefaultColour;
    /// otherwise SetTextColour applies the result to the selection.
    /// </summary>
    public void SelectColour() {
        if (selectedInput == null) {
            PromptManager.ColourPrompt(gameObject, SetDefaultColour, colourImg.color, NoteDefaultValues._textDefaultColor, true);
            return;
        }

        PromptManager.ColourPrompt(gameObject, SetTextColour, colourImg.color, NoteDefaultValues._textDefaultColor, true);
        inputWhenPromptOpened = selectedInput;
    }

    private void SetDefaultColour(Color c) {
        NoteDefaultValues.SetTextColour(c);

        // A destroyed Unity object compares as false, so the swatch is not touched if this button
        // was destroyed while the prompt was open.
        if (!gameObject) {
            return;
        }

        colourImg.color = c;
    }

    private void SetTextColour(Color c) {
        if(selectedInput == null) {
            return;
        }

        colourImg.color = c;
        NoteDefaultValues.SetTextColour(c);

        // The colour is stored as a six-digit RGB hex string with alpha dropped; pure red becomes
        // "FF0000".
        selectedInput.SetTagWithValueOnSelected(TextCharacter.FontSettings.Color, ColorUtility.ToHtmlStringRGB(c));
        selectedInput.Select();
        selectedInput.SetHighlightPosition(selectedInput.HighlightStartPosition, selectedInput.HighlightEndPosition);
    }

    public void SelectTextSize() {
        if (selectedInput == null) { 
            return; 
        }

        // The prompt is prefilled with the selection's current size and accepts only integers.
        PromptManager.InputPrompt("Set new text size", SetTextSize, selectedInput.TextSizeOfSelected.ToString(), TMP_InputField.ContentType.IntegerNumber);
        inputWhenPromptOpened = selectedInput;
    }
    
    private void SetTextSize(string value) {
        // Ignores a cancelled or empty answer, and any answer arriving after the selection moved
        // to a different input.
        if(selectedInput == null || selectedInput != inputWhenPromptOpened || string.IsNullOrEmpty(value)) { 
            return;
        }

        selectedInput.SetTagWithValueOnSelected(TextCharacter.FontSettings.Size, value);
        selectedInput.Select();
        selectedInput.SetHighlightPosition(selectedInput.HighlightStartPosition, selectedInput.HighlightEndPosition);

        if(OnInternalTextSizeChanged != null) {
            OnInternalTextSizeChanged();
        }
    }

    /// <summary>
    /// Shows the global current size first, then replaces it with the selection's size when text is
    /// highlighted.
    /// </summary>
    private void ShowTextSize() {
        if (fontSetting == ArkenTextCharacter.FontSettings.Size) {
            buttonText.text = NoteDefaultValues._currentTextSize.ToString();

            if(selectedInput != null && !string.IsNullOrEmpty(selectedInput.HighlightedText)) {
                buttonText.Text = selectedInput.TextSizeOfSelected.ToString();
            }
        }
    }

    /// <summary>
    /// Steps by 2 from the selection's current size, so 24 becomes 26; TextSizeDown subtracts 2 the
    /// same way.
    /// </summary>
    public void TextSizeUp() {
        if(selectedInput == null) { 
            return; 
        }

        selectedInput.SetTagWithValueOnSelected(TextCharacter.FontSettings.Size, (selectedInput.TextSizeOfSelected + 2).ToString());
        selectedInput.Select();
        selectedInput.ActivateInputField();

        if (OnInternalTextSizeChanged != null) {
            OnInternalTextSizeChanged();
        }
    }

    public void TextSizeDown() {
        if (selectedInput == null) { 
            return; 
        }

        selectedInput.SetTagWithValueOnSelected(TextCharacter.FontSettings.Size, (selectedInput.TextSizeOfSelected - 2).ToString());
        selectedInput.Select();
        selectedInput.ActivateInputField();

        if (OnInternalTextSizeChanged != null) {
            OnInternalTextSizeChanged();
        }
    }

    /// <summary>
    /// H1, H2 and H3 set fixed sizes of 90, 72 and 60.
    /// </summary>
    public void H1() {
        if (selectedInput == null) {
            return;
        }

        selectedInput.SetTagWithValueOnSelected(TextCharacter.FontSettings.Size, "90");
        selectedInput.Select();
        selectedInput.ActivateInputField();
    }

    public void H2() {
        if (selectedInput == null) {
            return;
        }

        selectedInput.SetTagWithValueOnSelected(TextCharacter.FontSettings.Size, "72");
        selectedInput.Select();
        selectedInput.ActivateInputField();
    }

    public void H3() {
        if (selectedInput == null) {
            return;
        }

        selectedInput.SetTagWithValueOnSelected(TextCharacter.FontSettings.Size, "60");
        selectedInput.Select();
        selectedInput.ActivateInputField();
    }

    public void RemoveContentLinks() {
        if(selectedInput == null) {
            return;
        }

        selectedInput.RemoveLinkFromSelected();
        selectedInput.Select();
        selectedInput.ActivateInputField();
    }

    public void AddContentLink() {
        if (selectedInput == null) {
            return;
        }

        selectedInput.InsertContentLinkCharacter();
    }

    public void OpenRightClickMenu() {
        if (selectedInput == null) {
            return;
        }

        selectedInput.OpenTextRightClickMenu();
    }

    public void Undo() {
        noteWindow.Undo();
    }

    public void Redo() {
        noteWindow.Redo();
    }

    private void OnDestroy() {
        OnInputChanged -= InputChanged;
        OnInternalTextSizeChanged -= ShowTextSize;
        NoteDefaultValues.OnTextStateRefreshed -= RefreshState;
    }

    #region IEventSystem buttons

    /// <summary>
    /// RightClickMenuOpen.RCMenuOpen is true while the pointer is over this button and false again
    /// when it leaves.
    /// </summary>
    public void OnPointerEnter(PointerEventData eventData) {
        RightClickMenuOpen.RCMenuOpen = true;
    }

    public void OnPointerExit(PointerEventData eventData) {
        RightClickMenuOpen.RCMenuOpen = false;
    }

    #endregion
}
