/*
 * Drives the editable panel for a 5e 2024 stat block note field. It copies each value from the
 * backing ArkenNoteField5e2024StatBlock into input widgets and pushes user edits back through that
 * field, then saves the note window. Initialize wires click handling and lock state, then
 * SetDefaultColours rebuilds every widget from the model, including the five repeatable text
 * sections, whose rows are cleared and re-instantiated from the model's lists. The isEditing flag,
 * flipped by ToggleEditMode, decides whether empty or switched-off sections and the add, remove
 * and toggle controls are shown, and each flip triggers a full rebuild. Section and toggle edits
 * record an undo point before changing the model; the hit-point setters and the indicator toggle
 * save without one.
 */
using System.Collections.Generic;
using UnityEngine;

public class ArkenNoteFieldUI5e2024StatBlock : ArkenNoteFieldUIBase, INoteUIRemovableTextField
{
	/// <summary>
	/// The model this panel shows and edits. It is set in Initialize and read by nearly every other
	/// method, so Initialize must run before any of them.
	/// </summary>
	private ArkenNoteField5e2024StatBlock myField;
	public TextStringInputField nameField, typeField, armorClassField, initiativeField, hitPointsField;
	public ArkenInputField hitPointsHeading, hitPointsCurrentField, hitPointsMaxField;
	public ArkenButton fieldindicatedBtn;
	public TextStringInputField speedField, statStrField, statStrModField, statStrSaveField, statDexField, statDexModField, statDexSaveField, statConField, statConModField, statConSaveField, statIntField, statIntModField, statIntSaveField, statWisField, statWisModField, statWisSaveField, statChaField, statChaModField, statChaSaveField, skillsField, resistancesField, vulnerabilitiesField, immunitiesField, gearField, sensesField, languagesField, challengeField;
	public Transform traitHolder, actionHolder, bonusActionHolder, reactionHolder, legendaryActionHolder;
	/// <summary>
	/// One list per repeatable section, holding the row components built from the model. Each list
	/// is replaced whole whenever its holder is rebuilt, and SetEditModeOptions walks these lists
	/// to show or hide each row's remove control.
	/// </summary>
	private List<RemovableStatBlockTextSection> traits, actions, bonusActions, reactions, legendaryActions;
	public GameObject traitsSection, actionSection, bonusActionSection, reactionSection, legendaryActionSection;
	/// <summary>
	/// When true, empty or switched-off sections are still shown, along with the add buttons, the
	/// section checkboxes and the per-row remove controls. It starts false, so a new panel opens in
	/// read view.
	/// </summary>
	private bool isEditing = false;
	public GameObject editButton, toggleDamageResistanceField, toggleDamageVulnerabilitiesField, toggleDamageImmunitiesField, toggleGearField;
	public GameObject addTraitBtn, addActionBtn, addBonusActionBtn, addReactionBtn, addLegendaryActionBtn;

