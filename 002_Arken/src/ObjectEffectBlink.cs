/*
 * Blink effect holding one speed, default 2, which the copy constructor copies along with the base
 * name and enabled flag.
 */
using System;

[Serializable]
public class ObjectEffectBlink : ObjectEffectBase
{
	private float _speed;

	public ObjectEffectBlink()
		: base("Blink")
	{
		_speed = 2f;
	}

	public ObjectEffectBlink(ObjectEffectBlink other)
		: base(other)
	{
		_speed = other._speed;
	}

	public float Speed => _speed;

	public void SetSpeed(float val)
	{
		_speed = val;
	}
}
