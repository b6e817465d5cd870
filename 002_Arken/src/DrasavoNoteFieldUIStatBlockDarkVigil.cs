/*
 * Shows and edits one stat-block note field bound to a DrasavoNoteFieldStatBlockDarkVigil model:
 * fixed text inputs plus ability and action rows that can be added and removed. Initialize stores
 * the model, category and window, then SetDefaultColours rebuilds every input and row from the
 * model and applies edit-mode visibility last. Add and remove handlers record an undo point,
 * change the model and save the note. A click opens the field-options menu and holds a static
 * right-click event subscription until the menu closes or this object is destroyed.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class DrasavoNoteFieldUIStatBlockDarkVigil : DrasavoNoteFieldUIBase, INoteUIRemovableTextField
{
	private DrasavoNoteFieldStatBlockDarkVigil myField;

	public TextStringInputField nameField;
	public TextStringInputField diceField;
	public TextStringInputField vitalityField;
	public TextStringInputField defenseField;
	public TextStringInputField resolveField;
	public TextStringInputField DNField;
	public TextStringInputField corruptionField;
	public TextStringInputField speedField;

	public TextStringInputField descriptionField;
	public TextStringInputField tacticsField;

	public Transform abilityHolder;
	public Transform actionHolder;

	/// <summary>
	/// One row component per entry in the model's Abilities and Actions lists, in model order; both
	/// lists are replaced on every rebuild.
	/// </summary>
	List<RemovableStatBlockTextSection> abilities;
	List<RemovableStatBlockTextSection> actions;

	bool isEditing = false;
	public GameObject addAbilityBtn;
	public GameObject addActionBtn;

	/// <summary>
	/// Keeps RefreshField from being attached to OnUpdateRequired more than once if Initialize runs
	/// again on this instance.
	/// </summary>
	bool refreshSubscribed = false;

	/// <summary>
	/// Must run before the other handlers, which read myField, parentCategory or noteWindow. Click
	/// readers are wired to ProcessClick, and the drag handle is hidden while the window is locked.
	/// </summary>
	public void Initialize(DrasavoNoteFieldStatBlockDarkVigil field, DrasavoNoteFieldCategory pCategory, StandaloneNoteWindow window)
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


		Initialize(myField);
		SetDefaultColours();
	}

	/// <summary>
	/// Applies the default character style first, then the model's text, and makes the input's
	/// background image transparent.
	/// </summary>
	void SetDefaultValues(TextStringInputField field, DrasavoTextString s, DrasavoTextCharacter defaultSettings)
    {
		field.SetDefaultCharacterProperties(defaultSettings);

		field.SetText(s);
		field.image.color = Color.clear;
	}

	/// <summary>
	/// Despite its name, rebuilds the whole view: each fixed input gets its model text and a
	/// NoteDefaultValues._textDefaults style (the dice input uses the italic entry), then all
	/// ability and action rows are destroyed and recreated from the model.
	/// </summary>
	void SetDefaultColours()
    {
		SetDefaultValues(nameField, myField.NameField, NoteDefaultValues._textDefaults["DarkVigil"]);
		SetDefaultValues(diceField, myField.DiceField, NoteDefaultValues._textDefaults["DarkVigilItalic"]);
		SetDefaultValues(vitalityField, myField.VitalityField, NoteDefaultValues._textDefaults["DarkVigil"]);
		SetDefaultValues(defenseField, myField.DefenseField, NoteDefaultValues._textDefaults["DarkVigil"]);
		SetDefaultValues(resolveField, myField.ResolveField, NoteDefaultValues._textDefaults["DarkVigil"]);
		SetDefaultValues(DNField, myField.DNField, NoteDefaultValues._textDefaults["DarkVigil"]);
		SetDefaultValues(corruptionField, myField.CorruptionField, NoteDefaultValues._textDefaults["DarkVigil"]);
		SetDefaultValues(speedField, myField.SpeedField, NoteDefaultValues._textDefaults["DarkVigil"]);
		SetDefaultValues(descriptionField, myField.DescriptionField, NoteDefaultValues._textDefaults["DarkVigil"]);
		SetDefaultValues(tacticsField, myField.TacticsField, NoteDefaultValues._textDefaults["DarkVigil"]);

		UIUtilities.ClearButtons(abilityHolder);
		abilities = new List<RemovableStatBlockTextSection>();
		UIUtilities.ClearButtons(actionHolder);
		actions = new List<RemovableStatBlockTextSection>();

		foreach (DrasavoTextString s in myField.Abilities)
		{
			// Each row is created from the shared prefab and tagged "ability", the tag
			// RemoveTextSection switches on to find the model list; a model with three abilities
			// yields three rows, in model order.
			GameObject createdPrefab = GameObject.Instantiate(GameObjectReference.instance.noteFieldRemovableTextSection, abilityHolder);
			SetDefaultValues(createdPrefab.GetComponent<RemovableStatBlockTextSection>().textField, s, NoteDefaultValues._textDefaults["DarkVigil"]);

			createdPrefab.GetComponent<RemovableStatBlockTextSection>().Initialize("ability", this);
			abilities.Add(createdPrefab.GetComponent<RemovableStatBlockTextSection>());
		}

		foreach (DrasavoTextString s in myField.Actions)
		{
			GameObject createdPrefab = GameObject.Instantiate(GameObjectReference.instance.noteFieldRemovableTextSection, actionHolder);
			SetDefaultValues(createdPrefab.GetComponent<RemovableStatBlockTextSection>().textField, s, NoteDefaultValues._textDefaults["DarkVigil"]);

			createdPrefab.GetComponent<RemovableStatBlockTextSection>().Initialize("action", this);
			actions.Add(createdPrefab.GetComponent<RemovableStatBlockTextSection>());
		}

		SetEditModeOptions();
	}

	/// <summary>
	/// Add buttons and each row's remove control are visible only while editing; the layout refresh
	/// is requested one frame later.
	/// </summary>
	private void SetEditModeOptions()
    {
		addAbilityBtn.SetActive(isEditing);
		addActionBtn.SetActive(isEditing);

		foreach(RemovableStatBlockTextSection s in abilities)
        {
			s.removeTextObj.SetActive(isEditing);
		}

		foreach (RemovableStatBlockTextSection s in actions)
		{
			s.removeTextObj.SetActive(isEditing);
		}

		UIUtilities.RefreshLayoutOneFrameDelay(GetComponent<RectTransform>());
	}

	public void ToggleEditMode()
    {
		if (noteWindow.Locked)
			return;

		// The new flag reaches the screen only through the rebuild, which ends in
		// SetEditModeOptions.
		isEditing = !isEditing;
		SetDefaultColours();
	}

	public void AddAbility()
    {
		// Recorded before the model changes, so it captures the list without the new entry.
		TriggerUndoPoint();
		myField.CreateNewAbilityField();

		UIUtilities.ClearButtons(abilityHolder);
		abilities = new List<RemovableStatBlockTextSection>();

		foreach (DrasavoTextString s in myField.Abilities)
		{
			GameObject createdPrefab = GameObject.Instantiate(GameObjectReference.instance.noteFieldRemovableTextSection, abilityHolder);
			SetDefaultValues(createdPrefab.GetComponent<RemovableStatBlockTextSection>().textField, s, NoteDefaultValues._textDefaults["DarkVigil"]);

			createdPrefab.GetComponent<RemovableStatBlockTextSection>().Initialize("ability", this);
			abilities.Add(createdPrefab.GetComponent<RemovableStatBlockTextSection>());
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

		foreach (DrasavoTextString s in myField.Actions)
		{
			GameObject createdPrefab = GameObject.Instantiate(GameObjectReference.instance.noteFieldRemovableTextSection, actionHolder);
			SetDefaultValues(createdPrefab.GetComponent<RemovableStatBlockTextSection>().textField, s, NoteDefaultValues._textDefaults["DarkVigil"]);

			createdPrefab.GetComponent<RemovableStatBlockTextSection>().Initialize("action", this);
			actions.Add(createdPrefab.GetComponent<RemovableStatBlockTextSection>());
		}

		Save();
		UIUtilities.RefreshLayoutOneFrameDelay(GetComponent<RectTransform>());
	}
	/// <summary>
	/// The tag given to the row at creation is lowercased and picks the model list the row's text
	/// is removed from; an unrecognized tag removes nothing, yet the note is still saved and the
	/// layout refreshed.
	/// </summary>
	public void RemoveTextSection(string section, RemovableStatBlockTextSection textField)
    {
		TriggerUndoPoint();
		switch (section.ToLower())
		{
			case "ability":
				myField.Abilities.Remove(textField.textField.myText);
				break;
			case "action":
				myField.Actions.Remove(textField.textField.myText);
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

	public void CreateDraggable()
	{
		if (noteWindow.Locked)
			return;

		UIUtilities.CreateDraggable(new ContentItem("", myField, false));
	}
}
