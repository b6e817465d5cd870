/*
 * Binds a text note field's model to its on-screen widgets: a heading label and a rich-text input
 * whose characters carry formatting tags. Initialize copies the model's name, text, colours,
 * border and font into the widgets, hooks the click readers and the input's right-click hook to
 * menu builders, and subscribes once to the model's update event. While a menu is open,
 * ProcessRightClick listens on the shared RightClickButton2 event and maps command strings to
 * formatting, prompt and clipboard actions; RCMenuClosed and OnDestroy detach it again. Most edits
 * record an undo point on the note window before the model changes.
 */
using Michsky.UI.Dark;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class DrasavoNoteFieldUIText : DrasavoNoteFieldUIBase
{
    /// <summary>
    /// The model this row edits; set by Initialize and read by every handler, so no handler can
    /// work before Initialize has run.
    /// </summary>
    private DrasavoNoteFieldText myField;

    public DrasavoText fieldName;
    public TextStringInputField inputField;

    /// <summary>
    /// Background sprite of the input when the border is shown; assigning null instead is how the
    /// border is hidden.
    /// </summary>
    public Sprite inputFieldDefaultSprite;

    /// <summary>
    /// Can be called again on a row that is already set up, as the pastenotefieldproperties command
    /// does, to reapply the model to the widgets; only the update-event subscription is guarded
    /// against repeats.
    /// </summary>
    public void Initialize(DrasavoNoteFieldText field, DrasavoNoteFieldCategory pCategory, StandaloneNoteWindow window)
    {
        myField = field;

        parentCategory = pCategory;
        noteWindow = window;

        fieldName.Text = field.Name;
        inputField.SetText(myField.Text);
        inputField.ClickSubscribe(AddToRightClickEvent);

        for (int i = 0; i < clickReaders.Count; i++)
        {
            clickReaders[i].MouseClickSubscribe(ProcessClick);
        }

        fieldName.color = field.HeadingColor;
        inputField.GetComponent<Image>().color = field.FieldColor;
        inputField.GetComponent<Image>().sprite = myField.ShowBorder ? inputFieldDefaultSprite : null;
        // A locked window makes the input non-interactable and hides the drag handle, in line with
        // the early returns in the click, right-click and drag handlers.
        inputField.interactable = !window.Locked;

        mainDragPoint.SetActive(!window.Locked);

        // If we are refreshing we dont need to re-subscribe to the update event
        if (!refreshSubscribed)
        {
            myField.OnUpdateRequired += RefreshField;
            refreshSubscribed = true;
        }

        // Applies the model's font to the input's default character settings when the input has
        // them.
        if (inputField.DefaultCharacterProperties != null)
            inputField.DefaultCharacterProperties.SetFont(myField.Font);
        else
        {
            DrasavoTextCharacter defaultCharacterProperties = new DrasavoTextCharacter(' ');
        }

        // Passes the model to the base class's single-argument Initialize only after every widget
        // has been filled.
        Initialize(myField);
    }

    /// <summary>
    /// Set after the first subscription to OnUpdateRequired so that repeated Initialize calls don't
    /// attach RefreshField twice; it is never cleared.
    /// </summary>
    private bool refreshSubscribed;

    /// <summary>
    /// Runs when the model raises OnUpdateRequired: the input re-reads its label and rebuilds its
    /// layout at the prelayout stage.
    /// </summary>
    private void RefreshField()
    {
        inputField.ForceLabelUpdate();
        inputField.Rebuild(CanvasUpdate.Prelayout);
    }

    /// <summary>
    /// Receives every press broadcast through RightClickButton2 while this row's menu is open.
    /// Commands are plain strings set by the menu builders below or by the shared field options,
    /// and a command that matches no case does nothing.
    /// </summary>
    private void ProcessRightClick(RightClickProperty value)
    {
        if (noteWindow.Locked) return;

        switch (value.Command)
        {
            case "remove note field":
                Destroy(gameObject);
                break;

            // Each style toggle records undo, flips the tag on the selected characters, then sets
            // the menu checkmark from the resulting selection state so the open menu shows the new
            // state.
            case "boldselection":
                noteWindow.TriggerUndoPoint();
                inputField.SetTagOnSelected(DrasavoTextCharacter.FontSettings.Bold);
                RightClickButton2.SetCheckmarkState("boldselection", inputField.SelectionHasTag(DrasavoTextCharacter.FontSettings.Bold));
                break;

            case "italicselection":
                noteWindow.TriggerUndoPoint();
                inputField.SetTagOnSelected(DrasavoTextCharacter.FontSettings.Italic);
                RightClickButton2.SetCheckmarkState("italicselection", inputField.SelectionHasTag(DrasavoTextCharacter.FontSettings.Italic));
                break;

            case "underlineselection":
                noteWindow.TriggerUndoPoint();
                inputField.SetTagOnSelected(DrasavoTextCharacter.FontSettings.Underline);
                RightClickButton2.SetCheckmarkState("underlineselection", inputField.SelectionHasTag(DrasavoTextCharacter.FontSettings.Underline));
                break;

            case "strikethroughselection":
                noteWindow.TriggerUndoPoint();
                inputField.SetTagOnSelected(DrasavoTextCharacter.FontSettings.StrikeThrough);
                RightClickButton2.SetCheckmarkState("strikethroughselection", inputField.SelectionHasTag(DrasavoTextCharacter.FontSettings.StrikeThrough));
                break;

            case "setsizeselection":
                // No undo point here: SetFontSize records one only after a valid number is
                // entered. The prompt is prefilled with the size at the selected point.
                PromptManager.InputPrompt("Enter your new font size", SetFontSize, inputField.FontSizeAtSelectedPoint.ToString(), TMP_InputField.ContentType.Standard);
                break;

            case "setcolourselection":
                // The undo point is taken before the colour prompt opens, so it holds the text as
                // it was before SetColour applies any colour.
                noteWindow.TriggerUndoPoint();
                PromptManager.ColourPrompt(gameObject, SetColour, inputField.GetColourOfSelected, NoteDefaultValues._textDefaultColor, true);
                break;

            case "autolinkselection":
                noteWindow.TriggerUndoPoint();
                break;

            case "settextfieldcolour":
                noteWindow.TriggerUndoPoint();
                PromptManager.ColourPrompt(gameObject, SetBGColour, myField.FieldColor, NoteDefaultValues._fieldDefaultColor, true);
                break;

            case "settextfieldbgopacity":
                noteWindow.TriggerUndoPoint();
                PromptManager.SliderPrompt("Set text background opacity", SetBGOpacity, 0, 1, myField.BGOpacity);
                break;

            case "settextfieldheadingcolour":
                noteWindow.TriggerUndoPoint();
                PromptManager.ColourPrompt(gameObject, SetHeadingColour, myField.HeadingColor, NoteDefaultValues._textFieldHeadingDefaultColor, true);
                break;

            case "showborderon":
                noteWindow.TriggerUndoPoint();
                SetShowBorder(true);
                break;

            case "showborderoff":
                noteWindow.TriggerUndoPoint();
                SetShowBorder(false);
                break;

            case "renametextfield":
                PromptManager.InputPrompt("Set a new name for this text field", Rename, myField.Name);
                break;

            case "pastenotefieldhere":
                noteWindow.TriggerUndoPoint();
                // Inserts the pasted field directly after this one: if this field's order is 2,
                // the new field goes in at 3. The window is then refreshed so it appears.
                parentCategory.AddNoteField(value.Data.Content as DrasavoNoteField, parentCategory.OrderForNoteField(myField) + 1);
                noteWindow.RefreshWindow();
                break;

            case "copy text":
                inputField.CopySelectedText();
                break;

            case "paste text":
                inputField.PasteSelectedText();
                break;

            case "pastenotefieldproperties":
                noteWindow.TriggerUndoPoint();
                // Copies the pasted field's properties into this model, reruns Initialize so the
                // widgets reflect them, then saves the note.
                myField.CopyProperties(value.Data.As<DrasavoNoteFieldText>());
                Initialize(myField, parentCategory, NoteWindow);
                noteWindow.SaveNote();
                break;

            case "Set Font":
                noteWindow.TriggerUndoPoint();
                // The menu entry carries the font key as its content string; resetting the text
                // makes the input show it again after the font change.
                myField.SetFont(value.Data.As<string>());
                inputField.SetText(myField.Text);
                break;
        }
    }

    /// <summary>
    /// Prompt callback. Unity's overloaded null check makes it return if this row was destroyed
    /// while the prompt was open; a null name likewise changes nothing and records no undo point.
    /// </summary>
    private void Rename(string newName)
    {
        if (this == null) return;
        if (newName == null) return;

        noteWindow.TriggerUndoPoint();
        myField.SetName(newName);
        fieldName.Text = newName;
        Save();
    }

    private void SetFontSize(string fontSize)
    {
        if (this == null) return;
        if (fontSize == null) return;

        // The string is parsed only to check it is a number, and the original string becomes the
        // Size tag value: "14" is applied as "14", while "abc" fails and shows an alert instead.
        if (int.TryParse(fontSize, out int size))
        {
            noteWindow.TriggerUndoPoint();
            inputField.SetTagWithValueOnSelected(TextCharacter.FontSettings.Size, fontSize);
            Save();
        }
        else
        {
            PromptManager.AlertPrompt("Font size must be a number!");
        }
    }

    /// <summary>
    /// Colours are stored as six hex digits with no '#' and no alpha, e.g. pure red becomes
    /// "FF0000". The undo point was recorded when the prompt opened.
    /// </summary>
    private void SetColour(Color c)
    {
        if (this == null) return;

        inputField.SetTagWithValueOnSelected(TextCharacter.FontSettings.Color, ColorUtility.ToHtmlStringRGB(c));
    }

    private void SetBGColour(Color c)
    {
        if (this == null) return;

        inputField.GetComponent<Image>().color = c;
        myField.SetFieldColor(c);
    }

    private void SetBGOpacity(float val)
    {
        if (this == null) return;

        // The image colour is read back from the model after the opacity is set, so the image
        // shows whatever FieldColor the model holds for the new value; the slider prompt limits
        // the value to 0 to 1.
        myField.SetBGOpacity(val);
        inputField.GetComponent<Image>().color = myField.FieldColor;
    }

    private void SetHeadingColour(Color c)
    {
        if (this == null) return;
        fieldName.color = c;
        myField.SetHeadingColor(c);
    }

    private void SetShowBorder(bool val)
    {
        if (this == null) return;

        myField.SetShowBorder(val);
        // The sprite follows the model's ShowBorder rather than val, so it matches what the model
        // stored.
        inputField.GetComponent<Image>().sprite = myField.ShowBorder ? inputFieldDefaultSprite : null;
    }

    /// <summary>
    /// This field's position within its parent category's field list.
    /// </summary>
    public override int Order
    {
        get
        {
            return parentCategory.GetFields.GetOrderForEntry(myField);
        }
    }

    public void Save()
    {
        noteWindow.SaveNote();
    }

    public void TriggerUndoPoint()
    {
        noteWindow.TriggerUndoPoint();
    }

    /// <summary>
    /// Menu builder for a right-click on the rich-text input; on top of the entries ProcessClick
    /// adds, it offers font choices. Entries whose names contain "|" share the name of a parent
    /// entry that is added first with a null property.
    /// </summary>
    private void AddToRightClickEvent(RightClickMenu2 rc)
    {
        rc.SetCustomButton("Set BG Colour", new RightClickProperty("settextfieldcolour", null));
        rc.SetCustomButton("Set BG Opacity", new RightClickProperty("settextfieldbgopacity", null));

        rc.SetCustomButton("Set Name Colour", new RightClickProperty("settextfieldheadingcolour", null));
        rc.SetCustomButton("Show border", null);
        rc.SetCustomButton("Show border|Yes", new RightClickProperty("showborderon", null));
        rc.SetCustomButton("Show border|No", new RightClickProperty("showborderoff", null));
        rc.SetCustomButton("Set Font", null);
        rc.SetCustomButton("Set Font|Default", new RightClickProperty("Set Font", new ContentItem("", "ToolkitDefault")));
        rc.SetCustomButton("Set Font|Dyslexic", new RightClickProperty("Set Font", new ContentItem("", "ToolkitDyslexic")));
        rc.SetCustomButton("Set Font|5e-Heading", new RightClickProperty("Set Font", new ContentItem("", "5eHeading")));

        rc.AddDivider();

        // Tracks whether a copy or paste entry was added, so the divider before Rename appears
        // only when such entries are present.
        bool anyTextCopyShown = false;

        if (inputField.TextIsHighlighted)
        {
            rc.SetCustomButton("Copy Text", new RightClickProperty("copy text", null));
            anyTextCopyShown = true;
        }

        // Paste is offered when the shared clipboard holds something or the input's own copy
        // buffer has text.
        if (StringUtilities.Clipboard != null || inputField.IsTextinCopyBuffer())
        {
            rc.SetCustomButton("Paste Text", new RightClickProperty("paste text", null));
            anyTextCopyShown = true;
        }
        if (anyTextCopyShown) rc.AddDivider();
        rc.SetCustomButton("Rename", new RightClickProperty("renametextfield"));

        // Appends the common note-field options for this field, its category and the note content.
        NoteRightClickFieldOptions.SetRightClickValues(rc, myField, parentCategory, NoteWindow.MyNoteContent.As<DrasavoNoteUpgrade>());

        // The subscription made on each opening is undone in RCMenuClosed, so presses in menus
        // opened by other rows don't reach this one.
        rc.OnMenuClosed += RCMenuClosed;

        RightClickButton2.OnButtonPressed += ProcessRightClick;
        noteWindow.SubscribeToRightClick();
    }

    /// <summary>
    /// Click-reader handler for the row's other areas: it creates the menu itself, ignores clicks
    /// on a locked window, and adds the same entries as AddToRightClickEvent except the font
    /// choices.
    /// </summary>
    public void ProcessClick(PointerEventData eventData)
    {
        if (noteWindow.Locked) return;

        RightClickMenu2 rc = UIUtilities.RightClickMenu("Note field options");

        rc.SetCustomButton("Set BG Colour", new RightClickProperty("settextfieldcolour", null));
        rc.SetCustomButton("Set BG Opacity", new RightClickProperty("settextfieldbgopacity", null));

        rc.SetCustomButton("Set Name Colour", new RightClickProperty("settextfieldheadingcolour", null));
        rc.SetCustomButton("Show border", null);
        rc.SetCustomButton("Show border|Yes", new RightClickProperty("showborderon", null));
        rc.SetCustomButton("Show border|No", new RightClickProperty("showborderoff", null));

        rc.AddDivider();
        
        bool anyTextCopyShown = false;

        if (inputField.TextIsHighlighted)
        {
            rc.SetCustomButton("Copy Text", new RightClickProperty("copy text", null));
            anyTextCopyShown = true;
        }

        if (StringUtilities.Clipboard != null || inputField.IsTextinCopyBuffer())
        {
            rc.SetCustomButton("Paste Text", new RightClickProperty("paste text", null));
            anyTextCopyShown = true;
        }
        if (anyTextCopyShown) rc.AddDivider();
        rc.SetCustomButton("Rename", new RightClickProperty("renametextfield"));

        NoteRightClickFieldOptions.SetRightClickValues(rc, myField, parentCategory, NoteWindow.MyNoteContent.As<DrasavoNoteUpgrade>());

        rc.OnMenuClosed += RCMenuClosed;

        RightClickButton2.OnButtonPressed += ProcessRightClick;
        noteWindow.SubscribeToRightClick();
    }

    /// <summary>
    /// Runs when the menu closes: rebuilds the input layout, detaches ProcessRightClick and tells
    /// the window the menu is gone.
    /// </summary>
    private void RCMenuClosed()
    {
        inputField.Rebuild(CanvasUpdate.Prelayout);
        RightClickButton2.OnButtonPressed -= ProcessRightClick;
        noteWindow.RCMenuDestroyed();
    }

    /// <summary>
    /// Detaching the static RightClickButton2 handler stops a destroyed row from receiving presses;
    /// myField is still null if Initialize never ran.
    /// </summary>
    private void OnDestroy()
    {
        RightClickButton2.OnButtonPressed -= ProcessRightClick;
        if (myField != null)
        {
            Debug.Log("unsubscribed");
            myField.OnUpdateRequired -= RefreshField;
        }
    }

    /// <summary>
    /// Starts a drag carrying this field's model wrapped in a ContentItem; a locked window blocks
    /// it.
    /// </summary>
    public void CreateDraggable()
    {
        if (noteWindow.Locked) return;
        UIUtilities.CreateDraggable(new ContentItem("",myField));
    }
}