	public Sprite statVisibleSprite, statNotShownSprite;
	/// <summary>
	/// Guards the OnUpdateRequired subscription, so calling Initialize again on the same component
	/// adds RefreshField only once.
	/// </summary>
	private bool refreshSubscribed = false;
	/// <summary>
	/// Order matters here. The method stores references, subscribes the click readers, applies the
	/// lock state, subscribes the update event once, creates the lists, calls the single-argument
	/// Initialize overload, and then calls SetDefaultColours, which fills the lists. The row lock
	/// loops must run only after that rebuild, because before it every list is empty.
	/// </summary>
	public void Initialize(ArkenNoteField5e2024StatBlock field, ArkenNoteFieldCategory pCategory, StandaloneNoteWindow window)
	{
		myField = field;
		noteWindow = window;
		parentCategory = pCategory;


		// Each click reader forwards pointer clicks to ProcessClick, which opens the field's
		// context menu.
		foreach (PassClickToOther thisReader in clickReaders)
		{
			thisReader.MouseClickSubscribe(ProcessClick);
		}

		// Every fixed widget is interactable exactly when the window is not locked, so a locked
		// window shows a read-only stat block. The section rows are handled after the rebuild
		// further down.
		nameField.interactable = !window.Locked;
		typeField.interactable = !window.Locked;
		armorClassField.interactable = !window.Locked;
		initiativeField.interactable = !window.Locked;

		hitPointsField.interactable = !window.Locked;

		speedField.interactable = !window.Locked;
		statStrField.interactable = !window.Locked;
		statStrModField.interactable = !window.Locked;
		statStrSaveField.interactable = !window.Locked;
		statDexField.interactable = !window.Locked;
		statDexModField.interactable = !window.Locked;
		statDexSaveField.interactable = !window.Locked;
		statConField.interactable = !window.Locked;
		statConModField.interactable = !window.Locked;
		statConSaveField.interactable = !window.Locked;
		statIntField.interactable = !window.Locked;
		statIntModField.interactable = !window.Locked;
		statIntSaveField.interactable = !window.Locked;
		statWisField.interactable = !window.Locked;
		statWisModField.interactable = !window.Locked;
		statWisSaveField.interactable = !window.Locked;
		statChaField.interactable = !window.Locked;
		statChaModField.interactable = !window.Locked;
		statChaSaveField.interactable = !window.Locked;
		skillsField.interactable = !window.Locked;
		resistancesField.interactable = !window.Locked;
		immunitiesField.interactable = !window.Locked;
		vulnerabilitiesField.interactable = !window.Locked;
		gearField.interactable = !window.Locked;
		sensesField.interactable = !window.Locked;
		languagesField.interactable = !window.Locked;
		challengeField.interactable = !window.Locked;

		// The edit button and the drag handle are hidden while locked, so neither edit mode nor
		// dragging can start from a locked window.
		editButton.SetActive(!window.Locked);

		mainDragPoint.SetActive(!window.Locked);

		if (!refreshSubscribed)
		{
			myField.OnUpdateRequired += RefreshField;
			refreshSubscribed = true;
		}

		// Empty lists exist before the overload and SetDefaultColours run. SetDefaultColours
		// replaces them again when it rebuilds the rows.
		traits = new List<RemovableStatBlockTextSection>();
		actions = new List<RemovableStatBlockTextSection>();
		bonusActions = new List<RemovableStatBlockTextSection>();
		reactions = new List<RemovableStatBlockTextSection>();
		legendaryActions = new List<RemovableStatBlockTextSection>();

		Initialize(myField);

		SetDefaultColours();

		// These loops apply the lock state to the rows that SetDefaultColours has just built, one
		// text field per row.
		foreach (var thisTrait in traits)
		{
			thisTrait.textField.interactable = !window.Locked;
		}
		foreach (var thisAction in actions)
		{
			thisAction.textField.interactable = !window.Locked;
		}
		foreach (var thisbonusAction in bonusActions)
		{
			thisbonusAction.textField.interactable = !window.Locked;
		}
		foreach (var thisReaction in reactions)
		{
			thisReaction.textField.interactable = !window.Locked;
		}
		foreach (var thisLegendary in legendaryActions)
		{
			thisLegendary.textField.interactable = !window.Locked;
		}
		// The indicator button may be absent. When it is present, its toggled state and sprite
		// come from the note upgrade's record for the tracked hit-points stat. Removing the
		// handler before adding it keeps a single subscription if Initialize runs more than once.
		if(fieldindicatedBtn != null)
		{
			fieldindicatedBtn.toggledOn = window.MyNoteContent.As<ArkenNoteUpgrade>().StatIsIndicated(myField.TrackedHitPointsField);
			fieldindicatedBtn.GetComponent<ArkenUIImage>().sprite = fieldindicatedBtn.toggledOn ? statVisibleSprite : statNotShownSprite;
			fieldindicatedBtn.RefreshButton();
			myField.TrackedHitPointsField.OnStatIndicatorStateChanged -= SetIndicatorButtonState;
			myField.TrackedHitPointsField.OnStatIndicatorStateChanged += SetIndicatorButtonState;
		}
	}

	/// <summary>
	/// Applies the character style first, then the text, then gives the field a transparent
	/// background. Every text widget and every section row goes through this helper.
	/// </summary>
	private void SetDefaultValues(TextStringInputField field, ArkenTextString str, ArkenTextCharacter defaultSettings)
	{
		field.SetDefaultCharacterProperties(defaultSettings);
		field.SetText(str);
		field.image.color = Color.clear;
	}

