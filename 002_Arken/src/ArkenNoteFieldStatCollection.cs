using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// A block of stat fields kept in the user's order, with border and heading colours and a zoom
/// level for the whole block.
/// </summary>
[System.Serializable]
public class ArkenNoteFieldStatCollection : DrasavoNoteField
{
	private KVPOrderedList<DrasavoNoteFieldStat> _stats;
	private SVector3 _borderColor;
	private SVector3 _headingColor;
	private float _zoomLevel;

	public const float ZoomStep = 0.1f;
	public const float MinZoom = 0.5f;
	public const float MaxZoom = 2f;

	/// <summary>
	/// Raised by UIRefreshRequired, when the stats change outside the block's UI.
	/// </summary>
	[field: System.NonSerialized]
	public event VoidEvent OnUIRefreshRequired;

	public ArkenNoteFieldStatCollection(string name) : base(name)
	{
		_stats = new KVPOrderedList<DrasavoNoteFieldStat>();
		_borderColor = SVector3.FromColor(NoteDefaultValues._statBlockFieldDefaultFrameColour);
		_headingColor = SVector3.FromColor(NoteDefaultValues._statBlockFieldDefaultNameColour);
		_zoomLevel = 1;
	}

	/// <summary>
	/// Each stat is copied in order through its copy constructor.
	/// </summary>
	public ArkenNoteFieldStatCollection(DrasavoNoteFieldStatCollection other) : base(other.Name)
	{
		_stats = new KVPOrderedList<DrasavoNoteFieldStat>();
		foreach (var kvp in other._stats.Ordered)
		{
			_stats.AddEntry(new DrasavoNoteFieldStat(kvp.Value));
		}
		_borderColor = other._borderColor;
		_headingColor = other._headingColor;
		_zoomLevel = other._zoomLevel;
	}

	/// <summary>
	/// Template of another block: the same stats by name and type, with their colours but fresh
	/// values.
	/// </summary>
	public void CreatePresetFromStatCollection(DrasavoNoteFieldStatCollection c)
	{
		_stats = new KVPOrderedList<DrasavoNoteFieldStat>();
		foreach (var kvp in c._stats.Ordered)
		{
			DrasavoNoteFieldStat stat = new DrasavoNoteFieldStat(kvp.Value.Name, kvp.Value.StatType);
			stat.CreatePresetFromStatField(kvp.Value);
			_stats.AddEntry(stat);
		}
		_borderColor = c._borderColor;
		_headingColor = c._headingColor;
		_zoomLevel = c._zoomLevel;
	}

	/// <summary>
	/// Takes the block's colours and zoom level; its stats are kept.
	/// </summary>
	public void CopyProperties(DrasavoNoteFieldStatCollection field)
	{
		_borderColor = new SVector3(field._borderColor.ToVector3());
		_headingColor = new SVector3(field._headingColor.ToVector3());
		_zoomLevel = field._zoomLevel;
	}

	/// <summary>
	/// The stats in display order.
	/// </summary>
	public List<KVPOrderedList<DrasavoNoteFieldStat>.KVPEntry<DrasavoNoteFieldStat>> AllStats
	{
		get { return _stats.Ordered; }
	}

	public DrasavoNoteFieldStat AddStatBlock(string name, DrasavoNoteFieldStat.StatFieldType type)
	{
		DrasavoNoteFieldStat stat = new DrasavoNoteFieldStat(name, type);
		_stats.AddEntry(stat);
		return stat;
	}

	public int OrderForStat(DrasavoNoteFieldStat stat)
	{
		return _stats.GetOrderForEntry(stat);
	}

	/// <summary>
	/// Removes the stat at that order; the later ones move up. An order with no stat does nothing.
	/// </summary>
	public void RemoveSingleStatBlock(int order)
	{
		if (order < 0 || order >= _stats.Count)
			return;
		_stats.RemoveEntryFromPosition(order);
	}

	public void UIRefreshRequired()
	{
		OnUIRefreshRequired?.Invoke();
	}

	public Color BorderColor
	{
		get { return _borderColor.ToColor; }
	}

	public void SetBorderColor(Color c)
	{
		_borderColor = SVector3.FromColor(c);
	}

	public Color HeadingColor
	{
		get { return _headingColor.ToColor; }
	}

	public void SetHeadingColor(Color c)
	{
		_headingColor = SVector3.FromColor(c);
	}

	public float ZoomLevel
	{
		get { return _zoomLevel; }
	}

	/// <summary>
	/// One step up, at most MaxZoom.
	/// </summary>
	public void ZoomLevelUp()
	{
		_zoomLevel = Mathf.Min(MaxZoom, Mathf.Round((_zoomLevel + ZoomStep) * 10) / 10);
	}

	/// <summary>
	/// One step down, at least MinZoom.
	/// </summary>
	public void ZoomLevelDown()
	{
		_zoomLevel = Mathf.Max(MinZoom, Mathf.Round((_zoomLevel - ZoomStep) * 10) / 10);
	}
}
