using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// A rich-text note field: the text string (which carries the font) plus heading colour,
/// background colour and opacity, and border flag.
/// </summary>
[System.Serializable]
public class ArkenNoteFieldText : DrasavoNoteField
{
	private DrasavoTextString _text;
	private SVector3 _headingColor;
	private SVector3 _fieldColor;
	private float _bgOpacity;
	private bool _showBorder;

	[field: System.NonSerialized]
	public event VoidEvent OnUpdateRequired;

	public ArkenNoteFieldText(string name) : base(name)
	{
		_text = new DrasavoTextString();
		_headingColor = SVector3.FromColor(NoteDefaultValues._textFieldHeadingDefaultColor);
		_fieldColor = SVector3.FromColor(NoteDefaultValues._fieldDefaultColor);
		_bgOpacity = 1;
		_showBorder = true;
	}

	/// <summary>
	/// The text is copied character by character, so edits to the copy do not reach the source.
	/// </summary>
	public ArkenNoteFieldText(DrasavoNoteFieldText other) : base(other.Name)
	{
		_text = new DrasavoTextString();
		_text.CopyFromTextString(other._text);
		_headingColor = other._headingColor;
		_fieldColor = other._fieldColor;
		_bgOpacity = other._bgOpacity;
		_showBorder = other._showBorder;
	}

	/// <summary>
	/// Takes the other field's colours, opacity, border and font; the text itself is kept.
	/// </summary>
	public void CopyProperties(DrasavoNoteFieldText field)
	{
		_headingColor = new SVector3(field._headingColor.ToVector3());
		_fieldColor = new SVector3(field._fieldColor.ToVector3());
		_bgOpacity = field._bgOpacity;
		_showBorder = field._showBorder;
		_text.SetFont(field.Font);
	}

	public DrasavoTextString Text
	{
		get { return _text; }
	}

	public void SetTextString(DrasavoTextString text)
	{
		_text = text ?? new DrasavoTextString();
	}

	public string Font
	{
		get { return _text.Font; }
	}

	public void SetFont(string font)
	{
		_text.SetFont(font);
	}

	public Color HeadingColor
	{
		get { return _headingColor.ToColor; }
	}

	public void SetHeadingColor(Color c)
	{
		_headingColor = SVector3.FromColor(c);
	}

	/// <summary>
	/// The background colour with the field's opacity as its alpha.
	/// </summary>
	public Color FieldColor
	{
		get
		{
			Color c = _fieldColor.ToColor;
			c.a = _bgOpacity;
			return c;
		}
	}

	public void SetFieldColor(Color c)
	{
		_fieldColor = SVector3.FromColor(c);
	}

	public float BGOpacity
	{
		get { return _bgOpacity; }
	}

	public void SetBGOpacity(float val)
	{
		_bgOpacity = Mathf.Clamp01(val);
	}

	public bool ShowBorder
	{
		get { return _showBorder; }
	}

	public void SetShowBorder(bool val)
	{
		_showBorder = val;
	}

	public void UpdateRequired()
	{
		OnUpdateRequired?.Invoke();
	}

	public override void ChangeLink(string oldLink, string newLink)
	{
		if (_text.ChangeLink(oldLink, newLink))
			UpdateRequired();
	}

	public override List<string> AllLinks()
	{
		return _text.AllLinks();
	}
}
