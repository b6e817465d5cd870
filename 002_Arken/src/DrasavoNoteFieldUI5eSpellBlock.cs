/*
 * Binds a spell-block note field to a card of ten text inputs and turns off input, the drag handle
 * and the options menu while the note window is locked. Initialize stores the field, category and
 * window, subscribes the click readers, registers with the base class and fills each input from
 * the matching spell part with a default text style. A click builds the options menu and routes
 * its button presses through a static event until the menu closes or the card is destroyed; the
 * remove command destroys the card.
 */
using TMPro;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.EventSystems;
using UnityEngine.UI;

/// <summary>
/// Card for a spell block: ten text inputs bound to a DrasavoNoteField5eSpellBlock. Input, dragging
/// and the menu are disabled while the note window is locked.
/// </summary>
public class DrasavoNoteFieldUI5eSpellBlock : DrasavoNoteFieldUIBase
{
    /// <summary>
    /// The spell data this card edits; Initialize must set it before any other method runs.
    /// </summary>
    private DrasavoNoteField5eSpellBlock myField;

    public TextStringInputField nameField;
    public TextStringInputField typeField;
    public TextStringInputField castingTimeField;
    public TextStringInputField rangeField;
    public TextStringInputField componentsField;
    public TextStringInputField durationField;
    public TextStringInputField attackSaveField;
    public TextStringInputField damageEffectField;
    public TextStringInputField descriptionField;
    public TextStringInputField atHigherLevelsField;

    /// <summary>
    /// Keeps a repeated Initialize call from subscribing RefreshField to OnUpdateRequired twice.
    /// </summary>
    private bool refreshSubscribed = false;

    public void Initialize(DrasavoNoteField5eSpellBlock field, DrasavoNoteFieldCategory pCategory, StandaloneNoteWindow window)
    {
        myField = field;
        parentCategory = pCategory;
        noteWindow = window;

        foreach (PassClickToOther clickReader in clickReaders)
            clickReader.MouseClickSubscribe(ProcessClick);

        // All ten inputs share one lock check; a new input must be added here and in
        // SetDefaultColours to follow the lock and get its text.
        nameField.interactable = !window.Locked;
        typeField.interactable = !window.Locked;
        castingTimeField.interactable = !window.Locked;
        rangeField.interactable = !window.Locked;
        componentsField.interactable = !window.Locked;
        durationField.interactable = !window.Locked;
        attackSaveField.interactable = !window.Locked;
        damageEffectField.interactable = !window.Locked;
        descriptionField.interactable = !window.Locked;
        atHigherLevelsField.interactable = !window.Locked;

        mainDragPoint.SetActive(!window.Locked);

        if (!refreshSubscribed)
        {
            myField.OnUpdateRequired += RefreshField;
            refreshSubscribed = true;
        }

        // Runs the base overload after myField is set, so the removal subscription and object link
        // use this field.
        Initialize(myField);

        SetDefaultColours();
    }

    private void SetDefaultValues(TextStringInputField field, DrasavoTextString s, DrasavoTextCharacter defaultSettings)
    {
        field.SetDefaultCharacterProperties(defaultSettings);
        field.SetText(s);
        field.image.color = Color.clear;
    }

    private void SetDefaultColours()
    {
        // The name takes the heading style and the type the italic style; the other eight inputs
        // share the plain style.
        SetDefaultValues(nameField, myField.NameField, NoteDefaultValues._textDefaults["5eHeading"]);
        SetDefaultValues(typeField, myField.TypeField, NoteDefaultValues._textDefaults["5eBlackItalic"]);
        SetDefaultValues(castingTimeField, myField.CastingTimeField, NoteDefaultValues._textDefaults["5eBlack"]);
        SetDefaultValues(rangeField, myField.RangeField, NoteDefaultValues._textDefaults["5eBlack"]);
        SetDefaultValues(componentsField, myField.ComponentsField, NoteDefaultValues._textDefaults["5eBlack"]);
        SetDefaultValues(durationField, myField.DurationField, NoteDefaultValues._textDefaults["5eBlack"]);
        SetDefaultValues(attackSaveField, myField.AttackSaveField, NoteDefaultValues._textDefaults["5eBlack"]);
        SetDefaultValues(damageEffectField, myField.DamageEffectField, NoteDefaultValues._textDefaults["5eBlack"]);
        SetDefaultValues(descriptionField, myField.DescriptionField, NoteDefaultValues._textDefaults["5eBlack"]);
        // This input reads from HigherLevelsField.
        SetDefaultValues(atHigherLevelsField, myField.HigherLevelsField, NoteDefaultValues._textDefaults["5eBlack"]);
    }

    private void RefreshField()
    {

    }

    private void ProcessRightClick(RightClickProperty value)
    {
        if (noteWindow.Locked)
            return;

        // The lock is checked again when the button is pressed; only the remove command is acted
        // on.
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

    public void ProcessClick(PointerEventData eventData)
    {
        if (noteWindow.Locked)
            return;

        // Builds the menu inline, filling it with the options for this field in its category.
        RightClickMenu2 rcMenu = UIUtilities.RightClickMenu("Note field options");

        NoteRightClickFieldOptions.SetRightClickValues(rcMenu, myField, parentCategory, noteWindow.MyNoteContent.As<DrasavoNoteUpgrade>());

        rcMenu.OnMenuClosed += RCMenuClosed;
        // Static event: this handler stays attached until RCMenuClosed or OnDestroy takes it off.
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
