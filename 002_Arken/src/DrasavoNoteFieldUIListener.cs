/*
 * Drives the widget for a listener note field, mirroring its active flag in a checkbox. Initialize
 * must run first, and a click on any reader opens the shared field options menu. While the menu is
 * open, ProcessRightClick is attached to the static RightClickButton2.OnButtonPressed event; it
 * handles only remove and paste, and is detached on menu close or destroy.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;
using TMPro;
using Image = UnityEngine.UI.Image;

public class DrasavoNoteFieldUIListener : DrasavoNoteFieldUIBase
{
    /// <summary>
    /// Data model edited here; null until Initialize runs.
    /// </summary>
    private DrasavoNoteFieldListener myField;

    public DrasavoCheckbox listenerActiveToggle;


    public void Initialize(DrasavoNoteFieldListener field, DrasavoNoteFieldCategory pCategory, StandaloneNoteWindow window)
    {
        myField = field;
        parentCategory = pCategory;
        noteWindow = window;

        // The checkbox starts from the stored flag.
        listenerActiveToggle.isOn = field.ListenerActive;

        foreach (PassClickToOther pass in clickReaders)
        {
            pass.MouseClickSubscribe(ProcessClick);
        }

        // The drag handle is hidden while the window is locked.
        mainDragPoint.SetActive(!window.Locked);

        // common initialisation
        Initialize(myField);
    }

    /// <summary>
    /// Stores the flag without saving; Save persists it.
    /// </summary>
    public void SetListenerActive(bool val)
    {
        myField.SetListenerActive(val);
    }

    private void ProcessRightClick(RightClickProperty value)
    {
        // Every command is dropped when locked, and unmatched commands do nothing.
        if (noteWindow.Locked) { return; }

        switch (value.Command)
        {
            case "remove note field":
                Destroy(gameObject);
                break;
            case "pastenotefieldhere":
                noteWindow.TriggerUndoPoint();
                // The pasted field lands right after this one, at this field's order plus 1.
                parentCategory.AddNoteField(value.Data.Content as DrasavoNoteField, parentCategory.OrderForNoteField(myField) + 1);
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

    public void Save()
    {
        noteWindow.SaveNote();
    }

    public void ProcessClick(PointerEventData eventData)
    {
        if (noteWindow.Locked) { return; }
        RightClickMenu2 menu = UIUtilities.RightClickMenu("Note field options");
        NoteRightClickFieldOptions.SetRightClickValues(menu, myField, parentCategory, NoteWindow.MyNoteContent.As<DrasavoNoteUpgrade>());
        menu.OnMenuClosed += RCMenuClosed;

        // Static event: RCMenuClosed or OnDestroy must detach this handler.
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
