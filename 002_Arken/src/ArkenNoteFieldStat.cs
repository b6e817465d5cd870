/// <summary>
/// Holds a stat shown on a note: current, minimum and maximum values as text, a layout kind, four
/// display colours and an indicator flag. Value setters raise OnStatValueChanged and the indicator
/// method raises OnStatIndicatorStateChanged, while colour setters raise nothing. Apart from being
/// copied, the float value fields serve only after loading, to rebuild text values that are missing
/// from the stored data. Missing colours are filled with defaults at the same point.
/// </summary>
[System.Serializable]
public class ArkenNoteFieldStat : DrasavoNoteField
{
	public enum StatFieldType
	{
		Single,
		Split,
		MinMax
	};

	/// <summary>
	/// Numeric values for stored data that has no text values. The name-and-type constructor leaves
	/// them at 0.
	/// </summary>
	private float _currentValue;
	private float _minValue;
	private float _maxValue;

	/// <summary>
	/// Values are stored as text, so any entry is accepted. StatCanBePercentage checks whether the
	/// text parses as a number.
	/// </summary>
	private string _currentValueStr;
	private string _minValueStr;
	private string _maxValueStr;

	private StatFieldType _statType;

	private SVector3 _fieldColor;
	private SVector3 _currentValueColour;
	private SVector3 _maxValueColour;
	private SVector3 _nameColour;

	/// <summary>
	/// Whether the stat's indicator is on. It is changed through IndicatorStateChanged, which also
	/// notifies listeners.
	/// </summary>
	private bool _indicated;

	#region Events

	[field: System.NonSerialized]
	public event VoidEvent OnStatValueChanged;
	[field: System.NonSerialized]
	public event BoolEvent OnStatIndicatorStateChanged;

	#endregion

	public ArkenNoteFieldStat(string name, StatFieldType stat) : base(name)
    {
		_currentValueStr = "0";
		_minValueStr = "0";
		_maxValueStr = "0";

		_indicated = false;

		_statType = stat;

		_fieldColor = SVector3.FromColor(NoteDefaultValues._statFieldDefaultFrameColor);
		_nameColour = SVector3.FromColor(NoteDefaultValues._statFieldDefaultNameColor);
		_currentValueColour = SVector3.FromColor(NoteDefaultValues._statFieldCurrentValueDefaultColor);
		_maxValueColour = SVector3.FromColor(NoteDefaultValues._statFieldMaxValueValueDefaultColor);
	}

	public ArkenNoteFieldStat(DrasavoNoteFieldStat other) : base(other.Name)
	{
		_currentValue = other._currentValue;
		_minValue = other._minValue;
		_maxValue = other._maxValue;

		_currentValueStr = other._currentValueStr;
		_minValueStr = other._minValueStr;
		_maxValueStr = other._maxValueStr;

		_statType = other._statType;

		_fieldColor = other._fieldColor;
		_nameColour = other._nameColour;
		_currentValueColour = other._currentValueColour;
		_maxValueColour = other._maxValueColour;

		_indicated = other._indicated;
		if (_indicated)
			IndicatorStateChanged(_indicated);
	}

	public void CreatePresetFromStatField(DrasavoNoteFieldStat s)
	{
		// A preset copies only the four colours. The values, the stat type and the indicator state
		// are left as they are.
		_fieldColor = s._fieldColor;
		_currentValueColour = s._currentValueColour;
		_maxValueColour = s._maxValueColour;
		_nameColour = s._nameColour;
	}

	public void CopyProperties(DrasavoNoteFieldStat field)
	{
		// Each colour is rebuilt as a new SVector3 so the two fields do not share colour objects.
		// The source colours must be non-null, since a null one throws at ToVector3.
		_fieldColor = new SVector3(field._fieldColor.ToVector3());
		_currentValueColour = new SVector3(field._currentValueColour.ToVector3());
		_maxValueColour = new SVector3(field._maxValueColour.ToVector3());
		_nameColour = new SVector3(field._nameColour.ToVector3());
	}

	public StatFieldType StatType
	{
		get
		{
			return _statType;
		}
	}

