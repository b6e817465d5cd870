/*
 * Pulse effect holding a scale amount and off and on times, with defaults 1.5, 2.5 and 0.5. It is
 * valid only for presets that are neither tileable nor repeatable.
 */
using System;

[Serializable]
public class ObjectEffectPulse : ObjectEffectBase
{
	private float _scaleAmount;

	private float _offTime;

	private float _onTime;

	public float ScaleAmount => _scaleAmount;

	public float OffTime => _offTime;

	public float OnTime => _onTime;

	public ObjectEffectPulse()
		: base("Pulse")
	{
		_scaleAmount = 1.5f;
		_offTime = 2.5f;
		_onTime = 0.5f;
	}

	public ObjectEffectPulse(ObjectEffectPulse other)
		: base(other)
	{
		_scaleAmount = other._scaleAmount;
		_offTime = other._offTime;
		_onTime = other._onTime;
	}

	public void SetScaleAmount(float val)
	{
		_scaleAmount = val;
	}

	public void SetOffTime(float val)
	{
		_offTime = val;
	}

	public void SetOnTime(float val)
	{
		_onTime = val;
	}

	/// <summary>
	/// Returns true only when the preset is neither tileable nor repeatable.
	/// </summary>
	public override bool ValidEffectForContentType(DrasavoTilePresetBase preset)
	{
		if (!(preset is DrasavoTilePresetTileable) && !(preset is DrasavoTilePresetRepeatable))
		{
			return true;
		}
		return false;
	}
}
