/*
 * Shake effect holding one intensity, default 1, which can be taken from a legacy shake effect and
 * is valid for any non-tileable preset.
 */
using System;

[Serializable]
public class ObjectEffectShake : ObjectEffectBase
{
	private float _intensity;

	public float Intensity => _intensity;

	public ObjectEffectShake()
		: base("Shake")
	{
		_intensity = 1f;
	}

	/// <summary>
	/// Uses legacy property 1 as the intensity, so the legacy default of 0.25 carries over.
	/// </summary>
	public ObjectEffectShake(TileEffectShake r)
		: base("Shake")
	{
		_intensity = r.GetProperty1();
	}

	public ObjectEffectShake(ObjectEffectShake other)
		: base(other)
	{
		_intensity = other._intensity;
	}

	public void SetIntensity(float val)
	{
		_intensity = val;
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
