/// <summary>
/// One row of a rollable table: an inclusive From–To range of roll results, both at least 1, and an
/// outcome text that can hold links. The setters keep From ≤ To unless told to ignore that rule.
/// They raise OnFromToValuesChangedExternally only when called with external set to true, as the
/// table's renumbering does.
/// </summary>
[System.Serializable]
public class DrasavoNoteFieldRollableTableRow
{
	private int _from;
	private int _to;
	private DrasavoTextString _data;

	[field: System.NonSerialized]
	public event VoidEvent OnFromToValuesChangedExternally;

	public DrasavoNoteFieldRollableTableRow()
	{
		_from = 1;
		_to = 1;
		_data = new DrasavoTextString("Enter outcome here");
	}

	public DrasavoNoteFieldRollableTableRow(int prevValue)
	{
		// For example, a prevValue of 4 gives a row covering 5–5.
		_from = prevValue + 1;
		_to = _from;
		_data = new DrasavoTextString("Enter outcome here");
	}

	public DrasavoNoteFieldRollableTableRow(DrasavoNoteFieldRollableTableRow other)
	{
		_from = other._from;
		_to = other._to;
		_data = new DrasavoTextString();
		// The outcome text goes into a new DrasavoTextString rather than sharing the source row's
		// instance.
		_data.CopyFromTextString(other._data);
	}

	public int From
	{
		get
		{
			return _from;
		}
	}

	public void SetFrom(string from)
	{
		int f;

		// Text that is not an integer is ignored and leaves From unchanged.
		if (!int.TryParse(from, out f))
			return;

		SetFrom(f, false, false);
	}

	public void SetFrom(int val, bool ignoreMinMaxRule, bool external)
	{
		if (val <= 0)
			return;

		// For example, with To at 5, SetFrom(9, false, false) stores 5.
		if (val > _to && !ignoreMinMaxRule)
			val = _to;

		_from = val;

		if (external)
		{
			if (OnFromToValuesChangedExternally != null)
				OnFromToValuesChangedExternally();
		}
	}

	public int To
	{
		get
		{
			return _to;
		}
	}

	public void SetTo(string to)
	{
		int t;

		if (!int.TryParse(to, out t))
			return;

		SetTo(t, false, false);
	}

	public void SetTo(int val, bool ignoreMinMaxRule, bool external)
	{
		if (val <= 0)
			return;

		// For example, with From at 3, a request for a To of 1 stores 3.
		if (val < _from && !ignoreMinMaxRule)
			val = _from;

		_to = val;

		if (external)
		{
			if (OnFromToValuesChangedExternally != null)
				OnFromToValuesChangedExternally();
		}
	}

	public System.Collections.Generic.List<string> AllLinks()
	{
		return _data.AllLinks();
	}

	public DrasavoTextString Data 
	{ 
		get
		{
			return _data;
		}
	}
}
