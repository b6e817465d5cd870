using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// A folder of note fields, kept in the user's order; a note's root is a category with an empty
/// name. Sub-categories nest, and the whole-tree members (AllFields, NoteFieldTypeExists, the
/// single-field accessors, RemoveEntry, ChangeLink) walk every level.
/// </summary>
[Serializable]
public class ArkenNoteFieldCategory : DrasavoNoteField
{
	private KVPOrderedList<DrasavoNoteField> _fields;
	private SVector3 _textColour;
	private bool _open;

	public ArkenNoteFieldCategory(string name) : base(name)
	{
		_fields = new KVPOrderedList<DrasavoNoteField>();
		_textColour = SVector3.FromColor(NoteDefaultValues._categoryDefaultColor);
		_open = false;
	}

	/// <summary>
	/// Deep copy: every field below is copied through its own copy constructor, in the same order,
	/// so edits to the copy never reach the source. UIDs are not copied.
	/// </summary>
	public ArkenNoteFieldCategory(DrasavoNoteFieldCategory other) : base(other.Name)
	{
		_fields = new KVPOrderedList<DrasavoNoteField>();
		_textColour = other._textColour == null ? null : new SVector3(other._textColour.ToVector3());
		_open = other._open;
		foreach (var kvp in other._fields.Ordered)
		{
			DrasavoNoteField copy = CopyField(kvp.Value);
			if (copy != null)
				_fields.AddEntry(copy);
		}
	}

	/// <summary>
	/// Builds this category as a template of c: the same layout and styling, with media links and
	/// stat values left empty (see CreatePresetFromMediaField and CreatePresetFromStatField).
	/// </summary>
	public void CreatePresetFromCategoryField(DrasavoNoteFieldCategory c)
	{
		_textColour = c._textColour == null ? null : new SVector3(c._textColour.ToVector3());
		_open = c._open;
		foreach (var kvp in c._fields.Ordered)
		{
			DrasavoNoteField f = kvp.Value;
			DrasavoNoteField preset;
			if (f is DrasavoNoteFieldCategory)
			{
				DrasavoNoteFieldCategory cat = new DrasavoNoteFieldCategory(f.Name);
				cat.CreatePresetFromCategoryField(f as DrasavoNoteFieldCategory);
				preset = cat;
			}
			else if (f is DrasavoNoteFieldMedia)
			{
				DrasavoNoteFieldMedia media = new DrasavoNoteFieldMedia(f.Name);
				media.CreatePresetFromMediaField(f as DrasavoNoteFieldMedia);
				preset = media;
			}
			else if (f is DrasavoNoteFieldStatCollection)
			{
				DrasavoNoteFieldStatCollection stats = new DrasavoNoteFieldStatCollection(f.Name);
				stats.CreatePresetFromStatCollection(f as DrasavoNoteFieldStatCollection);
				preset = stats;
			}
			else
			{
				preset = CopyField(f);
			}
			if (preset != null)
				_fields.AddEntry(preset);
		}
	}

	/// <summary>
	/// Takes the folder's look (text colour and open state), not its name or fields.
	/// </summary>
	public void CopyProperties(DrasavoNoteFieldCategory field)
	{
		if (field == null)
			return;
		_textColour = new SVector3(field.TextColor.r, field.TextColor.g, field.TextColor.b);
		_open = field._open;
	}

	/// <summary>
	/// A new copy of any note field type, or null for a null field.
	/// </summary>
	private static DrasavoNoteField CopyField(DrasavoNoteField f)
	{
		if (f is DrasavoNoteFieldCategory) return new DrasavoNoteFieldCategory(f as DrasavoNoteFieldCategory);
		if (f is DrasavoNoteFieldText) return new DrasavoNoteFieldText(f as DrasavoNoteFieldText);
		if (f is DrasavoNoteFieldMedia) return new DrasavoNoteFieldMedia(f as DrasavoNoteFieldMedia);
		if (f is DrasavoNoteFieldHLine) return new DrasavoNoteFieldHLine(f as DrasavoNoteFieldHLine);
		if (f is DrasavoNoteFieldIcon) return new DrasavoNoteFieldIcon(f as DrasavoNoteFieldIcon);
		if (f is DrasavoNoteFieldVision) return new DrasavoNoteFieldVision(f as DrasavoNoteFieldVision);
		if (f is DrasavoNoteFieldSize) return new DrasavoNoteFieldSize(f as DrasavoNoteFieldSize);
		if (f is DrasavoNoteFieldStatCollection) return new DrasavoNoteFieldStatCollection(f as DrasavoNoteFieldStatCollection);
		if (f is DrasavoNoteFieldStatBlock5e) return new DrasavoNoteFieldStatBlock5e(f as DrasavoNoteFieldStatBlock5e);
		if (f is DrasavoNoteFieldStat) return new DrasavoNoteFieldStat(f as DrasavoNoteFieldStat);
		if (f is DrasavoNoteFieldControllable) return new DrasavoNoteFieldControllable(f as DrasavoNoteFieldControllable);
		if (f is DrasavoNoteFieldListener) return new DrasavoNoteFieldListener(f as DrasavoNoteFieldListener);
		if (f is DrasavoNoteFieldRollableTable) return new DrasavoNoteFieldRollableTable(f as DrasavoNoteFieldRollableTable);
		if (f is DrasavoNoteField5eItemBlock) return new DrasavoNoteField5eItemBlock(f as DrasavoNoteField5eItemBlock);
		if (f is DrasavoNoteField5eSpellBlock) return new DrasavoNoteField5eSpellBlock(f as DrasavoNoteField5eSpellBlock);
		if (f is DrasavoNoteFieldStatBlockDarkVigil) return new DrasavoNoteFieldStatBlockDarkVigil(f as DrasavoNoteFieldStatBlockDarkVigil);
		if (f is DrasavoNoteField5e2024ItemBlock) return new DrasavoNoteField5e2024ItemBlock(f as DrasavoNoteField5e2024ItemBlock);
		if (f is DrasavoNoteField5e2024SpellBlock) return new DrasavoNoteField5e2024SpellBlock(f as DrasavoNoteField5e2024SpellBlock);
		if (f is DrasavoNoteField5e2024StatBlock) return new DrasavoNoteField5e2024StatBlock(f as DrasavoNoteField5e2024StatBlock);
		return f;
	}

