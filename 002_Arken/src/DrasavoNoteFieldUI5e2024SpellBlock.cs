/*
 * Drives the UI for a spell block in a note, binding eleven rich-text inputs to a
 * DrasavoNoteField5e2024SpellBlock. Initialize stores the field, category and window, sets every
 * input's interactable state from the window lock and then styles and fills them all through
 * SetDefaultColours. Unlike the item block, it has no edit mode or optional rows. Clicks open a
 * right-click menu that subscribes to the static button event while it is open, and a remove
 * command from that menu destroys the block's UI object.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class DrasavoNoteFieldUI5e2024SpellBlock : DrasavoNoteFieldUIBase
{
    private DrasavoNoteField5e2024SpellBlock myField;

    public TextStringInputField nameField;
    public TextStringInputField typeField;
    public TextStringInputField spellLevelField;
    public TextStringInputField castingTimeField;
    public TextStringInputField rangeField;
    public TextStringInputField componentsField;
    public TextStringInputField durationField;

    public TextStringInputField schoolField;

    public TextStringInputField attackSaveField;
    public TextStringInputField damageEffectField;

    public TextStringInputField descriptionField;

    bool refreshSubscribed = false;

    public void Initialize(DrasavoNoteField5e2024SpellBlock field, DrasavoNoteFieldCategory pCategory, StandaloneNoteWindow window)
    {
        myField = field;
        parentCategory = pCategory;
        // The remaining members read myField, parentCategory and noteWindow, so these assignments
        // must come first.
        noteWindow = window;
        foreach (PassClickToOther p in clickReaders)
        {
            // Clicks from each reader go to ProcessClick, which builds the options menu itself.
            p.MouseClickSubscribe(ProcessClick);
        }

        nameField.interactable = !window.Locked;
        typeField.interactable = !window.Locked;
        spellLevelField.interactable = !window.Locked;
        castingTimeField.interactable = !window.Locked;
        rangeField.interactable = !window.Locked;
        componentsField.interactable = !window.Locked;
        durationField.interactable = !window.Locked;

        schoolField.interactable = !window.Locked;

        attackSaveField.interactable = !window.Locked;
        damageEffectField.interactable = !window.Locked;

        descriptionField.interactable = !window.Locked;

        // The drag handle is hidden in a locked window, and CreateDraggable also checks the lock.
        mainDragPoint.SetActive(!window.Locked);

        // This guard keeps a second Initialize from adding RefreshField again, which matches the
        // single removal in OnDestroy.
        if (!refreshSubscribed)
        {
            myField.OnUpdateRequired += RefreshField;
            refreshSubscribed = true;
        }

        Initialize(myField);

        SetDefaultColours();
    }

    /// <summary>
    /// Applies a style preset to one input, loads its stored text and makes its background image
    /// transparent.
    /// </summary>
    private void SetDefaultValues(TextStringInputField field, DrasavoTextString s, DrasavoTextCharacter defaultSettings)
    {
        field.SetDefaultCharacterProperties(defaultSettings);
        field.SetText(s);

        field.image.color = Color.clear;
    }

    private void SetDefaultColours()
    {
        // The name uses the heading preset and the type line the italic preset; every other input,
        // the description included, uses the plain black preset.
        SetDefaultValues(nameField, myField.NameField, NoteDefaultValues._textDefaults["5eHeading"]);
        SetDefaultValues(typeField, myField.TypeField, NoteDefaultValues._textDefaults["5eBlackItalic"]);
        SetDefaultValues(spellLevelField, myField.SpellLevelField, NoteDefaultValues._textDefaults["5eBlack"]);
        SetDefaultValues(castingTimeField, myField.CastingTimeField, NoteDefaultValues._textDefaults["5eBlack"]);
        SetDefaultValues(rangeField, myField.RangeAreaField, NoteDefaultValues._textDefaults["5eBlack"]);
        SetDefaultValues(componentsField, myField.ComponentsField, NoteDefaultValues._textDefaults["5eBlack"]);
        SetDefaultValues(durationField, myField.DurationField, NoteDefaultValues._textDefaults["5eBlack"]);

        SetDefaultValues(schoolField, myField.SchoolField, NoteDefaultValues._textDefaults["5eBlack"]);

        SetDefaultValues(attackSaveField, myField.AttackSaveField, NoteDefaultValues._textDefaults["5eBlack"]);
        SetDefaultValues(damageEffectField, myField.DamageEffectField, NoteDefaultValues._textDefaults["5eBlack"]);


        SetDefaultValues(descriptionField, myField.DescriptionField, NoteDefaultValues._textDefaults["5eBlack"]);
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

        // Only this command is handled, and it removes just the UI object; other commands fall
        // through.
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
            // The block's order is its entry's position in the parent category's field list.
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
    /// When the window is unlocked, each click builds a fresh options menu for this field.
    /// </summary>
    public void ProcessClick(PointerEventData eventData)
    {
        if (noteWindow.Locked)
        {
            return;
        }

        var rMenu = UIUtilities.RightClickMenu("Note field options");

        NoteRightClickFieldOptions.SetRightClickValues(rMenu, myField, parentCategory, NoteWindow.MyNoteContent.As<DrasavoNoteUpgrade>());

        rMenu.OnMenuClosed += RCMenuClosed;

        // The static handler stays attached only while the menu is open; RCMenuClosed and
        // OnDestroy remove it.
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

        // A block destroyed before Initialize has a null myField and no RefreshField handler to
        // remove.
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

        // The drag payload carries the spell field with an empty path and a false flag.
        UIUtilities.CreateDraggable(new ContentItem("", myField, false));
    }
}
