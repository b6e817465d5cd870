using System.Collections.Generic;

/// <summary>
/// Dark Vigil creature block: name, description, vitality, resolve, defense, corruption, speed,
/// DN, dice and tactics, plus lists of abilities and actions, styled from the "DarkVigil" text
/// defaults.
/// </summary>
[System.Serializable]
public class ArkenNoteFieldStatBlockDarkVigil : DrasavoNoteField
{
	[field: System.NonSerialized]
	public event VoidEvent OnUpdateRequired;

	private DrasavoTextString _nameText;
	private DrasavoTextString _descriptionText;
	private DrasavoTextString _vitalityText;
	private DrasavoTextString _resolveText;
	private DrasavoTextString _defenseText;
	private DrasavoTextString _corruptionText;
	private DrasavoTextString _speedText;
	private DrasavoTextString _dnText;
	private DrasavoTextString _diceText;
	private DrasavoTextString _tacticsText;
	private List<DrasavoTextString> _abilities;
	private List<DrasavoTextString> _actions;

	public ArkenNoteFieldStatBlockDarkVigil() : base("DarkVigilStatBlock")
	{
		_nameText = Styled("Creature Name");
		_descriptionText = Styled("Creature description");
		_vitalityText = Styled("10");
		_resolveText = Styled("10");
		_defenseText = Styled("10");
		_corruptionText = Styled("0");
		_speedText = Styled("30 ft");
		_dnText = Styled("10");
		_diceText = DrasavoNoteField5eItemBlock.StyledText("1d6", "DarkVigilItalic");
		_tacticsText = Styled("Tactics");
		_abilities = new List<DrasavoTextString>();
		_actions = new List<DrasavoTextString>();
	}

	/// <summary>
	/// Each text and list entry is copied into a new string, so edits to the copy do not reach the
	/// source.
	/// </summary>
	public ArkenNoteFieldStatBlockDarkVigil(DrasavoNoteFieldStatBlockDarkVigil other) : base(other.Name)
	{
		_nameText = Copy(other._nameText);
		_descriptionText = Copy(other._descriptionText);
		_vitalityText = Copy(other._vitalityText);
		_resolveText = Copy(other._resolveText);
		_defenseText = Copy(other._defenseText);
		_corruptionText = Copy(other._corruptionText);
		_speedText = Copy(other._speedText);
		_dnText = Copy(other._dnText);
		_diceText = Copy(other._diceText);
		_tacticsText = Copy(other._tacticsText);
		_abilities = other._abilities.ConvertAll(Copy);
		_actions = other._actions.ConvertAll(Copy);
	}

	private static DrasavoTextString Styled(string text)
	{
		return DrasavoNoteField5eItemBlock.StyledText(text, "DarkVigil");
	}

	private static DrasavoTextString Copy(DrasavoTextString source)
	{
		DrasavoTextString s = new DrasavoTextString();
		s.CopyFromTextString(source);
		return s;
	}

	public DrasavoTextString NameField => _nameText;
	public DrasavoTextString DescriptionField => _descriptionText;
	public DrasavoTextString VitalityField => _vitalityText;
	public DrasavoTextString ResolveField => _resolveText;
	public DrasavoTextString DefenseField => _defenseText;
	public DrasavoTextString CorruptionField => _corruptionText;
	public DrasavoTextString SpeedField => _speedText;
	public DrasavoTextString DNField => _dnText;
	public DrasavoTextString DiceField => _diceText;
	public DrasavoTextString TacticsField => _tacticsText;
	/// <summary>
	/// The live lists: the UI removes entries from them directly.
	/// </summary>
	public List<DrasavoTextString> Abilities => _abilities;
	public List<DrasavoTextString> Actions => _actions;

	public void CreateNewAbilityField()
	{
		_abilities.Add(Styled("Ability. Ability description"));
	}

	public void CreateNewActionField()
	{
		_actions.Add(Styled("Action. Action description"));
	}

	private List<DrasavoTextString> AllTexts
	{
		get
		{
			List<DrasavoTextString> all = new List<DrasavoTextString> { _nameText, _descriptionText, _vitalityText, _resolveText, _defenseText, _corruptionText, _speedText, _dnText, _diceText, _tacticsText };
			all.AddRange(_abilities);
			all.AddRange(_actions);
			return all;
		}
	}

	public void UpdateRequired()
	{
		OnUpdateRequired?.Invoke();
	}

	/// <summary>
	/// Every text and list entry is rewritten; the update is raised once if any changed.
	/// </summary>
	public override void ChangeLink(string oldLink, string newLink)
	{
		bool changed = false;
		foreach (DrasavoTextString s in AllTexts)
			changed |= s.ChangeLink(oldLink, newLink);
		if (changed)
			UpdateRequired();
	}

	public override List<string> AllLinks()
	{
		List<string> allLinks = new List<string>();
		foreach (DrasavoTextString s in AllTexts)
			allLinks.AddRange(s.AllLinks());
		return allLinks;
	}
}
