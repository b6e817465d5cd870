/*
 * Shows a controllable field as a row with two checkboxes for its touch-control and
 * grouped-control settings. Clicks on the row open a menu whose entries NoteRightClickFieldOptions
 * fills in. While that menu is open, a static button handler deals with remove and paste, and it
 * is detached when the menu closes or the row is destroyed.
 */
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;
using UnityEngine.EventSystems;
using DesignPattern;


public class ArkenNoteFieldUIControllable : ArkenNoteFieldUIBase
{
    ArkenNoteFieldControllable myField;
    public ArkenCheckbox touchControllableToggle;
    public ArkenCheckbox controlGroupedToggle;
    Vector2 dragoffset;

    public void Initialize(ArkenNoteFieldControllable field, ArkenNoteFieldCategory pCategory, StandaloneNoteWindow window)
    {
        myField = field;

        parentCategory = pCategory;
        noteWindow = window;
        // The checkboxes start from the field's stored values.
        touchControllableToggle.isOn = field.TouchControl;
        controlGroupedToggle.isOn = field.ControlGrouped;
        foreach (PassClickToOther b in clickReaders)
        {
            b.MouseClickSubscribe(ProcessClick);
        }
        // The drag handle is hidden when the window is locked.
        mainDragPoint.SetActive(!window.Locked);
        Initialize(myField);
    }
    /// <summary>
    /// These setters only change the field; they do not save the note.
    /// </summary>
    public void SetTouchControl(bool val)
    {
        myField.SetTouchControl(val);
    }

    public void SetControlGrouped(bool val)
    {
        myField.SetControlGrouped(val);
    }


    #region Right Click Interaction

    void ProcessRightClick(RightClickProperty value)
    {
        if (noteWindow.Locked) return;

        switch (value.Command)
        {
            case "remove note field":
                // Destroys only this row. Nothing in this class changes the field list here.
                Destroy(gameObject);
                return;
            case "pastenotefieldhere":
                noteWindow.TriggerUndoPoint();
                // Inserts after this field. Example: if this field is at position 2, the pasted
                // field goes to position 3.
                parentCategory.AddNoteField(value.Data.Content as ArkenNoteField, parentCategory.OrderForNoteField(myField) + 1);
                noteWindow.RefreshWindow();
                break;
        }
    }

    public override int Order
    {
        get
        {
            return parentCategory.GetFields.GetOrderForEntry(myField);
        }
    }
    /// <summary>
    /// Saves the whole note through the window.
    /// </summary>
    public void Save()
    {
        noteWindow.SaveNote();
    }

    public void ProcessClick(PointerEventData eventData)
    {
        if (noteWindow.Locked) return;
        var rc = UIUtilities.RightClickMenu("Note field options");
        NoteRightClickFieldOptions.SetRightClickValues(rc, myField, parentCategory, NoteWindow.MyNoteContent.As<ArkenNoteUpgrade>());
        rc.OnMenuClosed += RCMenuClosed;

        RightClickButton2.OnButtonPressed += ProcessRightClick;
        noteWindow.SubscribeToRightClick();
    }
    void RCMenuClosed()
    {
        RightClickButton2.OnButtonPressed -= ProcessRightClick;
        noteWindow.RCMenuDestroyed();
    }

    /// <summary>
    /// Detaches the static handler in case the row is destroyed while its menu is still open.
    /// </summary>
    private void OnDestroy()
    {
        RightClickButton2.OnButtonPressed -= ProcessRightClick;
    }
    #endregion

    #region Dragging

    public void CreateDraggable()
    {
        if (noteWindow.Locked) return;
        UIUtilities.CreateDraggable(new ContentItem("", myField));
    }

    void DraggingUpdate()
    {
        // Keeps the row at the mouse position plus the stored offset.
        transform.position = (Vector2)InputManager.mousePosition + dragoffset;
    }
    #endregion
}