	/// <summary>
	/// Rebuilds the whole panel from the model, not just its colours: styles and text, the
	/// hit-point widgets, the visibility of the optional groups, all five section holders and
	/// finally the edit controls. Both Initialize and ToggleEditMode call it.
	/// </summary>
	private void SetDefaultColours()
	{
		SetDefaultValues(nameField, myField.NameField, NoteDefaultValues._textDefaults["5e2024Heading"]);
		SetDefaultValues(typeField, myField.TypeField, NoteDefaultValues._textDefaults["5eBlackItalic"]);
		SetDefaultValues(armorClassField, myField.ArmorClassField, NoteDefaultValues._textDefaults["5e2024Black"]);
		SetDefaultValues(initiativeField, myField.InitiativeField, NoteDefaultValues._textDefaults["5e2024Black"]);

		SetDefaultValues(hitPointsField, myField.HitPointsCalculationField, NoteDefaultValues._textDefaults["5e2024Black"]);
		// The heading and the two hit-point number boxes are ArkenInputFields, so they are styled
		// through their own overrides rather than SetDefaultValues. The numbers are shown with
		// ToString, so a HitPointsCurrent of 27 appears as "27".
		hitPointsHeading.OverrideDefaultBGColour(Color.clear);
		hitPointsHeading.OverrideDefaultColour(NoteDefaultValues._textDefaults["5e2024Black"].ColorReal);
		hitPointsHeading.OverrideDefaultTextSize(32);
		hitPointsHeading.fontAsset = FontReference.instance.dnd5eText;
		hitPointsHeading.text = "HP";
		hitPointsHeading.textComponent.fontStyle = TMPro.FontStyles.Bold;

		hitPointsCurrentField.OverrideDefaultBGColour(Color.clear);
		hitPointsCurrentField.OverrideDefaultColour(NoteDefaultValues._textDefaults["5e2024Black"].ColorReal);
		hitPointsCurrentField.OverrideDefaultTextSize(32);
		hitPointsCurrentField.fontAsset = FontReference.instance.dnd5eText;
		hitPointsCurrentField.text = myField.HitPointsCurrent.ToString();

		hitPointsMaxField.OverrideDefaultBGColour(Color.clear);
		hitPointsMaxField.OverrideDefaultColour(NoteDefaultValues._textDefaults["5e2024Black"].ColorReal);
		hitPointsMaxField.OverrideDefaultTextSize(32);
		hitPointsMaxField.fontAsset = FontReference.instance.dnd5eText;
		hitPointsMaxField.text = myField.HitPointsMax.ToString();

		SetDefaultValues(speedField, myField.SpeedField, NoteDefaultValues._textDefaults["5e2024Black"]);
		SetDefaultValues(skillsField, myField.SkillsField, NoteDefaultValues._textDefaults["5e2024Black"]);
		SetDefaultValues(resistancesField, myField.ResistancesField, NoteDefaultValues._textDefaults["5e2024Black"]);
		SetDefaultValues(vulnerabilitiesField, myField.VulnerabilitiesField, NoteDefaultValues._textDefaults["5e2024Black"]);
		SetDefaultValues(immunitiesField, myField.ImmunitiesField, NoteDefaultValues._textDefaults["5e2024Black"]);
		SetDefaultValues(gearField, myField.GearField, NoteDefaultValues._textDefaults["5e2024Black"]);
		SetDefaultValues(sensesField, myField.SensesField, NoteDefaultValues._textDefaults["5e2024Black"]);
		SetDefaultValues(languagesField, myField.LanguagesField, NoteDefaultValues._textDefaults["5e2024Black"]);
		SetDefaultValues(challengeField, myField.ChallengeField, NoteDefaultValues._textDefaults["5e2024Black"]);

		SetDefaultValues(statStrField, myField.StrField, NoteDefaultValues._textDefaults["5e2024Black"]);
		SetDefaultValues(statStrModField, myField.StrMod, NoteDefaultValues._textDefaults["5e2024Black"]);
		SetDefaultValues(statStrSaveField, myField.StrSave, NoteDefaultValues._textDefaults["5e2024Black"]);

		SetDefaultValues(statDexField, myField.DexField, NoteDefaultValues._textDefaults["5e2024Black"]);
		SetDefaultValues(statDexModField, myField.DexMod, NoteDefaultValues._textDefaults["5e2024Black"]);
		SetDefaultValues(statDexSaveField, myField.DexSave, NoteDefaultValues._textDefaults["5e2024Black"]);

		SetDefaultValues(statConField, myField.ConField, NoteDefaultValues._textDefaults["5e2024Black"]);
		SetDefaultValues(statConModField, myField.ConMod, NoteDefaultValues._textDefaults["5e2024Black"]);
		SetDefaultValues(statConSaveField, myField.ConSave, NoteDefaultValues._textDefaults["5e2024Black"]);

		SetDefaultValues(statIntField, myField.IntField, NoteDefaultValues._textDefaults["5e2024Black"]);
		SetDefaultValues(statIntModField, myField.IntMod, NoteDefaultValues._textDefaults["5e2024Black"]);
		SetDefaultValues(statIntSaveField, myField.IntSave, NoteDefaultValues._textDefaults["5e2024Black"]);

		SetDefaultValues(statWisField, myField.WisField, NoteDefaultValues._textDefaults["5e2024Black"]);
		SetDefaultValues(statWisModField, myField.WisMod, NoteDefaultValues._textDefaults["5e2024Black"]);
		SetDefaultValues(statWisSaveField, myField.WisSave, NoteDefaultValues._textDefaults["5e2024Black"]);

		SetDefaultValues(statChaField, myField.ChaField, NoteDefaultValues._textDefaults["5e2024Black"]);
		SetDefaultValues(statChaModField, myField.ChaMod, NoteDefaultValues._textDefaults["5e2024Black"]);
		SetDefaultValues(statChaSaveField, myField.ChaSave, NoteDefaultValues._textDefaults["5e2024Black"]);

		// Each optional group's parent object shows when its model flag is on or the panel is in
		// edit mode. For example, with ResistancesFieldActive false and isEditing false the group
		// is hidden; entering edit mode shows it so its checkbox can be reached.
		resistancesField.transform.parent.gameObject.SetActive(myField.ResistancesFieldActive || isEditing);
		vulnerabilitiesField.transform.parent.gameObject.SetActive(myField.VulnerabilitiesFieldActive || isEditing);
		immunitiesField.transform.parent.gameObject.SetActive(myField.ImmunitiesFieldActive || isEditing);
		gearField.transform.parent.gameObject.SetActive(myField.GearFieldActive || isEditing);

		// Each holder is cleared and its list replaced before rows are instantiated again, one row
		// per ArkenTextString in the matching model list.
		UIUtilities.ClearButtons(traitHolder);
		traits = new List<RemovableStatBlockTextSection>();
		UIUtilities.ClearButtons(actionHolder);
		actions = new List<RemovableStatBlockTextSection>();
		UIUtilities.ClearButtons(bonusActionHolder);
		bonusActions = new List<RemovableStatBlockTextSection>();
		UIUtilities.ClearButtons(reactionHolder);
		reactions = new List<RemovableStatBlockTextSection>();
		UIUtilities.ClearButtons(legendaryActionHolder);
		legendaryActions = new List<RemovableStatBlockTextSection>();

		// A section shows when it has entries or the panel is editing. With zero traits outside
		// edit mode, the whole traits section is hidden.
		traitsSection.SetActive(myField.Traits.Count > 0 || isEditing);
		foreach (ArkenTextString text in myField.Traits)
		{
			GameObject thisTextSection = Instantiate(GameObjectReference.instance.noteFieldRemovableTextSection, traitHolder);
			SetDefaultValues(thisTextSection.GetComponent<RemovableStatBlockTextSection>().textField, text, NoteDefaultValues._textDefaults["5e2024Black"]);
			// The string given to the row is the key that RemoveTextSection later switches on, so
			// it must match one of that method's cases.
			thisTextSection.GetComponent<RemovableStatBlockTextSection>().Initialize("trait", this);
			traits.Add(thisTextSection.GetComponent<RemovableStatBlockTextSection>());
		}

		actionSection.SetActive(myField.Actions.Count > 0 || isEditing);
		foreach (ArkenTextString text in myField.Actions)
		{
			GameObject thisTextSection = Instantiate(GameObjectReference.instance.noteFieldRemovableTextSection, actionHolder);
			SetDefaultValues(thisTextSection.GetComponent<RemovableStatBlockTextSection>().textField, text, NoteDefaultValues._textDefaults["5e2024Black"]);
			thisTextSection.GetComponent<RemovableStatBlockTextSection>().Initialize("action", this);
			actions.Add(thisTextSection.GetComponent<RemovableStatBlockTextSection>());
		}

		bonusActionSection.SetActive(myField.BonusActions.Count > 0 || isEditing);
		foreach (ArkenTextString text in myField.BonusActions)
		{
			GameObject thisTextSection = Instantiate(GameObjectReference.instance.noteFieldRemovableTextSection, bonusActionHolder);
			SetDefaultValues(thisTextSection.GetComponent<RemovableStatBlockTextSection>().textField, text, NoteDefaultValues._textDefaults["5e2024Black"]);
			thisTextSection.GetComponent<RemovableStatBlockTextSection>().Initialize("bonus action", this);
			actions.Add(thisTextSection.GetComponent<RemovableStatBlockTextSection>());
		}

		reactionSection.SetActive(myField.Reactions.Count > 0 || isEditing);
		foreach (ArkenTextString text in myField.Reactions)
		{
			GameObject thisTextSection = Instantiate(GameObjectReference.instance.noteFieldRemovableTextSection, reactionHolder);
			SetDefaultValues(thisTextSection.GetComponent<RemovableStatBlockTextSection>().textField, text, NoteDefaultValues._textDefaults["5e2024Black"]);
			thisTextSection.GetComponent<RemovableStatBlockTextSection>().Initialize("reaction", this);
			reactions.Add(thisTextSection.GetComponent<RemovableStatBlockTextSection>());
		}

		legendaryActionSection.SetActive(myField.LegendaryAbilities.Count > 0 || isEditing);
		foreach (ArkenTextString text in myField.LegendaryAbilities)
		{
			GameObject thisTextSection = Instantiate(GameObjectReference.instance.noteFieldRemovableTextSection, legendaryActionHolder);
			SetDefaultValues(thisTextSection.GetComponent<RemovableStatBlockTextSection>().textField, text, NoteDefaultValues._textDefaults["5e2024Black"]);
			thisTextSection.GetComponent<RemovableStatBlockTextSection>().Initialize("legendary action", this);
			legendaryActions.Add(thisTextSection.GetComponent<RemovableStatBlockTextSection>());
		}

		SetEditModeOptions();
	}

