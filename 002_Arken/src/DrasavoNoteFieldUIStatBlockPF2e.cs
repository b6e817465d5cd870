/*
 * Shows and edits one stat block bound to a DrasavoNoteFieldStatBlock5e model: fixed inputs, six
 * ability-score inputs, four optional sections with on/off checkboxes, and four lists of removable
 * rows (abilities, actions, reactions, legendary actions). Initialize stores the model, category
 * and window, then SetDefaultColours rebuilds everything from the model and ends with
 * SetEditModeOptions. Section toggles and row removal change the model and save the note without
 * rebuilding the view, so their visible effect appears on the next rebuild, such as leaving edit
 * mode. A click opens the field-options menu and holds a static right-click event subscription
 * until the menu closes or this object is destroyed.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class DrasavoNoteFieldUIStatBlockPF2e : DrasavoNoteFieldUIBase, INoteUIRemovableTextField
{
	/// <summary>
	/// The model this view edits; set in Initialize and checked for null in OnDestroy.
	/// </summary>
	private DrasavoNoteFieldStatBlock5e myField;

	public TextStringInputField nameField;
	public TextStringInputField typeField;

	public TextStringInputField armorClassField;
	public TextStringInputField hitPointsField;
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
	public TextStringInputField damageImmunitiesField;
	public TextStringInputField conditionImmunitiesField;
	public TextStringInputField sensesField;
	public TextStringInputField languagesField;
	public TextStringInputField challengeField;
	public TextStringInputField proficiencyBonusField;

	public Transform abilityHolder;
	public Transform actionHolder;
	public Transform reactionHolder;
	public Transform legendaryActionHolder;

	/// <summary>
	/// One row component per model entry in each list, in model order, all replaced together in
	/// SetDefaultColours.
	/// </summary>
	List<RemovableStatBlockTextSection> abilities;
	List<RemovableStatBlockTextSection> actions;
	List<RemovableStatBlockTextSection> reactions;
	List<RemovableStatBlockTextSection> legendaryActions;

	public GameObject actionSection;
	public GameObject reactionSection;
	public GameObject legendaryActionSection;

	bool isEditing = false;
	/// <summary>
	/// Edit-mode checkboxes, each carrying a DrasavoCheckbox, that mirror the four optional-section
	/// flags of the model.
	/// </summary>
	public GameObject toggleSavingThrowsField;
	public GameObject toggleDamageResistanceField;
	public GameObject toggleDamageImmunitiesField;
	public GameObject toggleConditionsField;
	public GameObject addAbilityBtn;
	public GameObject addActionBtn;
	public GameObject addReactionBtn;
	public GameObject addLegendaryActionBtn;

	/// <summary>
	/// Keeps RefreshField from being attached to OnUpdateRequired more than once if Initialize runs
	/// again on this instance.
	/// </summary>
	bool refreshSubscribed = false;

	/// <summary>
	/// Must run before the other handlers, which read myField, parentCategory and noteWindow; wires
	/// click readers to ProcessClick, hides the drag handle while locked, and builds the view.
	/// </summary>
	public void Initialize(DrasavoNoteFieldStatBlock5e field, DrasavoNoteFieldCategory pCategory, StandaloneNoteWindow window)
    {
		myField = field;
		parentCategory = pCategory;
		noteWindow = window;

		foreach (PassClickToOther p in clickReaders)
		{
			p.MouseClickSubscribe(ProcessClick);
		}

		mainDragPoint.SetActive(!window.Locked);

		if (!refreshSubscribed)
        {
			myField.OnUpdateRequired += RefreshField;
			refreshSubscribed = true;
        }

		abilities = new List<RemovableStatBlockTextSection>();
		actions = new List<RemovableStatBlockTextSection>();
		reactions = new List<RemovableStatBlockTextSection>();
		legendaryActions = new List<RemovableStatBlockTextSection>();


		Initialize(myField);
		SetDefaultColours();
	}

	/// <summary>
	/// Style first, then the model's text, then a transparent input background.
	/// </summary>
	void SetDefaultValues(TextStringInputField field, DrasavoTextString s, DrasavoTextCharacter defaultSettings)
    {
		field.SetDefaultCharacterProperties(defaultSettings);

		field.SetText(s);
		field.image.color = Color.clear;
	}

	/// <summary>
	/// Rebuilds the full view from the model. Styles come from NoteDefaultValues._textDefaults: the
	/// name takes the heading entry, the type line the black italic entry, every other fixed input
	/// including the six scores the red entry, and all list rows the black entry.
	/// </summary>
	void SetDefaultColours()
    {
		SetDefaultValues(nameField, myField.NameField, NoteDefaultValues._textDefaults["5eHeading"]);
		SetDefaultValues(typeField, myField.TypeField, NoteDefaultValues._textDefaults["5eBlackItalic"]);
		SetDefaultValues(armorClassField, myField.ArmorClassField, NoteDefaultValues._textDefaults["5eRed"]);
		SetDefaultValues(hitPointsField, myField.HitPointsField, NoteDefaultValues._textDefaults["5eRed"]);
		SetDefaultValues(speedField, myField.SpeedField, NoteDefaultValues._textDefaults["5eRed"]);

		SetDefaultValues(savingThrowsField, myField.SavingThrowsField, NoteDefaultValues._textDefaults["5eRed"]);
		SetDefaultValues(skillsField, myField.SkillsField, NoteDefaultValues._textDefaults["5eRed"]);
		SetDefaultValues(damageResistancesField, myField.DamageResistancesField, NoteDefaultValues._textDefaults["5eRed"]);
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

		// Each optional section's parent object is shown while editing whatever its model flag,
		// and otherwise only when the flag is on. Example: SavingThrowsFieldActive false and
		// isEditing true gives shown; once ToggleEditMode sets isEditing false the rebuild hides
		// it.
		savingThrowsField.transform.parent.gameObject.SetActive(myField.SavingThrowsFieldActive || isEditing);
		damageResistancesField.transform.parent.gameObject.SetActive(myField.DamageResistancesFieldActive || isEditing);
		damageImmunitiesField.transform.parent.gameObject.SetActive(myField.DamageImmunitiesFieldActive || isEditing);
		conditionImmunitiesField.transform.parent.gameObject.SetActive(myField.ConditionImmunitiesFieldActive || isEditing);


		// All four entry lists are cleared and refilled from the model, so a rebuild never leaves
		// duplicate rows behind.
		UIUtilities.ClearButtons(abilityHolder);
		abilities = new List<RemovableStatBlockTextSection>();
		UIUtilities.ClearButtons(actionHolder);
		actions = new List<RemovableStatBlockTextSection>();
		UIUtilities.ClearButtons(reactionHolder);
		reactions = new List<RemovableStatBlockTextSection>();
		UIUtilities.ClearButtons(legendaryActionHolder);
		legendaryActions = new List<RemovableStatBlockTextSection>();

		// Rows are tagged "ability", "action", "reaction" and "legendary action", the tags
		// RemoveTextSection matches to pick a model list; legendary-action rows come from the
		// model's LegendaryAbilities list.
		foreach (DrasavoTextString txt in myField.Abilities)
		{
			GameObject abilityObj = Instantiate(GameObjectReference.instance.noteFieldRemovableTextSection, abilityHolder);
			SetDefaultValues(abilityObj.GetComponent<RemovableStatBlockTextSection>().textField, txt, NoteDefaultValues._textDefaults["5eBlack"]);
			abilityObj.GetComponent<RemovableStatBlockTextSection>().Initialize("ability", this);
			abilities.Add(abilityObj.GetComponent<RemovableStatBlockTextSection>());
		}

		// Zero actions outside edit mode hides the whole action section; one action or more, or
		// edit mode, shows it.
		actionSection.SetActive(myField.Actions.Count > 0 || isEditing);
		foreach (DrasavoTextString txt in myField.Actions)
		{
			GameObject abilityObj = Instantiate(GameObjectReference.instance.noteFieldRemovableTextSection, actionHolder);
			SetDefaultValues(abilityObj.GetComponent<RemovableStatBlockTextSection>().textField, txt, NoteDefaultValues._textDefaults["5eBlack"]);
			abilityObj.GetComponent<RemovableStatBlockTextSection>().Initialize("action", this);
			actions.Add(abilityObj.GetComponent<RemovableStatBlockTextSection>());
		}

		foreach (DrasavoTextString txt in myField.Reactions)
		{
			GameObject abilityObj = Instantiate(GameObjectReference.instance.noteFieldRemovableTextSection, reactionHolder);
			SetDefaultValues(abilityObj.GetComponent<RemovableStatBlockTextSection>().textField, txt, NoteDefaultValues._textDefaults["5eBlack"]);
			abilityObj.GetComponent<RemovableStatBlockTextSection>().Initialize("reaction", this);
			reactions.Add(abilityObj.GetComponent<RemovableStatBlockTextSection>());
		}

		foreach (DrasavoTextString txt in myField.LegendaryAbilities)
		{
			GameObject abilityObj = Instantiate(GameObjectReference.instance.noteFieldRemovableTextSection, legendaryActionHolder);
			SetDefaultValues(abilityObj.GetComponent<RemovableStatBlockTextSection>().textField, txt, NoteDefaultValues._textDefaults["5eBlack"]);
			abilityObj.GetComponent<RemovableStatBlockTextSection>().Initialize("legendary action", this);
			legendaryActions.Add(abilityObj.GetComponent<RemovableStatBlockTextSection>());
		}

		// Applied after the rows exist so their remove controls get the current edit state.
		SetEditModeOptions();
	}

	/// <summary>
	/// The four section checkboxes, the four add buttons and every row's remove control are visible
	/// only while editing; each checkbox is set from its model flag through SetIsOnWithoutNotify so
	/// it matches the model whenever edit mode is applied.
	/// </summary>
	private void SetEditModeOptions()
    {
		toggleConditionsField.SetActive(isEditing);
		toggleConditionsField.GetComponent<DrasavoCheckbox>().SetIsOnWithoutNotify(myField.ConditionImmunitiesFieldActive);
		toggleDamageImmunitiesField.SetActive(isEditing);
		toggleDamageImmunitiesField.GetComponent<DrasavoCheckbox>().SetIsOnWithoutNotify(myField.DamageImmunitiesFieldActive);
		toggleDamageResistanceField.SetActive(isEditing);
		toggleDamageResistanceField.GetComponent<DrasavoCheckbox>().SetIsOnWithoutNotify(myField.DamageResistancesFieldActive);
		toggleSavingThrowsField.SetActive(isEditing);
		toggleSavingThrowsField.GetComponent<DrasavoCheckbox>().SetIsOnWithoutNotify(myField.SavingThrowsFieldActive);

		addAbilityBtn.SetActive(isEditing);
		addActionBtn.SetActive(isEditing);
		addReactionBtn.SetActive(isEditing);
		addLegendaryActionBtn.SetActive(isEditing);

		foreach(RemovableStatBlockTextSection s in abilities)
        {
			s.removeTextObj.SetActive(isEditing);
		}

		foreach (RemovableStatBlockTextSection s in actions)
		{
			s.removeTextObj.SetActive(isEditing);
		}

		foreach (RemovableStatBlockTextSection s in reactions)
		{
			s.removeTextObj.SetActive(isEditing);
		}

		foreach (RemovableStatBlockTextSection s in legendaryActions)
		{
			s.removeTextObj.SetActive(isEditing);
		}

		UIUtilities.RefreshLayoutOneFrameDelay(GetComponent<RectTransform>());
	}

	/// <summary>
	/// Flips edit mode and rebuilds the whole view, which both shows or hides the edit controls and
	/// re-evaluates which optional sections appear.
	/// </summary>
	public void ToggleEditMode()
    {
		isEditing = !isEditing;
		SetDefaultColours();
	}

	/// <summary>
	/// Records an undo point, sets the model flag and saves, without rebuilding. While editing the
	/// section is shown regardless of the flag, so turning it off becomes visible only after edit
	/// mode ends.
	/// </summary>
	public void ToggleSavingThrowsSection(bool val)
    {
		TriggerUndoPoint();
		myField.SetSavingThrowsFieldActive(val);
		Save();
	}

	/// <summary>
	/// Same undo, set and save sequence as ToggleSavingThrowsSection, for the damage-resistances
	/// flag.
	/// </summary>
	public void ToggleDamageResistancesSection(bool val)
    {
		TriggerUndoPoint();
		myField.SetDamageResistancesFieldActive(val);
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
	
	public void AddAction()
    {
	}
	/// <summary>
	/// The row's lowercased tag picks the model list its text is removed from; an unknown tag
	/// changes nothing but the note is still saved. Rows on screen are rebuilt only by the next
	/// SetDefaultColours.
	/// </summary>
	public void RemoveTextSection(string section, RemovableStatBlockTextSection textField)
    {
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

	protected void RefreshField()
	{

    }


	/// <summary>
	/// Receives presses from the menu opened in ProcessClick; only "remove note field" acts,
	/// destroying this view's GameObject, and nothing happens while the window is locked.
	/// </summary>
	private void ProcessRightClick(RightClickProperty value)
    {
		if (noteWindow.Locked)
			return;

		switch (value.Command)
		{
			case "remove note field":
				Destroy(gameObject);
				break;
		}
	}


	/// <summary>
	/// Position of this field's model among its category's fields, as the category reports it.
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
	/// Opens the field-options menu for any pointer event a click reader passes on.
	/// ProcessRightClick joins the static RightClickButton2.OnButtonPressed event, so RCMenuClosed
	/// and OnDestroy detach it; left attached, this view would also react to later menus.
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

	void RCMenuClosed()
    {
		RightClickButton2.OnButtonPressed -= ProcessRightClick;
		noteWindow.RCMenuDestroyed();
	}

	/// <summary>
	/// Removing a handler never added to a C# event does nothing, so the right-click handler is
	/// detached unconditionally; myField is null if Initialize never ran.
	/// </summary>
	void OnDestroy()
    {
		RightClickButton2.OnButtonPressed -= ProcessRightClick;

		if (myField != null)
        {
			Debug.Log("unsubscribed");
			myField.OnUpdateRequired -= RefreshField;
		}
	}

	/// <summary>
	/// Starts a drag carrying this field's model, unless the window is locked.
	/// </summary>
	public void CreateDraggable()
	{
		if (noteWindow.Locked)
			return;

		UIUtilities.CreateDraggable(new ContentItem("", myField, false));
	}
}
