/*
 * Rotate effect storing an unsigned speed and a clockwise flag. TrueSpeed combines them into a
 * signed rate. It can be converted from a legacy rotate effect whose speed sign carried the
 * direction.
 */
using System;

[Serializable]
public class ObjectEffectRotate : ObjectEffectBase
{
	private float _speed;

	private bool _clockwise;

	public float Speed => _speed;

	public bool Clockwise => _clockwise;

	/// <summary>
	/// Clockwise is negative, so speed 30 clockwise gives -30 and speed 30 counterclockwise gives
	/// 30.
	/// </summary>
	public float TrueSpeed
	{
		get
		{
			if (_clockwise)
			{
				return -_speed;
			}
			return _speed;
		}
	}

	public ObjectEffectRotate()
		: base("Rotate")
	{
		_speed = 30f;
		_clockwise = true;
	}

	/// <summary>
	/// A negative legacy speed becomes clockwise with its absolute value. Otherwise
	/// _clockwise keeps the type default of false.
	/// </summary>
	public ObjectEffectRotate(TileEffectRotate r)
		: base("Rotate")
	{
		_speed = r.GetProperty1();
		if (_speed < 0f)
		{
			_clockwise = true;
			_speed = 0f - _speed;
		}
	}

	public ObjectEffectRotate(ObjectEffectRotate other)
		: base(other)
	{
		_speed = other._speed;
		_clockwise = other._clockwise;
	}

	public void SetSpeed(float val)
	{
		_speed = val;
	}

	public void SetClockwise(bool val)
	{
		_clockwise = val;
	}

	/// <summary>
	/// Rejects tileable presets only.
	/// </summary>
	public override bool ValidEffectForContentType(DrasavoTilePresetBase preset)
	{
		if (preset is DrasavoTilePresetTileable)
		{
			return false;
		}
		return true;
	}
}
