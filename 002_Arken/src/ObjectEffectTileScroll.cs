/*
 * Tile Scroll effect holding a direction in degrees and a speed, valid only for tileable presets.
 * It can be converted from the legacy x and y scroll speeds into an angle and a magnitude.
 */
using System;
using UnityEngine;

[Serializable]
public class ObjectEffectTileScroll : ObjectEffectBase
{
	private float _direction;

	private float _speed;

	public float Direction => _direction;

	public float Speed => _speed;

	public ObjectEffectTileScroll()
		: base("Tile Scroll")
	{
		_direction = 0f;
		_speed = 1f;
	}

	/// <summary>
	/// Vector2.Angle is unsigned, from 0 to 180, so x values mirrored in sign give the same
	/// direction. For example, legacy (1.28, 1.28) gives an angle of 45, a direction of 225 and a
	/// speed of about 1.81.
	/// </summary>
	public ObjectEffectTileScroll(TileEffectTileScroll r)
		: base("Tile Scroll")
	{
		float x = r.GetProperty1();
		float y = r.GetProperty2();
		Vector2 scroll = new Vector2(x, y);
		_direction = (180f + Vector2.Angle(Vector2.up, scroll)) % 360f;
		_speed = Vector2.Distance(Vector2.zero, scroll);
	}

	public ObjectEffectTileScroll(ObjectEffectTileScroll other)
		: base(other)
	{
		_direction = other._direction;
		_speed = other._speed;
	}

	public void SetDirection(float val)
	{
		_direction = val;
	}

	public void SetSpeed(float val)
	{
		_speed = val;
	}

	/// <summary>
	/// Accepts tileable presets and rejects all others.
	/// </summary>
	public override bool ValidEffectForContentType(DrasavoTilePresetBase preset)
	{
		if (!(preset is DrasavoTilePresetTileable))
		{
			return false;
		}
		return true;
	}
}
