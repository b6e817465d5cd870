/*
 * Float effect holding direction, distance and time. It can be converted from either legacy float
 * effect. Both legacy types map the same way, except that the horizontal variant gets direction 90
 * instead of 0.
 */
using System;

[Serializable]
public class ObjectEffectFloat : ObjectEffectBase
{
	private float _direction;

	private float _distance;

	private float _time;

	public float Direction => _direction;

	public float Distance => _distance;

	/// <summary>
	/// Speed exposes the stored time value, and SetSpeed writes the same field.
	/// </summary>
	public float Speed => _time;

	public ObjectEffectFloat()
		: base("Float")
	{
		_direction = 0f;
		_distance = 0.5f;
		_time = 1f;
	}

	/// <summary>
	/// Legacy property 1 becomes distance and property 2 becomes time, so legacy defaults of 0.5
	/// and 1 give distance 0.5 and time 1.
	/// </summary>
	public ObjectEffectFloat(TileEffectFloat legacy)
		: base("Float")
	{
		_direction = 0f;
		_distance = legacy.GetProperty1();
		_time = legacy.GetProperty2();
	}

	public ObjectEffectFloat(TileEffectHFloat legacy)
		: base("Float")
	{
		_direction = 90f;
		_distance = legacy.GetProperty1();
		_time = legacy.GetProperty2();
	}

	public ObjectEffectFloat(ObjectEffectFloat other)
		: base(other)
	{
		_direction = other._direction;
		_distance = other._distance;
		_time = other._time;
	}

	public void SetDirection(float val)
	{
		_direction = val;
	}

	public void SetDistance(float val)
	{
		_distance = val;
	}

	public void SetSpeed(float val)
	{
		_time = val;
	}

	/// <summary>
	/// Rejects tileable presets and accepts all others.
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