	/// <summary>
	/// Shows or hides every edit-only control according to isEditing. It copies the four group
	/// flags into their checkboxes through the non-notifying setter, then schedules a layout
	/// refresh.
	/// </summary>
	private void SetEditModeOptions()
	{
		toggleDamageImmunitiesField.SetActive(isEditing);
		toggleDamageImmunitiesField.GetComponent<ArkenCheckbox>().SetIsOnWithoutNotify(myField.ImmunitiesFieldActive);

		toggleDamageResistanceField.SetActive(isEditing);
		toggleDamageResistanceField.GetComponent<ArkenCheckbox>().SetIsOnWithoutNotify(myField.ResistancesFieldActive);

		toggleDamageVulnerabilitiesField.SetActive(isEditing);
		toggleDamageVulnerabilitiesField.GetComponent<ArkenCheckbox>().SetIsOnWithoutNotify(myField.VulnerabilitiesFieldActive);

		toggleGearField.SetActive(isEditing);
		toggleGearField.GetComponent<ArkenCheckbox>().SetIsOnWithoutNotify(myField.GearFieldActive);

		addTraitBtn.SetActive(isEditing);

		addActionBtn.SetActive(isEditing);

		addBonusActionBtn.SetActive(isEditing);

		addReactionBtn.SetActive(isEditing);

		addLegendaryActionBtn.SetActive(isEditing);

		foreach (var thisField in traits)
		{
			thisField.removeTextObj.SetActive(isEditing);
		}

		foreach (var thisField in actions)
		{
			thisField.removeTextObj.SetActive(isEditing);
		}

		foreach (var thisField in bonusActions)
		{
			thisField.removeTextObj.SetActive(isEditing);
		}

		foreach (var thisField in reactions)
		{
			thisField.removeTextObj.SetActive(isEditing);
		}

		foreach (var thisField in legendaryActions)
		{
			thisField.removeTextObj.SetActive(isEditing);
		}
		// The layout rebuild is deferred one frame, after all the SetActive changes above have
		// been made.
		UIUtilities.RefreshLayoutOneFrameDelay(GetComponent<RectTransform>());
	}
	/// <summary>
	/// Flipping the flag triggers a full rebuild, because section and group visibility depend on
	/// isEditing as well as the edit controls do.
	/// </summary>
	public void ToggleEditMode()
	{
		isEditing = !isEditing;
		SetDefaultColours();
	}

