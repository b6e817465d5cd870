using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Fifth-edition item block: name, type and description, styled from the "5e" text defaults.
/// </summary>
[System.Serializable]
public class ArkenNoteField5eItemBlock : DrasavoNoteField
{
	[field: System.NonSerialized]
	public event VoidEvent OnUpdateRequired;

	private DrasavoTextString _nameText;
	private DrasavoTextString _typeText;
	private DrasavoTextString _descriptionText;

	public ArkenNoteField5eItemBlock() : base("5eItemBlock")
	{
		_nameText = StyledText("Item Name", "5eHeading");
		_nameText.SetSizeAtPosition(80, 0, 20);
		_typeText = StyledText("Item type", "5eBlackItalic");
		_descriptionText = StyledText("Item description", "5eBlack");
	}

	/// <summary>
	/// Each text is copied into a new string, so edits to the copy do not reach the source.
	/// </summary>
	public ArkenNoteField5eItemBlock(DrasavoNoteField5eItemBlock other) : base(other.Name)
	{
		_nameText = new DrasavoTextString();
		_nameText.CopyFromTextString(other._nameText);
		_typeText = new DrasavoTextString();
		_typeText.CopyFromTextString(other._typeText);
		_descriptionText = new DrasavoTextString();
		_descriptionText.CopyFromTextString(other._descriptionText);
	}

	/// <summary>
	/// A text in the font, colour and settings of one _textDefaults entry.
	/// </summary>
	internal static DrasavoTextString StyledText(string text, string style)
	{
		DrasavoTextString s = new DrasavoTextString(text);
		DrasavoTextCharacter d = NoteDefaultValues._textDefaults[style];
		s.SetFont(d.Font);
		s.SetCharacterSettingsAtPosition(d, 0, text.Length);
		return s;
	}

	public DrasavoTextString NameField => _nameText;
	public DrasavoTextString TypeField => _typeText;
	public DrasavoTextString DescriptionField => _descriptionText;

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
		changed |= _nameText.ChangeLink(oldLink, newLink);
		changed |= _typeText.ChangeLink(oldLink, newLink);
		changed |= _descriptionText.ChangeLink(oldLink, newLink);
		if (changed)
			UpdateRequired();
	}

	public override List<string> AllLinks()
	{
		List<string> allLinks = new List<string>();
		allLinks.AddRange(_nameText.AllLinks());
		allLinks.AddRange(_typeText.AllLinks());
		allLinks.AddRange(_descriptionText.AllLinks());
		return allLinks;
	}
}
