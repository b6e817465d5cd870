/*
 * Light Flicker effect holding one intensity, default 1, and valid only for presets that are
 * neither tileable nor repeatable. Equality and hashing use only the name, so intensity plays no
 * part in comparisons.
 */
using System;

[Serializable]
public class ObjectEffectLightFlicker : ObjectEffectBase
{
	private float _intensity;

	public float Intensity => _intensity;

	public ObjectEffectLightFlicker()
		: base("Light Flicker")
	{
		_intensity = 1f;
	}

	public ObjectEffectLightFlicker(ObjectEffectLightFlicker other)
		: base(other)
	{
		_intensity = other._intensity;
	}

	/// <summary>
	/// Rejects tileable and repeatable presets.
	/// </summary>
	public override bool ValidEffectForContentType(DrasavoTilePresetBase preset)
	{
		if (!(preset is DrasavoTilePresetTileable) && !(preset is DrasavoTilePresetRepeatable))
		{
			return true;
		}
		return false;
	}

	public void SetIntensity(float val)
	{
		_intensity = val;
	}

	/// <summary>
	/// Compares names only, and two nulls are equal.
	/// </summary>
	public static bool operator ==(ObjectEffectLightFlicker s1, ObjectEffectLightFlicker s2)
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

	public static bool operator !=(ObjectEffectLightFlicker s1, ObjectEffectLightFlicker s2)
	{
		return !(s1 == s2);
	}

	/// <summary>
	/// Needs the exact same runtime type before the names are compared.
	/// </summary>
	public override bool Equals(object obj)
	{
		if (obj == null || obj.GetType() != GetType())
		{
			return false;
		}
		return this == (ObjectEffectLightFlicker)obj;
	}

	public override int GetHashCode()
	{
		return _name.GetHashCode();
	}
}