	/// <summary>
	/// The undo point is recorded before the model flag changes, so undoing restores the earlier
	/// flag. This method does not change visibility itself; in edit mode the group is already
	/// shown, and the next rebuild applies the new flag.
	/// </summary>
	public void ToggleResistancesSection(bool val)
	{
		TriggerUndoPoint();
		myField.SetResistancesFieldActive(val);
		Save();
	}
	public void ToggleVulnerabilitiesSection(bool val)
	{
		TriggerUndoPoint();
		myField.SetVulnerabilitiesFieldActive(val);
		Save();
	}
	public void ToggleImmunitiesSection(bool val)
	{
		TriggerUndoPoint();
		myField.SetImmunitiesFieldActive(val);
		Save();
	}
	public void ToggleGearSection(bool val)
	{
		TriggerUndoPoint();
		myField.SetGearFieldActive(val);
		Save();
	}

	/// <summary>
	/// The model appends a new trait entry, then only the trait holder is rebuilt from the model's
	/// list. The note is saved and the layout refresh is deferred one frame. The other Add methods
	/// below follow the same sequence for their own holders and lists.
	/// </summary>
	public void AddTrait()
	{
		TriggerUndoPoint();
		myField.CreateNewTraitField();
		UIUtilities.ClearButtons(traitHolder);
		traits = new List<RemovableStatBlockTextSection>();
		foreach (ArkenTextString text in myField.Traits)
		{
			GameObject thisTextSection = Instantiate(GameObjectReference.instance.noteFieldRemovableTextSection, traitHolder);
			SetDefaultValues(thisTextSection.GetComponent<RemovableStatBlockTextSection>().textField, text, NoteDefaultValues._textDefaults["5e2024Black"]);
			thisTextSection.GetComponent<RemovableStatBlockTextSection>().Initialize("trait", this);
			traits.Add(thisTextSection.GetComponent<RemovableStatBlockTextSection>());
		}
		Save();
		UIUtilities.RefreshLayoutOneFrameDelay(GetComponent<RectTransform>());
	}
	public void AddAction()
	{
		TriggerUndoPoint();
		myField.CreateNewActionField();
		UIUtilities.ClearButtons(actionHolder);
		actions = new List<RemovableStatBlockTextSection>();
		foreach (ArkenTextString text in myField.Actions)
		{
			GameObject thisTextSection = Instantiate(GameObjectReference.instance.noteFieldRemovableTextSection, actionHolder);
			SetDefaultValues(thisTextSection.GetComponent<RemovableStatBlockTextSection>().textField, text, NoteDefaultValues._textDefaults["5e2024Black"]);
			thisTextSection.GetComponent<RemovableStatBlockTextSection>().Initialize("action", this);
			actions.Add(thisTextSection.GetComponent<RemovableStatBlockTextSection>());
		}
		Save();
		UIUtilities.RefreshLayoutOneFrameDelay(GetComponent<RectTransform>());
	}

