/*
 * Stores a note's size as a float square size plus a heading colour, and raises OnSizeChanged
 * whenever the size is set. The int _squareSize only carries a size from older stored data. After
 * loading, a non-negative value is moved into the float and replaced by -1, which marks that
 * nothing is left to convert.
 */
using UnityEngine;
using UnityEngine.UI;

[System.Serializable]
public class ArkenNoteFieldSize : DrasavoNoteField
{
	private int _squareSize;
	private float _squareSizeNew;
	private SVector3 _headingColour;

	[field: System.NonSerialized]
	public event VoidEvent OnSizeChanged;

	public ArkenNoteFieldSize() : base("")
	{
		_squareSizeNew = 1;
		_squareSize = -1;
		_headingColour = SVector3.FromColor(NoteDefaultValues._sizeFieldHeadingDefaultColor);
	}

	public ArkenNoteFieldSize(DrasavoNoteFieldSize other) : base(other.Name)
	{
		_squareSize = other._squareSize;
		_squareSizeNew = other._squareSizeNew;
		_squareSize = other._squareSize;
		_headingColour = other._headingColour;
	}

	public float SquareSize
	{
		get
		{
			return _squareSizeNew;
		}
	}

	public void SetSquareSize(float size)
	{
		_squareSizeNew = size;
		if (OnSizeChanged != null)
			OnSizeChanged();
	}

	public Color HeadingColor
	{
		get
		{
			if (_headingColour == null)
				return NoteDefaultValues._sizeFieldHeadingDefaultColor;

			return _headingColour.ToColor;
		}
	}

	public void SetHeadingColor(Color c)
	{
		_headingColour = SVector3.FromColor(c);
	}

	[System.Runtime.Serialization.OnDeserialized]
	public void FixSquareSize(System.Runtime.Serialization.StreamingContext c)
	{
		// For example, a stored _squareSize of 3 becomes _squareSizeNew 3.0 and _squareSize -1, so
		// the value is not converted a second time.
		if (_squareSize >= 0)
		{
			_squareSizeNew = _squareSize;
			_squareSize = -1;
		}
	}
}
