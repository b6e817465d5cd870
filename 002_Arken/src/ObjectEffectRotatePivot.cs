/*
 * Pivot Rotate effect that mirrors the Rotate effect under a different name. It stores an unsigned
 * speed and a clockwise flag, and TrueSpeed returns the signed rate.
 */
using System;

[Serializable]
public class ObjectEffectRotatePivot : ObjectEffectBase
{
	private float _speed;

	private bool _clockwise;

	public float Speed => _speed;

	public bool Clockwise => _clockwise;

	/// <summary>
	/// Clockwise gives a negative value, for example 30 becomes -30.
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

	public ObjectEffectRotatePivot()
		: base("Pivot Rotate")
	{
		_speed = 30f;
		_clockwise = true;
	}

	/// <summary>
	/// A legacy speed of -20 becomes speed 20 clockwise. A positive speed leaves clockwise at its
	/// default of false.
	/// </summary>
	public ObjectEffectRotatePivot(TileEffectRotate r)
		: base("Pivot Rotate")
	{
		_speed = r.GetProperty1();
		if (_speed < 0f)
		{
			_clockwise = true;
			_speed = 0f - _speed;
		}
	}

	public ObjectEffectRotatePivot(ObjectEffectRotatePivot other)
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
