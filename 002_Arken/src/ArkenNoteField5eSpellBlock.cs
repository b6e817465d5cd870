/*
 * Holds the ten styled texts of a spell block note field and keeps them in step when links change.
 * The default constructor fills each text with placeholder wording styled by
 * DrasavoNoteField5eItemBlock.StyledText, while the copy constructor fills each one through Copy
 * from another block. AllTexts lists the ten fields in one fixed order, and ChangeLink and
 * AllLinks walk that list, so a new text takes part in link handling only once it is added there.
 * OnUpdateRequired fires at most once per ChangeLink, and only when some text reported a change.
 */
using System.Collections.Generic;

/// <summary>
/// Fifth-edition spell block: name, type, casting time, range, components, duration, attack or
/// save, damage or effect, description and higher levels, styled from the "5e" text defaults.
/// </summary>
[System.Serializable]
public class ArkenNoteField5eSpellBlock : DrasavoNoteField
{
	/// <summary>
	/// The event's backing field is excluded from serialization, so handlers are not stored with
	/// the field and have to be attached again after it is loaded.
	/// </summary>
	[field: System.NonSerialized]
	public event VoidEvent OnUpdateRequired;

	private DrasavoTextString _nameText;
	private DrasavoTextString _typeText;
	private DrasavoTextString _castingTimeText;
	private DrasavoTextString _rangeText;
	private DrasavoTextString _componentsText;
	private DrasavoTextString _durationText;
	private DrasavoTextString _attackSaveText;
	private DrasavoTextString _damageEffectText;
	private DrasavoTextString _descriptionText;
	private DrasavoTextString _higherLevelsText;

	public ArkenNoteField5eSpellBlock() : base("5eSpellBlock")
	{
		_nameText = DrasavoNoteField5eItemBlock.StyledText("Spell Name", "5eHeading");
		_nameText.SetSizeAtPosition(80, 0, 20);
		_typeText = DrasavoNoteField5eItemBlock.StyledText("Cantrip", "5eBlackItalic");
		_castingTimeText = DrasavoNoteField5eItemBlock.StyledText("1 Action", "5eBlack");
		_rangeText = DrasavoNoteField5eItemBlock.StyledText("10ft", "5eBlack");
		_componentsText = DrasavoNoteField5eItemBlock.StyledText("V, S", "5eBlack");
		_durationText = DrasavoNoteField5eItemBlock.StyledText("1 Round", "5eBlack");
		_attackSaveText = DrasavoNoteField5eItemBlock.StyledText("WIS Save", "5eBlack");
		_damageEffectText = DrasavoNoteField5eItemBlock.StyledText("Fire", "5eBlack");
		_descriptionText = DrasavoNoteField5eItemBlock.StyledText("Spell description", "5eBlack");
		_higherLevelsText = DrasavoNoteField5eItemBlock.StyledText("At higher levels", "5eBlack");
	}

	/// <summary>
	/// Each text is copied into a new string, so edits to the copy do not reach the source.
	/// </summary>
	public ArkenNoteField5eSpellBlock(DrasavoNoteField5eSpellBlock other) : base(other.Name)
	{
		_nameText = Copy(other._nameText);
		_typeText = Copy(other._typeText);
		_castingTimeText = Copy(other._castingTimeText);
		_rangeText = Copy(other._rangeText);
		_componentsText = Copy(other._componentsText);
		_durationText = Copy(other._durationText);
		_attackSaveText = Copy(other._attackSaveText);
		_damageEffectText = Copy(other._damageEffectText);
		_descriptionText = Copy(other._descriptionText);
		_higherLevelsText = Copy(other._higherLevelsText);
	}

	/// <summary>
	/// Builds an empty string and fills it from the source, so the result is a separate object from
	/// the source.
	/// </summary>
	private static DrasavoTextString Copy(DrasavoTextString source)
	{
		DrasavoTextString s = new DrasavoTextString();
		s.CopyFromTextString(source);
		return s;
	}

	public DrasavoTextString NameField => _nameText;
	public DrasavoTextString TypeField => _typeText;
	public DrasavoTextString CastingTimeField => _castingTimeText;
	public DrasavoTextString RangeField => _rangeText;
	public DrasavoTextString ComponentsField => _componentsText;
	public DrasavoTextString DurationField => _durationText;
	public DrasavoTextString AttackSaveField => _attackSaveText;
	public DrasavoTextString DamageEffectField => _damageEffectText;
	public DrasavoTextString DescriptionField => _descriptionText;
	public DrasavoTextString HigherLevelsField => _higherLevelsText;

	/// <summary>
	/// A new list is built on every read; it holds the current field references, so adding to or
	/// removing from it leaves the block unchanged.
	/// </summary>
	private List<DrasavoTextString> AllTexts => new List<DrasavoTextString> { _nameText, _typeText, _castingTimeText, _rangeText, _componentsText, _durationText, _attackSaveText, _damageEffectText, _descriptionText, _higherLevelsText };

	public void UpdateRequired()
	{
		OnUpdateRequired?.Invoke();
	}

	/// <summary>
	/// Every text is rewritten; the update is raised once if any changed.
	/// </summary>
	public override void ChangeLink(string oldLink, string newLink)
	{
		bool changed = false;
		// The |= operator evaluates every call, unlike ||, so texts after the first changed one
		// are still rewritten.
		foreach (DrasavoTextString s in AllTexts)
			changed |= s.ChangeLink(oldLink, newLink);
		if (changed)
			UpdateRequired();
	}

	public override List<string> AllLinks()
	{
		List<string> allLinks = new List<string>();
		// Links are returned in AllTexts order, and a link found in several texts appears once for
		// each.
		foreach (DrasavoTextString s in AllTexts)
			allLinks.AddRange(s.AllLinks());
		return allLinks;
	}
}
