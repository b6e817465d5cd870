/*
 * Binds an item-block note field to a card of three text inputs that follows the note window's
 * lock state. Initialize stores the field, category and window, subscribes the click readers, sets
 * input and drag handle state from the lock, registers with the base class, then fills each input
 * with its text and default style. A click opens an options menu whose button presses come back
 * through a static event until the menu closes, and its remove command destroys the card.
 */
using TMPro;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.EventSystems;
using UnityEngine.UI;

/// <summary>
/// Card for one item block: name, type and description inputs bound to a
/// DrasavoNoteField5eItemBlock. Editing, dragging and the right-click menu all follow the note
/// window's lock state.
/// </summary>
public class DrasavoNoteFieldUI5eItemBlock : DrasavoNoteFieldUIBase
{
    /// <summary>
    /// The data this card edits; every later method reads it, so Initialize must run first.
    /// </summary>
    private DrasavoNoteField5eItemBlock myField;

    public TextStringInputField nameField;
    public TextStringInputField typeField;
    public TextStringInputField descriptionField;

    /// <summary>
    /// Keeps a second Initialize call from attaching RefreshField to OnUpdateRequired twice.
    /// </summary>
    private bool refreshSubscribed = false;

    public void Initialize(DrasavoNoteField5eItemBlock field, DrasavoNoteFieldCategory pCategory, StandaloneNoteWindow window)
    {
        myField = field;
        parentCategory = pCategory;
        noteWindow = window;

        foreach (PassClickToOther clickReader in clickReaders)
            clickReader.MouseClickSubscribe(ProcessMouseClick);

        nameField.interactable = !window.Locked;
        typeField.interactable = !window.Locked;
        descriptionField.interactable = !window.Locked;

        mainDragPoint.SetActive(!window.Locked);

        if (!refreshSubscribed)
        {
            myField.OnUpdateRequired += RefreshField;
            refreshSubscribed = true;
        }

        // Resolves to the base overload, which subscribes to the field's removal and links it to
        // this GameObject; myField must already be set.
        Initialize(myField);

        SetDefaultColours();
    }

    private void SetDefaultValues(TextStringInputField field, DrasavoTextString s, DrasavoTextCharacter defaultSettings)
    {
        // Defaults go in before the text, and the input's image is made transparent.
        field.SetDefaultCharacterProperties(defaultSettings);
        field.SetText(s);
        field.image.color = Color.clear;
    }

    private void SetDefaultColours()
    {
        SetDefaultValues(nameField, myField.NameField, NoteDefaultValues._textDefaults["5eHeading"]);
        SetDefaultValues(typeField, myField.TypeField, NoteDefaultValues._textDefaults["5eBlackItalic"]);
        SetDefaultValues(descriptionField, myField.DescriptionField, NoteDefaultValues._textDefaults["5eBlack"]);
    }

    private void RefreshField()
    {

    }

    private void ProcessRightClick(RightClickProperty value)
    {
        if (noteWindow.Locked)
            return;

        // The lock is checked again at press time, and only the remove command is handled.
        if (value.Command == "remove note field")
            Destroy(this.gameObject);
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

    public void TriggerUndoPoint()
    {
        noteWindow.TriggerUndoPoint();
    }

    public void ProcessMouseClick(PointerEventData eventData)
    {
        if (noteWindow.Locked)
            return;

        CreateRightClickMenu();
    }

    private void CreateRightClickMenu()
    {
        RightClickMenu2 rcMenu = UIUtilities.RightClickMenu("Note field options");

        NoteRightClickFieldOptions.SetRightClickValues(rcMenu, myField, parentCategory, noteWindow.MyNoteContent.As<DrasavoNoteUpgrade>());

        rcMenu.OnMenuClosed += RCMenuClosed;
        // The event is static, so this handler hears any button press until RCMenuClosed or
        // OnDestroy removes it.
        RightClickButton2.OnButtonPressed += ProcessRightClick;

        noteWindow.SubscribeToRightClick();
    }

    private void RCMenuClosed()
    {
        RightClickButton2.OnButtonPressed -= ProcessRightClick;
        noteWindow.RCMenuDestroyed();
    }


    private void OnDestroy()
    {
        RightClickButton2.OnButtonPressed -= ProcessRightClick;

        if (myField != null)
        {
            Debug.Log("unsubscribed");
            myField.OnUpdateRequired -= RefreshField;
        }
    }

    public void CreateDraggable()
    {
        if (noteWindow.Locked)
            return;

        UIUtilities.CreateDraggable(new ContentItem("", myField));
    }
}