	#region Properties
	public KVPOrderedList<DrasavoNoteField> GetFields
	{
		get { return _fields; }
	}

	public bool Open
	{
		get { return _open; }
	}

	public void SetOpen(bool val)
	{
		_open = val;
	}

	public Color TextColor
	{
		get
		{
			if (_textColour == null)
				return NoteDefaultValues._categoryDefaultColor;
			return _textColour.ToColor;
		}
	}

	public void SetTextColour(Color c)
	{
		_textColour = SVector3.FromColor(c);
	}

	public int OrderForNoteField(DrasavoNoteField field)
	{
		return _fields.GetOrderForEntry(field);
	}

	/// <summary>
	/// Every field below this category, depth first in display order: a sub-category comes before
	/// its own fields. This category itself is not included.
	/// </summary>
	public List<DrasavoNoteField> AllFields
	{
		get
		{
			List<DrasavoNoteField> all = new List<DrasavoNoteField>();
			foreach (var kvp in _fields.Ordered)
			{
				all.Add(kvp.Value);
				if (kvp.Value is DrasavoNoteFieldCategory)
					all.AddRange((kvp.Value as DrasavoNoteFieldCategory).AllFields);
			}
			return all;
		}
	}

	/// <summary>
	/// True when a field of exactly this type is anywhere below this category.
	/// </summary>
	public bool NoteFieldTypeExists(Type t)
	{
		return FirstFieldOfType(t) != null;
	}

	/// <summary>
	/// True when the field is this category's or one of its sub-categories'.
	/// </summary>
	public bool NoteFieldInCategoryPath(DrasavoNoteField field)
	{
		return AllFields.Contains(field);
	}

	private DrasavoNoteField FirstFieldOfType(Type t)
	{
		foreach (DrasavoNoteField f in AllFields)
		{
			if (f != null && f.GetType() == t)
				return f;
		}
		return null;
	}

	public DrasavoNoteFieldIcon IconField => FirstFieldOfType(typeof(DrasavoNoteFieldIcon)) as DrasavoNoteFieldIcon;
	public DrasavoNoteFieldSize SizeField => FirstFieldOfType(typeof(DrasavoNoteFieldSize)) as DrasavoNoteFieldSize;
	public DrasavoNoteFieldVision VisionField => FirstFieldOfType(typeof(DrasavoNoteFieldVision)) as DrasavoNoteFieldVision;
	public DrasavoNoteFieldListener ListenerField => FirstFieldOfType(typeof(DrasavoNoteFieldListener)) as DrasavoNoteFieldListener;
	public DrasavoNoteFieldControllable ControllableField => FirstFieldOfType(typeof(DrasavoNoteFieldControllable)) as DrasavoNoteFieldControllable;
	#endregion

	#region Adding and removing
	/// <summary>
	/// Puts the field at the given order, moving the ones at and after it down; -1 (or any
	/// negative order) puts it last. A null field is ignored.
	/// </summary>
	public DrasavoNoteField AddNoteField(DrasavoNoteField field, int order = -1)
	{
		if (field == null)
			return null;
		if (order < 0)
			_fields.AddEntry(field);
		else
			_fields.AddEntryAtPosition(field, order);
		return field;
	}

	/// <summary>
	/// Removes the field from whichever category below this one holds it, and tells its UI
	/// (OnNoteFieldRemoved). Returns false when the field is nowhere below.
	/// </summary>
	public bool RemoveEntry(DrasavoNoteField field)
	{
		if (field == null)
			return false;
		if (_fields.Contains(field))
		{
			_fields.RemoveEntry(field);
			field.FieldRemoved();
			return true;
		}
		foreach (var kvp in _fields.Ordered)
		{
			if (kvp.Value is DrasavoNoteFieldCategory && (kvp.Value as DrasavoNoteFieldCategory).RemoveEntry(field))
				return true;
		}
		return false;
	}

