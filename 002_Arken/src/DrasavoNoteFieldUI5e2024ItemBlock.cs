/*
 * Drives the editable UI for one item block in a note, binding six rich-text inputs to a
 * DrasavoNoteField5e2024ItemBlock. Initialize must run first: it stores the field, category and
 * window, applies the window's lock state and then calls SetDefaultColours, which styles every
 * input and shows or hides the three optional rows. An edit mode, switched by ToggleEditMode,
 * reveals all optional rows plus checkboxes whose SetShow methods record an undo point, change the
 * field's flag and save the note. Clicks open a shared right-click menu whose static button event
 * is subscribed only while the menu is open.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class DrasavoNoteFieldUI5e2024ItemBlock : DrasavoNoteFieldUIBase
{
    private DrasavoNoteField5e2024ItemBlock myField;

    public TextStringInputField nameField;
    public TextStringInputField typeField;
    public TextStringInputField abilityField;
    public TextStringInputField utilizeField;
    public TextStringInputField craftField;
    public TextStringInputField descriptionField;

    public GameObject divider;

    bool isEditing = false;
    public GameObject editButton;
    public GameObject toggleAbilityField;
    public GameObject toggleUtilizeField;
    public GameObject toggleCraftField;

    bool refreshSubscribed = false;

    public void Initialize(DrasavoNoteField5e2024ItemBlock field, DrasavoNoteFieldCategory pCategory, StandaloneNoteWindow window)
    {
        // The rest of the class, including Order and the right-click handling, reads myField, so
        // it must be set before anything else here.
        myField = field;
        parentCategory = pCategory;
        noteWindow = window;
        foreach (PassClickToOther p in clickReaders)
        {
            // Every click reader routes its clicks to ProcessMouseClick, which opens the field
            // options menu.
            p.MouseClickSubscribe(ProcessMouseClick);
        }

        // All text fields, including the optional ones, are locked here.
        nameField.interactable = !window.Locked;
        typeField.interactable = !window.Locked;
        abilityField.interactable = !window.Locked;
        utilizeField.interactable = !window.Locked;
        craftField.interactable = !window.Locked;
        descriptionField.interactable = !window.Locked;

        // Hiding the drag handle in a locked window keeps the block from being picked up;
        // CreateDraggable also checks the lock.
        mainDragPoint.SetActive(!window.Locked);

       // The flag means a repeated Initialize on the same component adds the handler only once, so
       // OnDestroy's single removal is enough.
       if (!refreshSubscribed)
        {
            myField.OnUpdateRequired += RefreshField;
            refreshSubscribed = true;
        }

        Initialize(myField);

        SetDefaultColours();
    }

    /// <summary>
    /// Takes the display style, the stored text and the style preset, applies the preset and the
    /// text, and makes the input's background image fully transparent.
    /// </summary>
    private void SetDefaultValues(TextStringInputField field, DrasavoTextString s, DrasavoTextCharacter defaultSettings)
    {
        field.SetDefaultCharacterProperties(defaultSettings);
        field.SetText(s);

        field.image.color = Color.clear;
    }

    /// <summary>
    /// Restyles all six inputs from the named text presets and then works out which optional rows
    /// to show.
    /// </summary>
    private void SetDefaultColours()
    {
        SetDefaultValues(nameField, myField.NameField, NoteDefaultValues._textDefaults["5e2024Heading"]);
        SetDefaultValues(typeField, myField.TypeField, NoteDefaultValues._textDefaults["5e2024White"]);
        SetDefaultValues(abilityField, myField.AbilityField, NoteDefaultValues._textDefaults["5eBlack"]);
        SetDefaultValues(utilizeField, myField.UtilizeField, NoteDefaultValues._textDefaults["5eBlack"]);
        SetDefaultValues(craftField, myField.CraftField, NoteDefaultValues._textDefaults["5eBlack"]);
        SetDefaultValues(descriptionField, myField.DescriptionField, NoteDefaultValues._textDefaults["5eBlack"]);

        // Each optional row shows when its flag is set or while editing; with all three flags
        // false and isEditing true, all three rows show.
        abilityField.transform.parent.gameObject.SetActive(myField.ShowAbilityField || isEditing);
        utilizeField.transform.parent.gameObject.SetActive(myField.ShowUtilizeField || isEditing);
        craftField.transform.parent.gameObject.SetActive(myField.ShowCraftField || isEditing);
        // The divider ignores edit mode and depends only on the flags, so in the all-false editing
        // case above it stays hidden.
        divider.SetActive(myField.ShowAbilityField || myField.ShowCraftField || myField.ShowUtilizeField);
        SetEditModeOptions();
    }

    public void ToggleEditMode()
    {
        if (noteWindow.Locked)
        {
            return;
        }

        // Flipping the mode goes through SetDefaultColours so row visibility and the checkboxes
        // are rebuilt together.
        isEditing = !isEditing;

        SetDefaultColours();
    }

    /// <summary>
    /// Shows the three checkboxes only in edit mode and copies each one's state from the matching
    /// flag on the field.
    /// </summary>
    private void SetEditModeOptions()
    {
        toggleAbilityField.SetActive(isEditing);
        toggleAbilityField.GetComponent<DrasavoCheckbox>().SetIsOnWithoutNotify(myField.ShowAbilityField);

        toggleUtilizeField.SetActive(isEditing);
        toggleUtilizeField.GetComponent<DrasavoCheckbox>().SetIsOnWithoutNotify(myField.ShowUtilizeField);

        toggleCraftField.SetActive(isEditing);
        toggleCraftField.GetComponent<DrasavoCheckbox>().SetIsOnWithoutNotify(myField.ShowCraftField);

        // Rows and checkboxes have just been switched on or off, so the block's layout is rebuilt
        // one frame later.
        UIUtilities.RefreshLayoutOneFrameDelay(GetComponent<RectTransform>());
    }

    private void RefreshField()
    {
    }

    void ProcessRightClick(RightClickProperty value)
    {
        if (noteWindow.Locked)
        {
            return;
        }

        // Only the remove command is acted on, and it destroys just this UI object; any other
        // command string is ignored.
        if (value.Command == "remove note field")
        {
            GameObject.Destroy(gameObject);
            return;
        }
    }

    public override int Order
    {
        get
        {
            // Position comes from the parent category's field list, not from the UI hierarchy.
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
    /// The undo point comes before the change so undoing returns to the old flag; Save follows so
    /// the new flag is written.
    /// </summary>
    public void SetShowAbilityField(bool val)
    {
        TriggerUndoPoint();
        myField.SetShowAbilityField(val);
        Save();
    }

    public void SetShowUtilizeField(bool val)
    {
        TriggerUndoPoint();
        myField.SetShowUtilizeField(val);
        Save();
    }

    public void SetShowCraftField(bool val)
    {
        TriggerUndoPoint();
        myField.SetShowCraftField(val);
        Save();
    }

    public void ProcessMouseClick(PointerEventData eventData)
    {
        if (noteWindow.Locked)
        {
            return;
        }

        // Any click that reaches here while the window is unlocked opens the options menu.
        CreateRightClickMenu();
    }

    void CreateRightClickMenu()
    {
        var rMenu = UIUtilities.RightClickMenu("Note field options");

        // The menu is filled with options for this field, its category and the window's note
        // content.
        NoteRightClickFieldOptions.SetRightClickValues(rMenu, myField, parentCategory, NoteWindow.MyNoteContent.As<DrasavoNoteUpgrade>());

        rMenu.OnMenuClosed += RCMenuClosed;

        // RightClickButton2.OnButtonPressed is static; this handler is added each time the menu
        // opens and removed in RCMenuClosed or OnDestroy.
        RightClickButton2.OnButtonPressed += ProcessRightClick;

        noteWindow.SubscribeToRightClick();
    }

    void RCMenuClosed()
    {
        RightClickButton2.OnButtonPressed -= ProcessRightClick;

        noteWindow.RCMenuDestroyed();
    }

    void OnDestroy()
    {
        RightClickButton2.OnButtonPressed -= ProcessRightClick;
        // myField is null when Initialize never ran, and then no update handler was ever added.
        if (myField != null)
        {
            Debug.Log("unsubscribed");
            myField.OnUpdateRequired -= RefreshField;
        }
    }

    public void CreateDraggable()
    {
        if (noteWindow.Locked)
        {
            return;
        }

        // The drag payload wraps the field data with an empty path and a false flag.
        UIUtilities.CreateDraggable(new ContentItem("", myField, false));
    }
}