	public bool StatCanBePercentage
	{
		get
		{
			// True only when both the current and the maximum text parse as floats, e.g. "7" and
			// "12". The minimum is not checked, and text such as "7/12" or an empty string gives
			// false.
			float c;
			if (!float.TryParse(_currentValueStr, out c))
				return false;

			float m;
			if (!float.TryParse(_maxValueStr, out m))
				return false;

			return true;
		}
	}

	#region Current Value

	public string CurrentValue
	{
		get
		{
			return _currentValueStr;
		}
	}

	public void SetCurrentValue(string val)
	{
		_currentValueStr = val;

		// Raised on every call, even when the text is unchanged.
		if (OnStatValueChanged != null)
			OnStatValueChanged();
	}

	#endregion

	#region Min Value

	public string MinValue
	{
		get
		{
			return _minValueStr;
		}
	}

	public void SetMinValue(string val)
	{
		_minValueStr = val;

		if (OnStatValueChanged != null)
			OnStatValueChanged();
	}

	#endregion

	#region Max Value

	public string MaxValue
	{
		get
		{
			return _maxValueStr;
		}
	}

	public void SetMaxValue(string val)
	{
		_maxValueStr = val;

		if (OnStatValueChanged != null)
			OnStatValueChanged();
	}

	#endregion

	#region Stat Indicator Turned On or Off

	public void IndicatorStateChanged(bool val)
	{
		// This method both stores the flag and notifies listeners, so it serves as the indicator's
		// setter.
		_indicated = val;
		if (OnStatIndicatorStateChanged != null)
			OnStatIndicatorStateChanged(val);
	}

	#endregion

	public void SetNameTextColour(UnityEngine.Color c)
	{
		_nameColour = SVector3.FromColor(c);
	}

	public UnityEngine.Color NameTextColour
	{
		get
		{
			// The colour is dereferenced without a null check. On a loaded field,
			// SetStatsCorrectly fills in any missing colour.
			return _nameColour.ToColor;
		}
	}

	public void SetFieldColour(UnityEngine.Color c)
	{
		_fieldColor = SVector3.FromColor(c);
	}

	public UnityEngine.Color FieldColour
	{
		get
		{
			return _fieldColor.ToColor;
		}
	}

	public void SetCurrentValueTextColour(UnityEngine.Color c)
	{
		_currentValueColour = SVector3.FromColor(c);
	}

	public UnityEngine.Color CurrentValueTextColour
	{
		get
		{
			return _currentValueColour.ToColor;
		}
	}

	public void SetMaxValueColour(UnityEngine.Color c)
	{
		_maxValueColour = SVector3.FromColor(c);
	}

	public UnityEngine.Color MaxValueColour
	{
		get
		{
			return _maxValueColour.ToColor;
		}
	}

	[System.Runtime.Serialization.OnDeserialized]
	private void SetStatsCorrectly(System.Runtime.Serialization.StreamingContext context)
	{
		// Older stored data has only the float values, so each missing text is rebuilt from its
		// float, e.g. a stored _currentValue of 5 becomes "5". Text that is already present is
		// kept.
		if (_currentValueStr == null)
			_currentValueStr = _currentValue.ToString();

		if (_minValueStr == null)
			_minValueStr = _minValue.ToString();

		if (_maxValueStr == null)
			_maxValueStr =  _maxValue.ToString();

		// Colours missing from the stored data get the same defaults that the name-and-type
		// constructor uses.
		if (_nameColour == null)
			_nameColour = SVector3.FromColor(NoteDefaultValues._statFieldDefaultNameColor);

		if (_fieldColor == null)
			_fieldColor = SVector3.FromColor(NoteDefaultValues._statFieldDefaultFrameColor);

		if (_currentValueColour == null)
			_currentValueColour = SVector3.FromColor(NoteDefaultValues._statFieldCurrentValueDefaultColor);

		if (_maxValueColour == null)
			_maxValueColour = SVector3.FromColor(NoteDefaultValues._statFieldMaxValueValueDefaultColor);
	}
}
