/*
 * Drives the on-screen widget for a horizontal-line note field, keeping its colour and height in
 * step with the DrasavoNoteFieldHLine it wraps. Initialize must run first: it stores the field,
 * category and window used by every other member. A mouse-down on a click reader or a click on the
 * drag point opens an options menu. While that menu is open, ProcessRightClick is attached to the
 * static RightClickButton2.OnButtonPressed event, and RCMenuClosed or OnDestroy detaches it again.
 * Edits go to the field model, and most of them also take an undo point or save the note.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;
using Crosstales.FB;
using TMPro;

public class DrasavoNoteFieldUIHLine : DrasavoNoteFieldUIBase
{
    /// <summary>
    /// Data model edited by this widget; null until Initialize runs.
    /// </summary>
    private DrasavoNoteFieldHLine myField;
    public Image myImg;

    public void Initialize(DrasavoNoteFieldHLine field, DrasavoNoteFieldCategory pCategory, StandaloneNoteWindow window)
    {
        myField = field;
        parentCategory = pCategory;
        noteWindow = window;

        myImg.color = field.LineColor;
        // The widget is always 49 units taller than the line, so a thickness of 2 gives a height
        // of 51; the width is kept as it is.
        GetComponent<RectTransform>().sizeDelta = new Vector2(GetComponent<RectTransform>().sizeDelta.x, field.LineThickness + 49);

        // Click readers report any mouse-down; OnRightClick then ignores everything but the right
        // button.
        foreach (PassClickToOther pass in clickReaders)
        {
            pass.MouseDownSubscribe(OnRightClick);
        }

        // The drag point opens the same menu on any click, with no button check.
        mainDragPoint.GetComponent<PassClickToOther>().MouseClickSubscribe(ProcessClick);

        // The drag handle is hidden while the window is locked.
        mainDragPoint.SetActive(!window.Locked);

        // common initialisation
        Initialize(myField);
    }

    /// <summary>
    /// Runs for any menu button while subscribed. Every command is dropped when the window is
    /// locked, and unmatched commands do nothing.
    /// </summary>
    private void ProcessRightClick(RightClickProperty value)
    {
        if (noteWindow.Locked) { return; }

        switch (value.Command)
        {
            case "remove note field":
                // Destroying the widget runs OnDestroy, which detaches this handler.
                Destroy(gameObject);
                break;
            case "sethlinecolor":
                // The undo point for a colour change is not taken here, unlike the paste and
                // thickness paths.
                PromptManager.ColourPrompt(gameObject, SetColour, myField.LineColor, NoteDefaultValues._hLineDefaultColor);
                break;
            case "sethlinethickness":
                PromptManager.InputPrompt("Enter line thickness:", SetThickness, myField.LineThickness.ToString(), TMP_InputField.ContentType.Standard);
                break;
            case "pastenotefieldhere":
                noteWindow.TriggerUndoPoint();
                // The pasted field goes directly after this one: if this field's order is 3, it is
                // inserted at 4. The `as` cast yields null for non-field content.
                parentCategory.AddNoteField(value.Data.Content as DrasavoNoteField, parentCategory.OrderForNoteField(myField) + 1);
                noteWindow.RefreshWindow();
                break;
            case "pastenotefieldproperties":
                noteWindow.TriggerUndoPoint();
                myField.CopyProperties(value.Data.As<DrasavoNoteFieldHLine>());
                // Apply the copied colour and thickness to the widget, using the same height rule as Initialize.
                myImg.color = myField.LineColor;
                GetComponent<RectTransform>().sizeDelta = new Vector2(GetComponent<RectTransform>().sizeDelta.x, myField.LineThickness + 49);
                noteWindow.SaveNote();
                break;
        }
    }

    private void SetColour(Color c)
    {
        // Unity's overloaded equality makes a destroyed component compare equal to null. A prompt
        // answered after the widget is gone is therefore dropped before it touches myField or
        // myImg.
        if (this == null) { return; }
        myField.SetLineColor(c);
        myImg.color = c;
    }

    private void SetThickness(string value)
    {
        if (this == null) { return; }

        // An empty answer leaves the thickness unchanged.
        if (string.IsNullOrEmpty(value)) { return; }

        int thickness = 0;
        // Only whole numbers parse: "3" gives 3, while "2.5" or "abc" show a 1.5-second message
        // and change nothing.
        if(int.TryParse(value, out thickness) == false)
        {
            PromptManager.TempPrompt("Line thickness must be a whole number!", 1.5f);
            return;
        }

        // The undo point comes after validation, so rejected input records no undo step.
        noteWindow.TriggerUndoPoint();
        myField.SetLineThickness(thickness);
        GetComponent<RectTransform>().sizeDelta = new Vector2(GetComponent<RectTransform>().sizeDelta.x, myField.LineThickness + 49);
    }

    public override int Order
    {
        get
        {
            // Position of this field within its parent category's field list.
            return parentCategory.GetFields.GetOrderForEntry(myField);
        }
    }

    public void Save()
    {
        noteWindow.SaveNote();
    }

    /// <summary>
    /// Left and middle mouse-downs on the click readers are ignored.
    /// </summary>
    void OnRightClick(PointerEventData eventData)
    {
        if (noteWindow.Locked) { return; }

        if (eventData.button == PointerEventData.InputButton.Right)
        {
            RightClickMenu2 menu = UIUtilities.RightClickMenu("Note field options");
            menu.SetCustomButton("Set Line Colour", new RightClickProperty("sethlinecolor"));
            menu.SetCustomButton("Set Line Thickness", new RightClickProperty("sethlinethickness"));
            NoteRightClickFieldOptions.SetRightClickValues(menu, myField, parentCategory, NoteWindow.MyNoteContent.As<DrasavoNoteUpgrade>());
            menu.OnMenuClosed += RCMenuClosed;

            // Static event: it must be detached in RCMenuClosed or OnDestroy, or a closed or
            // destroyed widget would keep receiving button presses.
            RightClickButton2.OnButtonPressed += ProcessRightClick;
            noteWindow.SubscribeToRightClick();
        }
    }

    public void ProcessClick(PointerEventData eventData)
    {
        if (noteWindow.Locked) { return; }
        RightClickMenu2 menu = UIUtilities.RightClickMenu("Note field options");
        menu.SetCustomButton("Set Line Colour", new RightClickProperty("sethlinecolor"));
        menu.SetCustomButton("Set Line Thickness", new RightClickProperty("sethlinethickness"));
        NoteRightClickFieldOptions.SetRightClickValues(menu, myField, parentCategory, NoteWindow.MyNoteContent.As<DrasavoNoteUpgrade>());
        menu.OnMenuClosed += RCMenuClosed;

        RightClickButton2.OnButtonPressed += ProcessRightClick;
        noteWindow.SubscribeToRightClick();
    }

    private void RCMenuClosed()
    {
        RightClickButton2.OnButtonPressed -= ProcessRightClick;
        noteWindow.RCMenuDestroyed();
    }

    void OnDestroy()
    {
        RightClickButton2.OnButtonPressed -= ProcessRightClick;
    }

    /// <summary>
    /// Wraps the field with an empty path for dragging; this does nothing while the window is
    /// locked.
    /// </summary>
    public void CreateDraggable()
    {
        if (noteWindow.Locked) { return; }
        UIUtilities.CreateDraggable(new ContentItem("", myField, false));
    }
}