	/// <summary>
	/// Rebuilds only the bonus-action holder and list, using the key "bonus action" for each row.
	/// </summary>
	public void AddBonusAction()
	{
		TriggerUndoPoint();
		myField.CreateNewBonusActionField();
		UIUtilities.ClearButtons(bonusActionHolder);
		bonusActions = new List<RemovableStatBlockTextSection>();
		foreach (ArkenTextString text in myField.BonusActions)
		{
			GameObject thisTextSection = Instantiate(GameObjectReference.instance.noteFieldRemovableTextSection, bonusActionHolder);
			SetDefaultValues(thisTextSection.GetComponent<RemovableStatBlockTextSection>().textField, text, NoteDefaultValues._textDefaults["5e2024Black"]);
			thisTextSection.GetComponent<RemovableStatBlockTextSection>().Initialize("bonus action", this);
			bonusActions.Add(thisTextSection.GetComponent<RemovableStatBlockTextSection>());
		}
		Save();
		UIUtilities.RefreshLayoutOneFrameDelay(GetComponent<RectTransform>());
	}

	public void AddReaction()
	{
		TriggerUndoPoint();
		myField.CreateNewReactionField();
		UIUtilities.ClearButtons(reactionHolder);
		reactions = new List<RemovableStatBlockTextSection>();

		foreach (ArkenTextString text in myField.Reactions)
		{
			GameObject thisTextSection = Instantiate(GameObjectReference.instance.noteFieldRemovableTextSection, reactionHolder);
			SetDefaultValues(thisTextSection.GetComponent<RemovableStatBlockTextSection>().textField, text, NoteDefaultValues._textDefaults["5e2024Black"]);
			thisTextSection.GetComponent<RemovableStatBlockTextSection>().Initialize("reaction", this);
			reactions.Add(thisTextSection.GetComponent<RemovableStatBlockTextSection>());
		}
		Save();
		UIUtilities.RefreshLayoutOneFrameDelay(GetComponent<RectTransform>());
	}
	/// <summary>
	/// The model's list here is LegendaryAbilities, while the rows are keyed "legendary action".
	/// </summary>
	public void AddLegendaryAction()
	{
		TriggerUndoPoint();
		myField.CreateNewLegendaryActionField();
		UIUtilities.ClearButtons(legendaryActionHolder);
		legendaryActions = new List<RemovableStatBlockTextSection>();

		foreach (ArkenTextString text in myField.LegendaryAbilities)
		{
			GameObject thisTextSection = Instantiate(GameObjectReference.instance.noteFieldRemovableTextSection, legendaryActionHolder);
			SetDefaultValues(thisTextSection.GetComponent<RemovableStatBlockTextSection>().textField, text, NoteDefaultValues._textDefaults["5e2024Black"]);
			thisTextSection.GetComponent<RemovableStatBlockTextSection>().Initialize("legendary action", this);
			legendaryActions.Add(thisTextSection.GetComponent<RemovableStatBlockTextSection>());
		}
		Save();
		UIUtilities.RefreshLayoutOneFrameDelay(GetComponent<RectTransform>());
	}

