/*
 * Keeps a rollable table as an ordered list of rows, each covering a From–To range of roll results
 * with an outcome text. A new row continues from the last row's upper bound.
 * EnsureCorrectFieldValues renumbers the rows so their ranges run on from 1 without gaps. Link
 * changes in row text raise OnUpdateRequired so a view can redraw.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

[System.Serializable]
public class ArkenNoteFieldRollableTable : DrasavoNoteField
{
	private List<DrasavoNoteFieldRollableTableRow> _rows;

	[field: System.NonSerialized]
	public event VoidEvent OnUpdateRequired;

	public ArkenNoteFieldRollableTable(string name) : base(name)
	{
		// The table starts with one row so CreateNewRow has a last row to continue from. With an
		// empty list the index would be -1, and List throws.
		_rows = new List<DrasavoNoteFieldRollableTableRow>();
		_rows.Add(new DrasavoNoteFieldRollableTableRow());
	}

	public ArkenNoteFieldRollableTable(DrasavoNoteFieldRollableTable other) : base(other.Name)
	{
		_rows = new List<DrasavoNoteFieldRollableTableRow>();

		foreach (DrasavoNoteFieldRollableTableRow r in other._rows)
		{
			_rows.Add(new DrasavoNoteFieldRollableTableRow(r));
		}
	}

	public List<DrasavoNoteFieldRollableTableRow> Rows
	{
		get
		{
			return _rows;
		}
	}

	public void CreateNewRow()
	{
		// For example, a last row of 1–4 gives a new row of 5–5.
		DrasavoNoteFieldRollableTableRow r = new DrasavoNoteFieldRollableTableRow(_rows[_rows.Count-1].To);
			
		_rows.Add(r);
	}

	public void RemoveRow(DrasavoNoteFieldRollableTableRow row)
	{
		_rows.Remove(row);
	}

	public void EnsureCorrectFieldValues()
	{
		Debug.Log("Ensuring correct field values!");
		int previousVal = 1;
		for (int i = 0; i < _rows.Count; i++)
		{ 
			// Each row keeps its span while being shifted. Rows 1–3 and 6–8 become 1–3 and 4–6,
			// because the second row's From of 6 differs from 4 and its delta of 2 is reapplied.
			int rowDelta = _rows[i].To - _rows[i].From;

			if (_rows[i].From != previousVal)
			{
				// Both setters skip the From ≤ To clamp, because moving a row's range up past its
				// old To would otherwise be clamped. Passing external fires each row's change
				// event so its view refreshes.
				_rows[i].SetFrom(previousVal, true, true);
				_rows[i].SetTo(previousVal + rowDelta, true, true);
			}

			previousVal = _rows[i].To + 1;
		}
	}

	public void UpdateRequired()
	{
		if (OnUpdateRequired != null)
			OnUpdateRequired();
	}

	public override void ChangeLink(string oldLink, string newLink)
	{
		bool changesMade = false;

		foreach (DrasavoNoteFieldRollableTableRow r in _rows)
		{
			// The call comes first so every row is visited. With changesMade on the left, || would
			// skip the remaining rows once one row had changed.
			changesMade = r.Data.ChangeLink(oldLink, newLink) || changesMade;
		}
		if (changesMade)
		{
			Debug.Log("Link changed! Updating field");
			UpdateRequired();
		}
	}

	public override List<string> AllLinks()
	{
		List<string> links = new List<string>();

		foreach (DrasavoNoteFieldRollableTableRow r in _rows)
		{
			links.AddRange(r.AllLinks());
		}

		return links;
	}

	public void UpdateLinkColours()
	{
	}
}
