/*
 * Drives the editable form for a 5e-style stat block note field, reading from and writing back to
 * a DrasavoNoteFieldStatBlock5e. Initialize binds the field, category and window, makes inputs
 * editable only when the window is unlocked, and then calls SetDefaultColours. SetDefaultColours
 * styles every input, fills it from the field, and rebuilds the ability, action, reaction and
 * legendary action rows from the field's lists. The shared isEditing flag decides which optional
 * rows, checkboxes, add buttons and remove buttons are shown, and ToggleEditMode flips it and
 * rebuilds. Methods that change data call TriggerUndoPoint before the change and Save after it, so
 * each undo step restores the state from before that edit.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using TMPro;
using UnityEngine.UI;
using UnityEngine.EventSystems;
public class DrasavoNoteFieldUIStatBlock5e : DrasavoNoteFieldUIBase, INoteUIRemovableTextField
{
    /// <summary>
    /// The data this form reads and writes. It is set only in Initialize, and nearly every other
    /// method uses it, so Initialize has to run before any of them.
    /// </summary>
    DrasavoNoteFieldStatBlock5e myField;

    #region TextFields
    [Header("Prefab References")]
    public TextStringInputField nameField;
    public TextStringInputField typeField;
    public TextStringInputField armorClassField;
    /// <summary>
    /// Unlike the TextStringInputField entries, this heading and the two hit point number inputs
    /// below are DrasavoInputFields. SetDefaultColours styles them by hand rather than through
    /// SetDefaultValues.
    /// </summary>
    public DrasavoInputField hitPointsHeading;
    public TextStringInputField hitPointsField;
    /// <summary>
    /// The current and maximum hit points are plain integer inputs. Their text is parsed back by
    /// SetHitPointsCurrent and SetHitPointsMaximum.
    /// </summary>
    public DrasavoInputField hitPointsCurrentField;
    public DrasavoInputField hitPointsMaxField;
    /// <summary>
    /// Optional. Initialize skips all indicator setup when this is null, and
    /// SetIndicatorButtonState is only subscribed when it is set.
    /// </summary>
    public DrasavoButton fieldindicatedBtn;
    public TextStringInputField speedField;

    public TextStringInputField statStrField;
    public TextStringInputField statDexField;
    public TextStringInputField statConField;
    public TextStringInputField statIntField;
    public TextStringInputField statWisField;
    public TextStringInputField statChaField;

    public TextStringInputField savingThrowsField;
    public TextStringInputField skillsField;
    public TextStringInputField damageResistancesField;
    public TextStringInputField damageVulnerabilitiesField;
    public TextStringInputField damageImmunitiesField;
    public TextStringInputField conditionImmunitiesField;
    public TextStringInputField sensesField;
    public TextStringInputField languagesField;
    public TextStringInputField challengeField;
    public TextStringInputField proficiencyBonusField;

    [Header("Ability Stuff")]
    public Transform abilityHolder;
    public Transform actionHolder;
    public Transform reactionHolder;
    public Transform legendaryActionHolder;


    /// <summary>
    /// Row components spawned for each text list. Each list is rebuilt in the same order as the
    /// matching list on myField, so an entry's index in one matches its index in the other.
    /// </summary>
    List<RemovableStatBlockTextSection> abilities;
    List<RemovableStatBlockTextSection> actions;
    List<RemovableStatBlockTextSection> reactions;
    List<RemovableStatBlockTextSection> legendaryActions;

    /// <summary>
    /// Section containers that are hidden when their list is empty, unless edit mode is on.
    /// </summary>
    public GameObject actionSection;
    public GameObject reactionSection;
    public GameObject legendaryActionSection;
    #endregion

    /// <summary>
    /// Starts false. Only ToggleEditMode changes it, and only SetDefaultColours and
    /// SetEditModeOptions read it.
    /// </summary>
    bool isEditing;

    [Header("Edit Mode Stuff")]
    public GameObject editButton;
    /// <summary>
    /// Checkboxes that switch the optional text rows on or off. They are visible only in edit mode.
    /// </summary>
    public GameObject toggleSavingThrowsField;
    public GameObject toggleDamageResistanceField;
    public GameObject toggleDamageVulnerabilitiesField;
    public GameObject toggleDamageImmunitiesField;
    public GameObject toggleConditionsField;

    public GameObject addAbilityBtn;
    public GameObject addActionBtn;
    public GameObject addReactionBtn;
    public GameObject addLegendaryActionBtn;

    /// <summary>
    /// The two images the hit point indicator button swaps between, depending on whether the stat
    /// is indicated.
    /// </summary>
    public Sprite statVisibleSprite;
    public Sprite statNotShownSprite;

    /// <summary>
    /// Prevents RefreshField from being added to OnUpdateRequired a second time if Initialize runs
    /// again on the same component.
    /// </summary>
    bool refreshSubscribed;

    /// <summary>
    /// Binds this form to its field and window, applies the lock state to every input, and builds
    /// the full display. The window's Locked value is read once here for each control.
    /// </summary>
    public void Initialize(DrasavoNoteFieldStatBlock5e field, DrasavoNoteFieldCategory pCategory, StandaloneNoteWindow window)
    {
        myField = field;
        parentCategory = pCategory;
        noteWindow = window;

        // Routes clicks from each click reader to ProcessClick, which opens the field's context
        // menu.
        foreach (PassClickToOther clickReader in clickReaders)
            clickReader.MouseClickSubscribe(ProcessClick);

        nameField.interactable = !window.Locked;
        typeField.interactable = !window.Locked;
        armorClassField.interactable = !window.Locked;
        hitPointsField.interactable = !window.Locked;
        speedField.interactable = !window.Locked;
        statStrField.interactable = !window.Locked;
        statDexField.interactable = !window.Locked;
        statConField.interactable = !window.Locked;
        statIntField.interactable = !window.Locked;
        statWisField.interactable = !window.Locked;
        statChaField.interactable = !window.Locked;
        savingThrowsField.interactable = !window.Locked;
        skillsField.interactable = !window.Locked;
        damageResistancesField.interactable = !window.Locked;
        damageImmunitiesField.interactable = !window.Locked;
        damageVulnerabilitiesField.interactable = !window.Locked;
        conditionImmunitiesField.interactable = !window.Locked;
        sensesField.interactable = !window.Locked;
        languagesField.interactable = !window.Locked;
        challengeField.interactable = !window.Locked;
        proficiencyBonusField.interactable = !window.Locked;

        // A locked window hides the edit toggle and the drag handle, so neither edit mode nor
        // reordering can be reached.
        editButton.SetActive(!window.Locked);
        mainDragPoint.SetActive(!window.Locked);

        


        if (!refreshSubscribed)
        {
            myField.OnUpdateRequired += RefreshField;
            refreshSubscribed = true;
        }


        // The lists start empty here. SetDefaultColours later replaces them with rebuilt lists.
        abilities = new List<RemovableStatBlockTextSection>();
        actions = new List<RemovableStatBlockTextSection>();
        reactions = new List<RemovableStatBlockTextSection>();
        legendaryActions = new List<RemovableStatBlockTextSection>();

        // The one-argument overload runs before the styling and rebuild pass below.
        Initialize(myField);

        SetDefaultColours();

        // This loop has to come after SetDefaultColours, because that call destroys and respawns
        // every row. Lock settings applied earlier would be lost on the new rows.
        foreach (RemovableStatBlockTextSection ability in abilities)
            ability.textField.interactable = !window.Locked;

        foreach(RemovableStatBlockTextSection action in actions)
            action.textField.interactable = !window.Locked;

        foreach (RemovableStatBlockTextSection reaction in reactions)
            reaction.textField.interactable = !window.Locked;

        foreach (RemovableStatBlockTextSection action in legendaryActions)
            action.textField.interactable = !window.Locked;



        if (fieldindicatedBtn != null)
        {
            // The button's starting state comes from whether the note currently indicates this
            // field's tracked hit points.
            fieldindicatedBtn.toggledOn = window.MyNoteContent.As<DrasavoNoteUpgrade>().StatIsIndicated(myField.TrackedHitPointsField);
            fieldindicatedBtn.GetComponent<DrasavoUIImage>().sprite = fieldindicatedBtn.toggledOn ? statVisibleSprite : statNotShownSprite;
            fieldindicatedBtn.RefreshButton();

            // Removing the handler before adding it keeps exactly one subscription even if
            // Initialize runs repeatedly. Removing a handler that was never added does nothing in
            // C#.
            myField.TrackedHitPointsField.OnStatIndicatorStateChanged -= SetIndicatorButtonState;
            myField.TrackedHitPointsField.OnStatIndicatorStateChanged += SetIndicatorButtonState;
        }

    }

    /// <summary>
    /// Applies the character style first, then the stored text, and makes the input's background
    /// transparent so only the text shows.
    /// </summary>
    void SetDefaultValues(TextStringInputField field, DrasavoTextString s, DrasavoTextCharacter defaultSettings)
    {
        field.SetDefaultCharacterProperties(defaultSettings);
        field.SetText(s);
        field.image.color = Color.clear;
    }

    /// <summary>
    /// Despite its name, this is the full rebuild. It restyles and refills every input, shows or
    /// hides the optional rows, respawns all four row lists, and finishes by updating the edit-mode
    /// controls.
    /// </summary>
    void SetDefaultColours()
    {
        
        SetDefaultValues(nameField, myField.NameField, NoteDefaultValues._textDefaults["5eHeading"]);
        SetDefaultValues(typeField, myField.TypeField, NoteDefaultValues._textDefaults["5eBlackItalic"]);
        SetDefaultValues(armorClassField, myField.ArmorClassField, NoteDefaultValues._textDefaults["5eRed"]);

        SetDefaultValues(hitPointsField, myField.HitPointsField, NoteDefaultValues._textDefaults["5eRed"]);

        // The hit point heading and number inputs get the same red text at size 32 with the 5e
        // font. They are not backed by a text string, so their text is assigned directly.
        hitPointsHeading.OverrideDefaultBGColour(Color.clear);
        hitPointsHeading.text = "Hit points";
        hitPointsHeading.OverrideDefaultColour(NoteDefaultValues._textDefaults["5eRed"].ColorReal);
        hitPointsHeading.OverrideDefaultTextSize(32);
        hitPointsHeading.fontAsset = FontReference.instance.dnd5eText;
        hitPointsHeading.textComponent.fontStyle = FontStyles.Bold;

        hitPointsCurrentField.OverrideDefaultBGColour(Color.clear);
        hitPointsCurrentField.OverrideDefaultColour(NoteDefaultValues._textDefaults["5eRed"].ColorReal);
        hitPointsCurrentField.OverrideDefaultTextSize(32);
        hitPointsCurrentField.fontAsset = FontReference.instance.dnd5eText;
        // The integers are shown as plain text. For example, a current value of 27 and a maximum
        // of 45 display as "27" and "45".
        hitPointsCurrentField.text = myField.HitPointsCurrent.ToString();

        hitPointsMaxField.OverrideDefaultBGColour(Color.clear);
        hitPointsMaxField.OverrideDefaultColour(NoteDefaultValues._textDefaults["5eRed"].ColorReal);
        hitPointsMaxField.OverrideDefaultTextSize(32);
        hitPointsMaxField.fontAsset = FontReference.instance.dnd5eText;
        hitPointsMaxField.text = myField.HitPointsMax.ToString();

        SetDefaultValues(speedField, myField.SpeedField, NoteDefaultValues._textDefaults["5eRed"]);

        SetDefaultValues(savingThrowsField, myField.SavingThrowsField, NoteDefaultValues._textDefaults["5eRed"]);
        SetDefaultValues(skillsField, myField.SkillsField, NoteDefaultValues._textDefaults["5eRed"]);
        SetDefaultValues(damageResistancesField, myField.DamageResistancesField, NoteDefaultValues._textDefaults["5eRed"]);
        SetDefaultValues(damageVulnerabilitiesField, myField.DamageVulnerabilitiesField, NoteDefaultValues._textDefaults["5eRed"]);
        SetDefaultValues(damageImmunitiesField, myField.DamageImmunitiesField, NoteDefaultValues._textDefaults["5eRed"]);
        SetDefaultValues(conditionImmunitiesField, myField.ConditionImmunitiesField, NoteDefaultValues._textDefaults["5eRed"]);
        SetDefaultValues(sensesField, myField.SensesField, NoteDefaultValues._textDefaults["5eRed"]);
        SetDefaultValues(languagesField, myField.LanguagesField, NoteDefaultValues._textDefaults["5eRed"]);
        SetDefaultValues(challengeField, myField.ChallengeField, NoteDefaultValues._textDefaults["5eRed"]);
        SetDefaultValues(proficiencyBonusField, myField.ProficiencyBonusField, NoteDefaultValues._textDefaults["5eRed"]);

        SetDefaultValues(statStrField, myField.StrField, NoteDefaultValues._textDefaults["5eRed"]);
        SetDefaultValues(statDexField, myField.DexField, NoteDefaultValues._textDefaults["5eRed"]);
        SetDefaultValues(statConField, myField.ConField, NoteDefaultValues._textDefaults["5eRed"]);
        SetDefaultValues(statIntField, myField.IntField, NoteDefaultValues._textDefaults["5eRed"]);
        SetDefaultValues(statWisField, myField.WisField, NoteDefaultValues._textDefaults["5eRed"]);
        SetDefaultValues(statChaField, myField.ChaField, NoteDefaultValues._textDefaults["5eRed"]);

        // Each optional row, addressed through its input's parent object, shows when its flag on
        // myField is set. In edit mode all five rows show, so hidden ones can still be filled in
        // and switched on.
        savingThrowsField.transform.parent.gameObject.SetActive(myField.SavingThrowsFieldActive || isEditing);
        damageResistancesField.transform.parent.gameObject.SetActive(myField.DamageResistancesFieldActive || isEditing);
        damageVulnerabilitiesField.transform.parent.gameObject.SetActive(myField.DamageVulnerabilitiesFieldActive || isEditing);
        damageImmunitiesField.transform.parent.gameObject.SetActive(myField.DamageImmunitiesFieldActive || isEditing);
        conditionImmunitiesField.transform.parent.gameObject.SetActive(myField.ConditionImmunitiesFieldActive || isEditing);




        // Existing rows are destroyed and the list replaced before spawning new ones. Without
        // this, each rebuild would append duplicates of every row.
        UIUtilities.ClearButtons(abilityHolder);
        abilities = new List<RemovableStatBlockTextSection>();

        UIUtilities.ClearButtons(actionHolder);
        actions = new List<RemovableStatBlockTextSection>();

        UIUtilities.ClearButtons(reactionHolder);
        reactions = new List<RemovableStatBlockTextSection>();

        UIUtilities.ClearButtons(legendaryActionHolder);
        legendaryActions = new List<RemovableStatBlockTextSection>();

        // The abilities container has no visibility rule here, unlike actions, reactions and
        // legendary actions below.
        foreach (DrasavoTextString txt in myField.Abilities)
        {
            GameObject abilityObj = Instantiate(GameObjectReference.instance.noteFieldRemovableTextSection, abilityHolder);
            SetDefaultValues(abilityObj.GetComponent<RemovableStatBlockTextSection>().textField, txt, NoteDefaultValues._textDefaults["5eBlack"]);
            // The section name given here is what RemoveTextSection later switches on to find the
            // list to remove from.
            abilityObj.GetComponent<RemovableStatBlockTextSection>().Initialize("ability", this);
            abilities.Add(abilityObj.GetComponent<RemovableStatBlockTextSection>());
        }


        // With zero actions and edit mode off, the section is hidden. With zero actions and edit
        // mode on, it stays visible so the add button can be reached.
        actionSection.SetActive(myField.Actions.Count > 0 || isEditing);
        foreach (DrasavoTextString txt in myField.Actions)
        {
            GameObject abilityObj = Instantiate(GameObjectReference.instance.noteFieldRemovableTextSection, actionHolder);
            SetDefaultValues(abilityObj.GetComponent<RemovableStatBlockTextSection>().textField, txt, NoteDefaultValues._textDefaults["5eBlack"]);
            abilityObj.GetComponent<RemovableStatBlockTextSection>().Initialize("action", this);
            actions.Add(abilityObj.GetComponent<RemovableStatBlockTextSection>());
        }

        reactionSection.SetActive(myField.Reactions.Count > 0 || isEditing);
        foreach (DrasavoTextString txt in myField.Reactions)
        {
            GameObject abilityObj = Instantiate(GameObjectReference.instance.noteFieldRemovableTextSection, reactionHolder);
            SetDefaultValues(abilityObj.GetComponent<RemovableStatBlockTextSection>().textField, txt, NoteDefaultValues._textDefaults["5eBlack"]);
            abilityObj.GetComponent<RemovableStatBlockTextSection>().Initialize("reaction", this);
            reactions.Add(abilityObj.GetComponent<RemovableStatBlockTextSection>());
        }


        legendaryActionSection.SetActive(myField.LegendaryAbilities.Count > 0 || isEditing);
        foreach (DrasavoTextString txt in myField.LegendaryAbilities)
        {
            GameObject abilityObj = Instantiate(GameObjectReference.instance.noteFieldRemovableTextSection, legendaryActionHolder);
            SetDefaultValues(abilityObj.GetComponent<RemovableStatBlockTextSection>().textField, txt, NoteDefaultValues._textDefaults["5eBlack"]);
            abilityObj.GetComponent<RemovableStatBlockTextSection>().Initialize("legendary action", this);
            legendaryActions.Add(abilityObj.GetComponent<RemovableStatBlockTextSection>());
        }

        // Runs last because it shows or hides the remove control on the rows that were just
        // spawned.
        SetEditModeOptions();

    }

    /// <summary>
    /// Shows or hides the edit-only controls to match isEditing. SetIsOnWithoutNotify syncs each
    /// checkbox to the stored flag without firing its change callback, so no extra undo point or
    /// save is made.
    /// </summary>
    void SetEditModeOptions()
    {
        toggleConditionsField.SetActive(isEditing);
        toggleConditionsField.GetComponent<DrasavoCheckbox>().SetIsOnWithoutNotify(myField.ConditionImmunitiesFieldActive);
        toggleDamageImmunitiesField.SetActive(isEditing);
        toggleDamageImmunitiesField.GetComponent<DrasavoCheckbox>().SetIsOnWithoutNotify(myField.DamageImmunitiesFieldActive);
        toggleDamageResistanceField.SetActive(isEditing);
        toggleDamageResistanceField.GetComponent<DrasavoCheckbox>().SetIsOnWithoutNotify(myField.DamageResistancesFieldActive);
        toggleDamageVulnerabilitiesField.SetActive(isEditing);
        toggleDamageVulnerabilitiesField.GetComponent<DrasavoCheckbox>().SetIsOnWithoutNotify(myField.DamageVulnerabilitiesFieldActive);
        toggleSavingThrowsField.SetActive(isEditing);
        toggleSavingThrowsField.GetComponent<DrasavoCheckbox>().SetIsOnWithoutNotify(myField.SavingThrowsFieldActive);

        addAbilityBtn.SetActive(isEditing);
        addActionBtn.SetActive(isEditing);
        addReactionBtn.SetActive(isEditing);
        addLegendaryActionBtn.SetActive(isEditing);

        foreach (RemovableStatBlockTextSection textSection in abilities)
            textSection.removeTextObj.SetActive(isEditing);

        foreach (RemovableStatBlockTextSection textSection in actions)
            textSection.removeTextObj.SetActive(isEditing);

        foreach (RemovableStatBlockTextSection textSection in reactions)
            textSection.removeTextObj.SetActive(isEditing);

        foreach (RemovableStatBlockTextSection textSection in legendaryActions)
            textSection.removeTextObj.SetActive(isEditing);

        // The layout refresh is delayed by one frame so that objects activated or spawned in this
        // frame are included in the size calculation.
        UIUtilities.RefreshLayoutOneFrameDelay(GetComponent<RectTransform>());
    }

    /// <summary>
    /// Flips edit mode and runs the full rebuild, which reapplies row visibility and the edit-mode
    /// controls.
    /// </summary>
    public void ToggleEditMode()
    {
        isEditing = !isEditing;

        SetDefaultColours();
    }

    /// <summary>
    /// Each of these section toggles records an undo point, updates the flag on myField, and saves.
    /// The method does not change which rows are visible itself.
    /// </summary>
    public void ToggleSavingThrowsSection(bool val)
    {
        TriggerUndoPoint();
        myField.SetSavingThrowsFieldActive(val);

        Save();
    }

    public void ToggleDamageResistancesSection(bool val)
    {
        TriggerUndoPoint();

        myField.SetDamageResistancesFieldActive(val);

        Save();
    }

    public void ToggleDamageVulnerabilitiesSection(bool val)
    {
        TriggerUndoPoint();
        myField.SetDamageVulnerabilitiesFieldActive(val);

        Save();
    }

    public void ToggleDamageImmunitiesSection(bool val)
    {
        TriggerUndoPoint();
        myField.SetDamageImmunitiesFieldActive(val);

        Save();
    }

    public void ToggleConditionImmunitiesSection(bool val)
    {
        TriggerUndoPoint();

        myField.SetConditionImmunitiesFieldActive(val);


        Save();
    }

    /// <summary>
    /// Adds an empty entry to the field's abilities, then respawns only the ability rows so the new
    /// entry gets its own row. The other three lists are left untouched.
    /// </summary>
    public void AddAbility()
    {
        TriggerUndoPoint();
        myField.CreateNewAbilityField();


        UIUtilities.ClearButtons(abilityHolder);
        abilities = new List<RemovableStatBlockTextSection>();

        foreach (DrasavoTextString txt in myField.Abilities)
        {
            GameObject abilityObj = Instantiate(GameObjectReference.instance.noteFieldRemovableTextSection, abilityHolder);
            SetDefaultValues(abilityObj.GetComponent<RemovableStatBlockTextSection>().textField, txt, NoteDefaultValues._textDefaults["5eBlack"]);
            abilityObj.GetComponent<RemovableStatBlockTextSection>().Initialize("ability", this);
            abilities.Add(abilityObj.GetComponent<RemovableStatBlockTextSection>());
        }

        Save();

        UIUtilities.RefreshLayoutOneFrameDelay(GetComponent<RectTransform>());
    }

    /// <summary>
    /// Same pattern as AddAbility, applied to the actions list and its container.
    /// </summary>
    public void AddAction()
    {
        TriggerUndoPoint();
        myField.CreateNewActionField();


        UIUtilities.ClearButtons(actionHolder);
        actions = new List<RemovableStatBlockTextSection>();

        foreach (DrasavoTextString txt in myField.Actions)
        {
            GameObject abilityObj = Instantiate(GameObjectReference.instance.noteFieldRemovableTextSection, actionHolder);
            SetDefaultValues(abilityObj.GetComponent<RemovableStatBlockTextSection>().textField, txt, NoteDefaultValues._textDefaults["5eBlack"]);
            abilityObj.GetComponent<RemovableStatBlockTextSection>().Initialize("action", this);
            actions.Add(abilityObj.GetComponent<RemovableStatBlockTextSection>());
        }

        Save();
        UIUtilities.RefreshLayoutOneFrameDelay(GetComponent<RectTransform>());

    }
    /// <summary>
    /// Same pattern as AddAbility, applied to the reactions list and its container.
    /// </summary>
    public void AddReaction()
    {
        TriggerUndoPoint();
        myField.CreateNewReactionField();


        UIUtilities.ClearButtons(reactionHolder);
        reactions = new List<RemovableStatBlockTextSection>();

        foreach (DrasavoTextString txt in myField.Reactions)
        {
            GameObject abilityObj = Instantiate(GameObjectReference.instance.noteFieldRemovableTextSection, reactionHolder);
            SetDefaultValues(abilityObj.GetComponent<RemovableStatBlockTextSection>().textField, txt, NoteDefaultValues._textDefaults["5eBlack"]);
            abilityObj.GetComponent<RemovableStatBlockTextSection>().Initialize("reaction", this);
            reactions.Add(abilityObj.GetComponent<RemovableStatBlockTextSection>());
        }

        Save();

        UIUtilities.RefreshLayoutOneFrameDelay(GetComponent<RectTransform>());
    }

    /// <summary>
    /// Same pattern as AddAbility, applied to the legendary actions list, which myField stores as
    /// LegendaryAbilities.
    /// </summary>
    public void AddLegendaryAction()
    {
        TriggerUndoPoint();
        myField.CreateNewLegendaryActionField();


        UIUtilities.ClearButtons(legendaryActionHolder);
        legendaryActions = new List<RemovableStatBlockTextSection>();

        foreach (DrasavoTextString txt in myField.LegendaryAbilities)
        {
            GameObject abilityObj = Instantiate(GameObjectReference.instance.noteFieldRemovableTextSection, legendaryActionHolder);
            SetDefaultValues(abilityObj.GetComponent<RemovableStatBlockTextSection>().textField, txt, NoteDefaultValues._textDefaults["5eBlack"]);
            abilityObj.GetComponent<RemovableStatBlockTextSection>().Initialize("legendary action", this);
            legendaryActions.Add(abilityObj.GetComponent<RemovableStatBlockTextSection>());
        }

        Save();

        UIUtilities.RefreshLayoutOneFrameDelay(GetComponent<RectTransform>());
    }

    /// <summary>
    /// section is compared in lower case against the names passed to Initialize when building. Any
    /// other name changes no data, but still saves. Removal goes by the DrasavoTextString instance
    /// the text field holds. If that instance is not in the list, nothing is removed.
    /// </summary>
    public void RemoveTextSection(string section, RemovableStatBlockTextSection textField)
    {
        // The undo point is recorded before the removal, so undoing restores the removed entry.
        TriggerUndoPoint();
        switch (section.ToLower())
        {
            case "ability":
                myField.Abilities.Remove(textField.textField.myText);
                break;

            case "action":
                myField.Actions.Remove(textField.textField.myText);
                break;

            case "reaction":
                myField.Reactions.Remove(textField.textField.myText);
                break;

            case "legendary action":
                myField.LegendaryAbilities.Remove(textField.textField.myText);
                break;
        }

        Save();

        UIUtilities.RefreshLayoutOneFrameDelay(GetComponent<RectTransform>());
    }

    /// <summary>
    /// Input that is not an integer, such as "abc" or an empty string, returns without changing or
    /// saving anything. "12" stores 12, and "-3" also parses and is stored.
    /// </summary>
    public void SetHitPointsCurrent(string s)
    {
        int newVal;
        if (!int.TryParse(s, out newVal))
            return;

        myField.SetHitPointsCurrent(newVal);
        Save();
    }

    /// <summary>
    /// Uses the same parsing rule as SetHitPointsCurrent, but writes the maximum instead.
    /// </summary>
    public void SetHitPointsMaximum(string s)
    {
        int newVal;
        if (!int.TryParse(s, out newVal))
            return;

        myField.SetHitPointsMax(newVal);
        Save();
    }

    /// <summary>
    /// Asks the note to indicate this field's hit points and saves, without an undo point. The
    /// button's look is not changed here; it updates through OnStatIndicatorStateChanged, which
    /// calls SetIndicatorButtonState.
    /// </summary>
    public void ToggleHitPointsVisible()
    {
        noteWindow.MyNoteContent.As<DrasavoNoteUpgrade>().SetIndicatedStat(myField.TrackedHitPointsField);
        noteWindow.SaveNote();
    }


    /// <summary>
    /// Keeps the indicator button's toggle state and sprite in step with the value reported by the
    /// tracked hit points field.
    /// </summary>
    void SetIndicatorButtonState(bool val)
    {
        fieldindicatedBtn.toggledOn = val;
        fieldindicatedBtn.GetComponent<DrasavoUIImage>().sprite = fieldindicatedBtn.toggledOn ? statVisibleSprite : statNotShownSprite;
        fieldindicatedBtn.RefreshButton();
    }

    void RefreshField()
    {
    }

    #region Right Click
    /// <summary>
    /// Handles a choice from the context menu. It does nothing while the window is locked, and acts
    /// only on the "remove note field" command, by destroying this form's GameObject.
    /// </summary>
    void ProcessRightClick(RightClickProperty value)
    {
        if (noteWindow.Locked)
            return;

        if (value.Command == "remove note field")
            Destroy(gameObject);
    }
    #endregion

    /// <summary>
    /// This form's position comes from the order of myField within its parent category's fields.
    /// </summary>
    public override int Order
    {
        get
        {
            return parentCategory.GetFields.GetOrderForEntry(myField);
        }
    }

    /// <summary>
    /// Thin wrappers so that the rows spawned by this form can save and record undo points through
    /// the owning window.
    /// </summary>
    public void Save() => noteWindow.SaveNote();
    public void TriggerUndoPoint() => noteWindow.TriggerUndoPoint();
    #region Right Click
    /// <summary>
    /// Opens the context menu for this field unless the window is locked. The handler on the static
    /// RightClickButton2 event stays subscribed until the menu closes, and RCMenuClosed then
    /// removes it.
    /// </summary>
    public void ProcessClick(PointerEventData eventData)
    {
        if (noteWindow.Locked)
            return;

        RightClickMenu2 menu = UIUtilities.RightClickMenu("Note field options");
        NoteRightClickFieldOptions.SetRightClickValues(menu, myField, parentCategory, NoteWindow.MyNoteContent.As<DrasavoNoteUpgrade>());

        menu.OnMenuClosed += RCMenuClosed;
        RightClickButton2.OnButtonPressed += ProcessRightClick;
        noteWindow.SubscribeToRightClick();
    }
    /// <summary>
    /// Detaches the menu handler so that later menu presses elsewhere do not reach this form, then
    /// notifies the window that the menu is gone.
    /// </summary>
    void RCMenuClosed()
    {
        RightClickButton2.OnButtonPressed -= ProcessRightClick;
        noteWindow.RCMenuDestroyed();
    }
    #endregion

    /// <summary>
    /// Removes every handler this form added. If the object is destroyed while its menu is open, or
    /// while myField outlives it, the static event and the field's events would otherwise still
    /// reach this destroyed component.
    /// </summary>
    void OnDestroy()
    {
        RightClickButton2.OnButtonPressed -= ProcessRightClick;
        if (myField != null)
        {
            Debug.Log("unsubscribed");
            myField.OnUpdateRequired -= RefreshField;
            myField.TrackedHitPointsField.OnStatIndicatorStateChanged -= SetIndicatorButtonState;
        }
    }

    /// <summary>
    /// Starts a drag carrying this field, with an empty label. It is blocked while the window is
    /// locked.
    /// </summary>
    public void CreateDraggable()
    {
        if (noteWindow.Locked)
            return;

        UIUtilities.CreateDraggable(new ContentItem("", myField, false));
    }

}