	public DrasavoNoteFieldCategory AddCategoryField(string name, int order = -1)
	{
		return (DrasavoNoteFieldCategory)AddNoteField(new DrasavoNoteFieldCategory(name), order);
	}

	public DrasavoNoteFieldText AddTextField(string name = "", int order = -1)
	{
		return AddTextField(new DrasavoNoteFieldText(name), order);
	}

	public DrasavoNoteFieldText AddTextField(DrasavoNoteFieldText field, int order = -1)
	{
		return (DrasavoNoteFieldText)AddNoteField(field, order);
	}

	public DrasavoNoteFieldMedia AddMediaField(string name, int order = -1)
	{
		return (DrasavoNoteFieldMedia)AddNoteField(new DrasavoNoteFieldMedia(name), order);
	}

	public DrasavoNoteFieldHLine AddHorizontalLineField(int order = -1)
	{
		return (DrasavoNoteFieldHLine)AddNoteField(new DrasavoNoteFieldHLine(), order);
	}

	public DrasavoNoteFieldRollableTable AddRollableTableField(string name, int order = -1)
	{
		return (DrasavoNoteFieldRollableTable)AddNoteField(new DrasavoNoteFieldRollableTable(name), order);
	}

	public DrasavoNoteFieldStatCollection AddStatBlockField(string name, int order = -1)
	{
		return (DrasavoNoteFieldStatCollection)AddNoteField(new DrasavoNoteFieldStatCollection(name), order);
	}

	public DrasavoNoteFieldIcon AddIconField(int order = -1)
	{
		return (DrasavoNoteFieldIcon)AddNoteField(new DrasavoNoteFieldIcon(), order);
	}

	public DrasavoNoteFieldSize AddSizeField(int order = -1)
	{
		return (DrasavoNoteFieldSize)AddNoteField(new DrasavoNoteFieldSize(), order);
	}

	public DrasavoNoteFieldVision AddVisionField(int order = -1)
	{
		return (DrasavoNoteFieldVision)AddNoteField(new DrasavoNoteFieldVision(), order);
	}

	public DrasavoNoteFieldControllable AddControllableField(int order = -1)
	{
		return (DrasavoNoteFieldControllable)AddNoteField(new DrasavoNoteFieldControllable(), order);
	}

	public DrasavoNoteFieldListener AddListenerField(int order = -1)
	{
		return (DrasavoNoteFieldListener)AddNoteField(new DrasavoNoteFieldListener(), order);
	}

	public DrasavoNoteFieldStatBlock5e AddStatBlock5eField(int order = -1)
	{
		return (DrasavoNoteFieldStatBlock5e)AddNoteField(new DrasavoNoteFieldStatBlock5e(), order);
	}

	public DrasavoNoteField5eItemBlock Add5eItemBlockField(int order = -1)
	{
		return (DrasavoNoteField5eItemBlock)AddNoteField(new DrasavoNoteField5eItemBlock(), order);
	}

	public DrasavoNoteField5eSpellBlock Add5eSpellBlockField(int order = -1)
	{
		return (DrasavoNoteField5eSpellBlock)AddNoteField(new DrasavoNoteField5eSpellBlock(), order);
	}

	public DrasavoNoteField5e2024StatBlock Add5e2024StatBlockField(int order = -1)
	{
		return (DrasavoNoteField5e2024StatBlock)AddNoteField(new DrasavoNoteField5e2024StatBlock(), order);
	}

	public DrasavoNoteField5e2024ItemBlock Add5e2024ItemBlockField(int order = -1)
	{
		return (DrasavoNoteField5e2024ItemBlock)AddNoteField(new DrasavoNoteField5e2024ItemBlock(), order);
	}

	public DrasavoNoteField5e2024SpellBlock Add5e2024SpellBlockField(int order = -1)
	{
		return (DrasavoNoteField5e2024SpellBlock)AddNoteField(new DrasavoNoteField5e2024SpellBlock(), order);
	}

	public DrasavoNoteFieldStatBlockDarkVigil AddStatBlockDarkVigilField(int order = -1)
	{
		return (DrasavoNoteFieldStatBlockDarkVigil)AddNoteField(new DrasavoNoteFieldStatBlockDarkVigil(), order);
	}
	#endregion

	/// <summary>
	/// Passes the rename to every field below. The category's own AllLinks stays empty: the note
	/// collects links field by field through AllFields.
	/// </summary>
	public override void ChangeLink(string oldLink, string newLink)
	{
		foreach (var kvp in _fields.Ordered)
		{
			if (kvp.Value != null)
				kvp.Value.ChangeLink(oldLink, newLink);
		}
	}
}
