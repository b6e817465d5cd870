using UnityEngine;

/// <summary>
/// The note's icon field: the icon's library path and frame colour, and the token identifier
/// (text, colour, shown or not) drawn on the note's map tokens.
/// </summary>
[System.Serializable]
public class ArkenNoteFieldIcon : DrasavoNoteField
{
	private string _contentPathRelative;
	private SVector3 _frameColor;
	private string _tokenIdentifier;
	private bool _showTokenIdentifier;
	private SVector3 _tokenIdentifierColor;

	/// <summary>
	/// Raised when the identifier is shown or hidden.
	/// </summary>
	[field: System.NonSerialized]
	public event VoidEvent OnTokenIdentifierChanged;
	/// <summary>
	/// Raised when the identifier's text or colour changes.
	/// </summary>
	[field: System.NonSerialized]
	public event VoidEvent OnTokenIdentifierTextChanged;

	public ArkenNoteFieldIcon() : base("")
	{
		_contentPathRelative = null;
		_frameColor = SVector3.FromColor(NoteDefaultValues._mediaFrameDefaultColor);
		_tokenIdentifier = "";
		_showTokenIdentifier = false;
		_tokenIdentifierColor = SVector3.FromColor(Color.white);
	}

	public ArkenNoteFieldIcon(DrasavoNoteFieldIcon other) : base(other.Name)
	{
		_contentPathRelative = other._contentPathRelative;
		_frameColor = other._frameColor;
		_tokenIdentifier = other._tokenIdentifier;
		_showTokenIdentifier = other._showTokenIdentifier;
		_tokenIdentifierColor = other._tokenIdentifierColor;
	}

	/// <summary>
	/// Takes the frame and identifier colours and the show flag; the icon path and the identifier
	/// text are kept, so two tokens stay told apart.
	/// </summary>
	public void CopyProperties(DrasavoNoteFieldIcon field)
	{
		_frameColor = new SVector3(field._frameColor.ToVector3());
		_tokenIdentifierColor = new SVector3(field._tokenIdentifierColor.ToVector3());
		SetShowTokenIdentifier(field._showTokenIdentifier);
	}

	public void SetContent(string filePath)
	{
		_contentPathRelative = filePath;
	}

	public string RelativeContentPath
	{
		get { return _contentPathRelative; }
	}

	public Color FrameColor
	{
		get { return _frameColor.ToColor; }
	}

	public void SetFrameColor(Color c)
	{
		_frameColor = SVector3.FromColor(c);
	}

	public string TokenIdentifier
	{
		get { return _tokenIdentifier ?? ""; }
	}

	public void SetTokenIdentifier(string val)
	{
		_tokenIdentifier = val ?? "";
		OnTokenIdentifierTextChanged?.Invoke();
	}

	public bool ShowTokenIdentifier
	{
		get { return _showTokenIdentifier; }
	}

	public void SetShowTokenIdentifier(bool val)
	{
		_showTokenIdentifier = val;
		OnTokenIdentifierChanged?.Invoke();
	}

	public Color TokenIdentifierColor
	{
		get { return _tokenIdentifierColor.ToColor; }
	}

	public void SetTokenIdentifierColor(Color c)
	{
		_tokenIdentifierColor = SVector3.FromColor(c);
		OnTokenIdentifierTextChanged?.Invoke();
	}
}
