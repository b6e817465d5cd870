/*
 * Defines a serializable spell-block note field that holds eleven styled text strings, such as
 * name, level, casting time, components, school and description. The default constructor fills
 * each string with placeholder text and applies font, colour and character settings looked up by
 * key from NoteDefaultValues._textDefaults. The copy constructor builds fresh strings from another
 * block's strings. Link edits are passed down to every string, and if any string reports a change,
 * listeners on OnUpdateRequired are told to refresh. AllLinks gathers the links of all eleven
 * strings into one list.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

[Serializable]
public class ArkenNoteField5e2024SpellBlock : DrasavoNoteField
{
	// Text fields
	DrasavoTextString _nameText;
	DrasavoTextString _typeText;
	DrasavoTextString _spellLevelText;
	DrasavoTextString _castingTimeText;
	DrasavoTextString _rangeAreaText;
	DrasavoTextString _componentsText;
	DrasavoTextString _durationText;
	DrasavoTextString _schoolText;
	DrasavoTextString _attackSaveText;
	DrasavoTextString _damageEffectText;
	DrasavoTextString _descriptionText;

	/// <summary>
	/// The event's backing field is marked NonSerialized, so subscribers are not stored with the
	/// block. After deserialization the event is null, and listeners must subscribe again to hear
	/// about updates.
	/// </summary>
	[field: NonSerialized]
	public event VoidEvent OnUpdateRequired;

	#region INITIALISERS

	// Constructors
	public ArkenNoteField5e2024SpellBlock() : base("5e2024SpellBlock")
	{
		// Each string starts with placeholder text, and every style is read from a shared defaults
		// table. All the keys used here must exist in _textDefaults, or the dictionary indexer
		// throws while the block is being built.
		_nameText = new("Spell Name");
		// Only the name uses the "5e2024Heading" style. It also gets an explicit size call, which
		// none of the other fields get.
		_nameText.SetFont(NoteDefaultValues._textDefaults["5e2024Heading"].Font);
		_nameText.SetSizeAtPosition(80, 0, 20);
		_nameText.SetColourAtPosition(NoteDefaultValues._textDefaults["5e2024Heading"].Color, 0, 50);

		// The type line is the only field that uses the "5e2024White" style. All the fields after
		// it use "5e2024Black".
		_typeText = new("Spell");
		_typeText.SetFont(NoteDefaultValues._textDefaults["5e2024White"].Font);
		_typeText.SetColourAtPosition(NoteDefaultValues._textDefaults["5e2024White"].Color, 0, 100);
		_typeText.SetCharacterSettingsAtPosition(NoteDefaultValues._textDefaults["5e2024White"], 0, 50);

		_spellLevelText = new("Cantrip");
		_spellLevelText.SetFont(NoteDefaultValues._textDefaults["5e2024Black"].Font);
		_spellLevelText.SetColourAtPosition(NoteDefaultValues._textDefaults["5e2024Black"].Color, 0, 100);
		_spellLevelText.SetCharacterSettingsAtPosition(NoteDefaultValues._textDefaults["5e2024Black"], 0, 50);

		_castingTimeText = new("1 Action");
		_castingTimeText.SetFont(NoteDefaultValues._textDefaults["5e2024Black"].Font);
		_castingTimeText.SetColourAtPosition(NoteDefaultValues._textDefaults["5e2024Black"].Color, 0, 100);
		_castingTimeText.SetCharacterSettingsAtPosition(NoteDefaultValues._textDefaults["5e2024Black"], 0, 50);

		_rangeAreaText = new("10ft");
		_rangeAreaText.SetFont(NoteDefaultValues._textDefaults["5e2024Black"].Font);
		_rangeAreaText.SetColourAtPosition(NoteDefaultValues._textDefaults["5e2024Black"].Color, 0, 100);
		_rangeAreaText.SetCharacterSettingsAtPosition(NoteDefaultValues._textDefaults["5e2024Black"], 0, 50);

		_componentsText = new("V, S");
		_componentsText.SetFont(NoteDefaultValues._textDefaults["5e2024Black"].Font);
		_componentsText.SetColourAtPosition(NoteDefaultValues._textDefaults["5e2024Black"].Color, 0, 100);
		_componentsText.SetCharacterSettingsAtPosition(NoteDefaultValues._textDefaults["5e2024Black"], 0, 50);

		_durationText = new("1 Round");
		_durationText.SetFont(NoteDefaultValues._textDefaults["5e2024Black"].Font);
		_durationText.SetColourAtPosition(NoteDefaultValues._textDefaults["5e2024Black"].Color, 0, 100);
		_durationText.SetCharacterSettingsAtPosition(NoteDefaultValues._textDefaults["5e2024Black"], 0, 50);

		_schoolText = new("Divination");
		_schoolText.SetFont(NoteDefaultValues._textDefaults["5e2024Black"].Font);
		_schoolText.SetColourAtPosition(NoteDefaultValues._textDefaults["5e2024Black"].Color, 0, 100);
		_schoolText.SetCharacterSettingsAtPosition(NoteDefaultValues._textDefaults["5e2024Black"], 0, 50);

		_attackSaveText = new("WIS Save");
		_attackSaveText.SetFont(NoteDefaultValues._textDefaults["5e2024Black"].Font);
		_attackSaveText.SetColourAtPosition(NoteDefaultValues._textDefaults["5e2024Black"].Color, 0, 100);
		_attackSaveText.SetCharacterSettingsAtPosition(NoteDefaultValues._textDefaults["5e2024Black"], 0, 50);

		_damageEffectText = new("Fire");
		_damageEffectText.SetFont(NoteDefaultValues._textDefaults["5e2024Black"].Font);
		_damageEffectText.SetColourAtPosition(NoteDefaultValues._textDefaults["5e2024Black"].Color, 0, 100);
		_damageEffectText.SetCharacterSettingsAtPosition(NoteDefaultValues._textDefaults["5e2024Black"], 0, 50);

		_descriptionText = new("Spell description");
		_descriptionText.SetFont(NoteDefaultValues._textDefaults["5e2024Black"].Font);
		// Unlike the other body fields, which set colour over 0 to 100, the description sets
		// colour over 0 to 50, the same range passed to its character settings.
		_descriptionText.SetColourAtPosition(NoteDefaultValues._textDefaults["5e2024Black"].Color, 0, 50);
		_descriptionText.SetCharacterSettingsAtPosition(NoteDefaultValues._textDefaults["5e2024Black"], 0, 50);
	}

	// Clone
	public ArkenNoteField5e2024SpellBlock(DrasavoNoteField5e2024SpellBlock other) : base(other.Name)
	{
		// Each clone gets its own DrasavoTextString instances filled from the source, so the two
		// blocks never share a text object between them.
		_nameText = new();
		// CopyFromTextString fills each new empty string from the matching field of the source
		// block. Fields are copied one by one in declaration order.
		_nameText.CopyFromTextString(other._nameText);

		_typeText = new();
		_typeText.CopyFromTextString(other._typeText);

		_spellLevelText = new();
		_spellLevelText.CopyFromTextString(other._spellLevelText);

		_castingTimeText = new();
		_castingTimeText.CopyFromTextString(other._castingTimeText);

		_rangeAreaText = new();
		_rangeAreaText.CopyFromTextString(other._rangeAreaText);

		_componentsText = new();
		_componentsText.CopyFromTextString(other._componentsText);

		_durationText = new();
		_durationText.CopyFromTextString(other._durationText);

		_schoolText = new();
		_schoolText.CopyFromTextString(other._schoolText);

		_attackSaveText = new();
		_attackSaveText.CopyFromTextString(other._attackSaveText);
		
		_damageEffectText = new();
		_damageEffectText.CopyFromTextString(other._damageEffectText);

		_descriptionText = new();
		_descriptionText.CopyFromTextString(other._descriptionText);
	}
	#endregion

	#region ACCESSORS
	/// <summary>
	/// The accessors return the stored string objects themselves. Any edit made through them
	/// changes this block directly, and no update event is raised by that.
	/// </summary>
	public DrasavoTextString NameField => _nameText;
	public DrasavoTextString TypeField => _typeText;
	public DrasavoTextString SpellLevelField => _spellLevelText;
	public DrasavoTextString CastingTimeField => _castingTimeText;
	public DrasavoTextString RangeAreaField => _rangeAreaText;
	public DrasavoTextString ComponentsField => _componentsText;
	public DrasavoTextString DurationField => _durationText;
	public DrasavoTextString SchoolField => _schoolText;
	public DrasavoTextString AttackSaveField => _attackSaveText;
	public DrasavoTextString DamageEffectField => _damageEffectText;	
	public DrasavoTextString DescriptionField => _descriptionText;
	#endregion

	#region METHODS
	/// <summary>
	/// Raises OnUpdateRequired for any subscribers. The null-conditional call means nothing happens
	/// when no one is listening.
	/// </summary>
	public void UpdateRequired()
	{
		OnUpdateRequired?.Invoke();
	}

	public override void ChangeLink(string oldLink, string newLink)
	{
		bool changed = false;

		// The non-short-circuit | makes every field's ChangeLink run, even after an earlier one
		// has returned true. With ||, the first change would stop the rest from being rewritten.
		// For example, a link used in both the name and the description is replaced in both.
		changed =
		changed | _nameText.ChangeLink(oldLink, newLink)
		        | _typeText.ChangeLink(oldLink, newLink)
		        | _spellLevelText.ChangeLink(oldLink, newLink)
		        | _castingTimeText.ChangeLink(oldLink, newLink)
		        | _rangeAreaText.ChangeLink(oldLink, newLink)
		        | _componentsText.ChangeLink(oldLink, newLink)
		        | _durationText.ChangeLink(oldLink, newLink)
		        | _schoolText.ChangeLink(oldLink, newLink)
		        | _attackSaveText.ChangeLink(oldLink, newLink)
		        | _damageEffectText.ChangeLink(oldLink, newLink)
		        | _descriptionText.ChangeLink(oldLink, newLink);

		// One combined update is raised when at least one field changed. No update is raised when
		// none did.
		if (changed) 
		{
			Debug.Log("Link changed! Updating field");
			UpdateRequired();
		}
	}

	public override List<string> AllLinks()
	{
		// Links are appended field by field in declaration order. Duplicates are kept, so a link
		// used in two fields appears twice, and the list is empty when no field has links.
		List<string> result = new();
		result.AddRange(_nameText.AllLinks());
		result.AddRange(_typeText.AllLinks());
		result.AddRange(_spellLevelText.AllLinks());
		result.AddRange(_castingTimeText.AllLinks());
		result.AddRange(_rangeAreaText.AllLinks());
		result.AddRange(_componentsText.AllLinks());
		result.AddRange(_durationText.AllLinks());
		result.AddRange(_schoolText.AllLinks());
		result.AddRange(_attackSaveText.AllLinks());
		result.AddRange(_damageEffectText.AllLinks());
		result.AddRange(_descriptionText.AllLinks());

		return result;
	}

	public void UpdateLinkColours()
	{
	}
	#endregion
}
