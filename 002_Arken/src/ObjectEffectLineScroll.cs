/*
 * Line Scroll effect holding a speed, default 0.1, and a reverse flag. It is the only effect here
 * that is limited to repeatable presets.
 */
using System;

[Serializable]
public class ObjectEffectLineScroll : ObjectEffectBase
{
	private float _speed;

	private bool _reverse;

	public float Speed => _speed;

	public bool Reverse => _reverse;

	public ObjectEffectLineScroll()
		: base("Line Scroll")
	{
		_speed = 0.1f;
		_reverse = false;
	}

	public ObjectEffectLineScroll(ObjectEffectLineScroll other)
		: base(other)
	{
		_speed = other._speed;
		_reverse = other._reverse;
	}

	public void SetSpeed(float val)
	{
		_speed = val;
	}

	public void SetReverse(bool val)
	{
		_reverse = val;
	}

	/// <summary>
	/// Accepts repeatable presets and rejects every other type.
	/// </summary>
	public override bool ValidEffectForContentType(DrasavoTilePresetBase preset)
	{
		if (!(preset is DrasavoTilePresetRepeatable))
		{
			return false;
		}
		return true;
	}
}
