/*
 * Holds a divider line's colour and thickness, starting from the note defaults, and keeps
 * thickness at zero or above through its setter.
 */
using UnityEngine;

/// <summary>
/// A horizontal divider line with its colour and thickness.
/// </summary>
[System.Serializable]
public class ArkenNoteFieldHLine : DrasavoNoteField
{
	private SVector3 _lineColor;
	private int _lineThickness;

	public ArkenNoteFieldHLine() : base("")
	{
		_lineColor = SVector3.FromColor(NoteDefaultValues._hLineDefaultColor);
		_lineThickness = NoteDefaultValues._hLineDefaultThickness;
	}

	public ArkenNoteFieldHLine(DrasavoNoteFieldHLine other) : base(other.Name)
	{
		_lineColor = other._lineColor;
		_lineThickness = other._lineThickness;
	}

	/// <summary>
	/// Takes colour and thickness but not the name, and builds a new SVector3 for the colour; field
	/// and its colour must be non-null, since both are read unchecked.
	/// </summary>
	public void CopyProperties(DrasavoNoteFieldHLine field)
	{
		_lineColor = new SVector3(field._lineColor.ToVector3());
		_lineThickness = field._lineThickness;
	}

	public Color LineColor
	{
		// Rebuilt as a Color on each read from the stored SVector3.
		get { return _lineColor.ToColor; }
	}

	public void SetLineColor(Color c)
	{
		_lineColor = SVector3.FromColor(c);
	}

	public int LineThickness
	{
		get { return _lineThickness; }
	}

	/// <summary>
	/// Negative thicknesses are stored as 0.
	/// </summary>
	public void SetLineThickness(int thickness)
	{
		_lineThickness = Mathf.Max(0, thickness);
	}
}
