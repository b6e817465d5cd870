/*
 * Double Click effect that stores a relative content path, which is null until set, and is valid
 * for every preset type.
 */
using System;

[Serializable]
public class ObjectEffectDoubleClick : ObjectEffectBase
{
	private string _relativepath;

	public ObjectEffectDoubleClick()
		: base("Double Click")
	{
		_relativepath = null;
	}

	public ObjectEffectDoubleClick(ObjectEffectDoubleClick other)
		: base(other)
	{
		_relativepath = other._relativepath;
	}

	public string ContentPath => _relativepath;

	public void SetContentPath(string val)
	{
		_relativepath = val;
	}

	/// <summary>
	/// Accepts every preset, the same as the base.
	/// </summary>
	public override bool ValidEffectForContentType(DrasavoTilePresetBase preset)
	{
		return true;
	}
}
