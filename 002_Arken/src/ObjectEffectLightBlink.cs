/*
 * Light Blink effect with timing settings for bursts of blinks separated by a wait with variance.
 * It is limited to presets that are neither tileable nor repeatable. Equality and hashing use only
 * the effect name.
 */
using System;

[Serializable]
public class ObjectEffectLightBlink : ObjectEffectBase
{
	private float _timeBetweenBlinks = 0.075f;

	private int _maxBlinkCount = 5;

	private float _waitTime = 4f;

	private float _waitTimeVariance = 0.25f;

	public float TimeBetweenBlinks => _timeBetweenBlinks;

	public int MaxNoOfBlinks => _maxBlinkCount;

	public float WaitTime => _waitTime;

	public float WaitTimeVariance => _waitTimeVariance;

	/// <summary>
	/// The variance is a fraction of the wait time, so the defaults 4 × 0.25 give 1.
	/// </summary>
	public float WaitTimeVarianceValue => _waitTime * _waitTimeVariance;

	public ObjectEffectLightBlink()
		: base("Light Blink")
	{
		_timeBetweenBlinks = 0.075f;
		_maxBlinkCount = 5;
		_waitTime = 4f;
		_waitTimeVariance = 0.25f;
	}

	public ObjectEffectLightBlink(ObjectEffectLightBlink other)
		: base(other)
	{
		_timeBetweenBlinks = other._timeBetweenBlinks;
		_maxBlinkCount = other._maxBlinkCount;
		_waitTime = other._waitTime;
		_waitTimeVariance = other._waitTimeVariance;
	}

	/// <summary>
	/// Valid only when the preset is neither tileable nor repeatable.
	/// </summary>
	public override bool ValidEffectForContentType(DrasavoTilePresetBase preset)
	{
		if (!(preset is DrasavoTilePresetTileable) && !(preset is DrasavoTilePresetRepeatable))
		{
			return true;
		}
		return false;
	}

	public void SetMaxNoOfBlinks(int val)
	{
		_maxBlinkCount = val;
	}

	public void SetWaitTime(float val)
	{
		_waitTime = val;
	}

	public void SetWaitTimeVariance(float val)
	{
		_waitTimeVariance = val;
	}

	/// <summary>
	/// Only names are compared. Two light blink effects with the same name are equal even when
	/// their timings differ, and two nulls are equal.
	/// </summary>
	public static bool operator ==(ObjectEffectLightBlink s1, ObjectEffectLightBlink s2)
	{
		if (s1 is null)
		{
			return s2 is null;
		}
		if (s2 is null)
		{
			return false;
		}
		return s1._name == s2._name;
	}

	public static bool operator !=(ObjectEffectLightBlink s1, ObjectEffectLightBlink s2)
	{
		return !(s1 == s2);
	}

	/// <summary>
	/// Needs the exact same runtime type before the name comparison, so a subclass instance never
	/// equals a base instance.
	/// </summary>
	public override bool Equals(object obj)
	{
		if (obj == null || obj.GetType() != GetType())
		{
			return false;
		}
		return this == (ObjectEffectLightBlink)obj;
	}

	/// <summary>
	/// Hashes the name to match name-only equality.
	/// </summary>
	public override int GetHashCode()
	{
		return _name.GetHashCode();
	}
}
