/*
 * Holds one media entry of a note: a relative path to a content file, plus a frame colour, a
 * heading colour, a border flag and a display scale. The image, video and animation getters
 * resolve the path through DrasavoLibraryUpgrade on each read with a non-empty path, and nothing
 * is cached, so a changed path takes effect on the next read. All of them except Thumbnail look up
 * the ".rwfile" counterpart of the path. They wrap older DrasavoTile content in a
 * DrasavoTileUpgrade before testing what the tile holds. Serialization callbacks give a loaded
 * field a usable scale.
 */
using UnityEngine;

[System.Serializable]
public class ArkenNoteFieldMedia : DrasavoNoteField
{
	/// <summary>
	/// Path of the content file relative to the library, or null when no content has been chosen.
	/// It is also the single link reported by AllLinks and rewritten by ChangeLink.
	/// </summary>
	private string _contentPathRelative;
	private SVector3 _frameColor;
	private SVector3 _headingColor;
	private bool _showBorder;
	/// <summary>
	/// Display scale multiplier, where 1 means unscaled. The deserialization callbacks below keep a
	/// loaded value above zero.
	/// </summary>
	private float _customScale = 1.0f;

	// Constructor for making an empty field
	public ArkenNoteFieldMedia(string name) : base(name)
    {
		_contentPathRelative = null;
		_frameColor = SVector3.FromColor(NoteDefaultValues._mediaFrameDefaultColor);
		_headingColor = SVector3.FromColor(NoteDefaultValues._textFieldHeadingDefaultColor);
		_showBorder = true;
		_customScale = 1.0f;
	}

	// Constructor for making a copy
	public ArkenNoteFieldMedia(DrasavoNoteFieldMedia other) : base (other.Name)
	{
		_contentPathRelative = other._contentPathRelative;
		_frameColor = other._frameColor;
		_headingColor = other._headingColor;
		_showBorder = other._showBorder;
		_customScale = other._customScale;
	}

	public void CreatePresetFromMediaField(DrasavoNoteFieldMedia c)
	{
		// A preset keeps only the styling, so the content path is cleared rather than copied.
		_contentPathRelative = null;
		_frameColor = c._frameColor;
		_headingColor = c._headingColor;
		_showBorder = c._showBorder;
		_customScale = c._customScale;
	}

	public void CopyProperties(DrasavoNoteFieldMedia field)
	{
		// New SVector3 instances are built so this field and the source do not share colour
		// objects. A null colour stays null, and the getters then fall back to the defaults.
		_frameColor = field._frameColor == null ? null : new SVector3(field._frameColor.ToVector3());
		_headingColor = field._headingColor == null ? null : new SVector3(field._headingColor.ToVector3());
		_showBorder = field._showBorder;
		_customScale = field._customScale;
	}

	public void SetContent(string filePath)
	{
		_contentPathRelative = filePath;
	}

	public string RelativeContentPath
	{
		get
		{
			return _contentPathRelative;
		}
	}

	public DrasavoImage Thumbnail
	{
		get
		{
			// Unlike the other media getters, the thumbnail is looked up under the stored path
			// unchanged, and only DrasavoTileMeta content yields a result.
			if (string.IsNullOrEmpty(_contentPathRelative))
				return null;

			ContentItem i = DrasavoLibraryUpgrade.GetContentForRelativeFilePath(_contentPathRelative);

			if (i == null)
				return null;

			DrasavoTileMeta c = i.Content as DrasavoTileMeta;
			
			if (c != null)
				return c.Thumbnail;

			return null;
		}
	}

	public DrasavoImage FullImage
	{
		get
		{
			if (string.IsNullOrEmpty(_contentPathRelative))
				return null;

			// The full content is read from the ".rwfile" counterpart of the stored path, not from
			// the stored path itself.
			ContentItem i = DrasavoLibraryUpgrade.GetContentForRelativeFilePath(Utilities.ReplaceExtension(_contentPathRelative,".rwfile"));

			if (i == null)
				return null;

			DrasavoTileUpgrade t;
			// Older DrasavoTile content is wrapped in a DrasavoTileUpgrade so the checks below
			// handle one type.
			if (i.Content is DrasavoTile)
				t = new DrasavoTileUpgrade(i.As<DrasavoTile>());
			else
				t = i.As<DrasavoTileUpgrade>();

			if (t != null)
			{
				if (t.Content is DrasavoImage)
				{
					return t.ObjectContent;
				}
				else if (t.Content is System.Collections.Generic.List<DrasavoImage>)
				{
					// An animation with no frames yields null instead of indexing an empty list.
					// Otherwise its first frame stands in for the still image.
					if (((System.Collections.Generic.List<DrasavoImage>)t.Content).Count == 0)
						return null;

					return t.AnimationContent[0];
				}
			}

			return null;
		}
	}