	/// <summary>
	/// The key is lowercased before matching, so "Trait" and "trait" both select the traits list.
	/// The entry is removed from the model by the row's own text object. An unknown key changes
	/// nothing but still records an undo point and saves.
	/// </summary>
	public void RemoveTextSection(string section, RemovableStatBlockTextSection textField)
	{
		TriggerUndoPoint();
		switch (section.ToLower())
		{
			case "trait":
				myField.Traits.Remove(textField.textField.myText);
				break;
			case "action":
				myField.Actions.Remove(textField.textField.myText);
				break;
			case "bonus action":
				myField.BonusActions.Remove(textField.textField.myText);
				break;
			case "reaction":
				myField.Reactions.Remove(textField.textField.myText);
				break;
			case "legendary action":
				myField.LegendaryAbilities.Remove(textField.textField.myText);
				break;
			default:
				break;
		}
		Save();

		UIUtilities.RefreshLayoutOneFrameDelay(GetComponent<RectTransform>());
	}

	public void SetHitPointsCurrent(string s)
	{
		int score = 0;
		// Text that is not a whole number, such as "12a" or an empty box, is ignored and the
		// stored value stays. This setter does not record an undo point.
		if (!int.TryParse(s, out score))
		{
			return;
		}
		myField.SetHitPointsCurrent(score);
		Save();
	}
	/// <summary>
	/// Parses the maximum the same way as the current value: input that is not a whole number
	/// returns before anything is stored or saved.
	/// </summary>
	public void SetHitPointsMaximum(string s)
	{
		int score = 0;
		if (!int.TryParse(s, out score))
		{
			return;
		}
		myField.SetHitPointsMax(score);
		Save();
	}

	/// <summary>
	/// Asks the note upgrade to mark the tracked hit-points stat as the indicated stat, then saves.
	/// The button's sprite is not set here; it changes when the stat raises
	/// OnStatIndicatorStateChanged, which calls SetIndicatorButtonState.
	/// </summary>
	public void ToggleHitPointsVisible()
	{
		noteWindow.MyNoteContent.As<ArkenNoteUpgrade>().SetIndicatedStat(myField.TrackedHitPointsField);
		noteWindow.SaveNote();
	}

	/// <summary>
	/// Subscribed in Initialize. True shows the visible sprite and false shows the not-shown
	/// sprite, and the button is then refreshed to match.
	/// </summary>
	private void SetIndicatorButtonState(bool val)
	{
		fieldindicatedBtn.toggledOn = val;
		fieldindicatedBtn.GetComponent<ArkenUIImage>().sprite = fieldindicatedBtn.toggledOn ? statVisibleSprite : statNotShownSprite;
		fieldindicatedBtn.RefreshButton();
	}

	private void RefreshField()
	{
	}

	/// <summary>
	/// Subscribed only while this panel's context menu is open. Commands are ignored while the
	/// window is locked. "remove note field" destroys this panel's game object, and OnDestroy then
	/// drops the remaining subscriptions.
	/// </summary>
	private void ProcessRightClick(RightClickProperty value)
	{
		if (noteWindow.Locked)
		{
			return;
		}

		if (value.Command == "remove note field")
		{
			Destroy(this.gameObject);
		}
	}

	/// <summary>
	/// The display order is this field's position within the parent category's field list.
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
	/// Opens the "Note field options" menu for this field and its category. ProcessRightClick joins
	/// the static button event here and leaves it again in RCMenuClosed or OnDestroy, whichever
	/// comes first.
	/// </summary>
	public void ProcessClick(UnityEngine.EventSystems.PointerEventData eventData)
	{
		if (noteWindow.Locked)
		{
			return;
		}
		RightClickMenu2 rc = UIUtilities.RightClickMenu("Note field options");
		NoteRightClickFieldOptions.SetRightClickValues(rc, myField, parentCategory, NoteWindow.MyNoteContent.As<ArkenNoteUpgrade>());
		rc.OnMenuClosed += RCMenuClosed;
		RightClickButton2.OnButtonPressed += ProcessRightClick;
		noteWindow.SubscribeToRightClick();
	}

	/// <summary>
	/// Runs when the menu closes: it stops listening to the static button event and tells the
	/// window that the menu is gone.
	/// </summary>
	private void RCMenuClosed()
	{
		RightClickButton2.OnButtonPressed -= ProcessRightClick;
		noteWindow.RCMenuDestroyed();
	}

	/// <summary>
	/// The button event is static, so it is unsubscribed unconditionally. myField is null if
	/// Initialize never ran, which is why the model-side handlers are removed only when it is set.
	/// </summary>
	private void OnDestroy()
	{
		RightClickButton2.OnButtonPressed -= ProcessRightClick;
		if(myField != null)
		{
			Debug.Log("unsubscribed");
			myField.OnUpdateRequired -= RefreshField;
			myField.TrackedHitPointsField.OnStatIndicatorStateChanged -= SetIndicatorButtonState;
		}
	}

	/// <summary>
	/// Starts a drag carrying a ContentItem that wraps this field. Nothing happens while the window
	/// is locked.
	/// </summary>
	public void CreateDraggable()
	{
		if (noteWindow.Locked)
		{
			return;
		}
		UIUtilities.CreateDraggable(new ContentItem("", myField, false));
	}

}