	public DrasavoImage AnimatedImage(int frameNo)
	{
		if (string.IsNullOrEmpty(_contentPathRelative))
			return null;

		ContentItem i = DrasavoLibraryUpgrade.GetContentForRelativeFilePath(Utilities.ReplaceExtension(_contentPathRelative, ".rwfile"));

		if (i == null)
			return null;

		DrasavoTileUpgrade t;
		if (i.Content is DrasavoTile)
			t = new DrasavoTileUpgrade(i.As<DrasavoTile>());
		else
			t = i.As<DrasavoTileUpgrade>();

		if (t != null)
		{
			// frameNo is used directly as an index into AnimationContent, so callers must stay
			// within 0 to AnimatedImageFrameCount - 1.
			return t.AnimationContent[frameNo];
		}
		return null;
	}

	public System.Collections.Generic.List<DrasavoImage> AllAnimatedFrames
	{
		get
		{
			if (string.IsNullOrEmpty(_contentPathRelative))
				return null;

			ContentItem i = DrasavoLibraryUpgrade.GetContentForRelativeFilePath(Utilities.ReplaceExtension(_contentPathRelative, ".rwfile"));

			if (i == null)
				return null;

			DrasavoTileUpgrade t;
			if (i.Content is DrasavoTile)
				t = new DrasavoTileUpgrade(i.As<DrasavoTile>());
			else
				t = i.As<DrasavoTileUpgrade>();

			if (t != null)
			{
				return t.AnimationContent;
			}
			return null;
		}
	}

	public int AnimatedImageFrameCount
	{
		get
		{
			if (string.IsNullOrEmpty(_contentPathRelative))
				return 0;

			ContentItem i = DrasavoLibraryUpgrade.GetContentForRelativeFilePath(Utilities.ReplaceExtension(_contentPathRelative, ".rwfile"));

			if (i == null)
				return 0;

			DrasavoTileUpgrade t;
			if (i.Content is DrasavoTile)
				t = new DrasavoTileUpgrade(i.As<DrasavoTile>());
			else
				t = i.As<DrasavoTileUpgrade>();

			if (t != null)
			{
				// Only list content counts as animated. A still image or a video gives 0, so this
				// count also tells callers whether AnimatedImage can be used.
				if (t.Content is System.Collections.Generic.List<DrasavoImage>)
					return t.AnimationContent.Count;
			}
			return 0;
		}
	}

	public DrasavoVideo FullVideo
	{
		get
		{
			if (string.IsNullOrEmpty(_contentPathRelative))
				return null;

			ContentItem i = DrasavoLibraryUpgrade.GetContentForRelativeFilePath(Utilities.ReplaceExtension(_contentPathRelative, ".rwfile"));

			if (i == null)
				return null;

			DrasavoTileUpgrade t;
			if (i.Content is DrasavoTile)
				t = new DrasavoTileUpgrade(i.As<DrasavoTile>());
			else
				t = i.As<DrasavoTileUpgrade>();

			if (t != null)
			{
				if (t.Content is DrasavoVideo)
				{
					return t.VideoContent;
				}
			}

			return null;
		}
	}

	public void SetFrameColor(Color c)
	{
		// Only the red, green and blue channels are stored. Alpha is dropped, and FrameColor
		// rebuilds the colour with Unity's default alpha of 1.
		_frameColor = new SVector3(c.r, c.g, c.b);
	}

	public Color FrameColor
	{
		get
		{
			// The colour can be null after copying from a field without one, and the media default
			// colour is returned in that case.
			if (_frameColor == null)
				return NoteDefaultValues._mediaFrameDefaultColor;

			return new Color(_frameColor.x, _frameColor.y, _frameColor.z);
		}
		private set
		{

		}
	}

	public void SetHeadingColor(Color c)
	{
		_headingColor = new SVector3(c.r, c.g, c.b);
	}

	public Color HeadingColor
	{
		get
		{
			if (_headingColor == null)
				return NoteDefaultValues._textFieldHeadingDefaultColor;

			return new Color(_headingColor.x, _headingColor.y, _headingColor.z);
		}
		private set
		{

		}
	}

	public void SetShowBorder(bool val)
	{
		_showBorder = val;
	}

	public bool ShowBorder
	{
		get
		{
			return _showBorder;
		}
	}

	public float CustomScale
	{
		get
		{
			return _customScale;
		}
	}

	public void SetCustomScale(float val)
	{
		_customScale = val;
	}

	public override System.Collections.Generic.List<string> AllLinks()
	{
		System.Collections.Generic.List<string> l = new System.Collections.Generic.List<string>();
		// The list always has exactly one entry: the content path as stored.
		l.Add(_contentPathRelative);
		return l;
	}

	public override void ChangeLink(string oldLink, string newLink)
	{
		// Only an exact, case-sensitive match of the whole relative path is replaced. Any other
		// path is left unchanged.
		if (_contentPathRelative == oldLink)
			SetContent(newLink);
	}

	[System.Runtime.Serialization.OnDeserializing]
	public void UpdateNewVariables(System.Runtime.Serialization.StreamingContext context)
	{
		_customScale = 1.0f;
	}

	[System.Runtime.Serialization.OnDeserialized]
	public void FixCustomScaleIssues(System.Runtime.Serialization.StreamingContext context)
	{
		// Any loaded scale of zero or below, e.g. 0 or -2, is reset to 1.
		if (_customScale <= 0.0f)
		{
			_customScale = 1.0f;
		}
	}
}
