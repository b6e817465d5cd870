/*
 * Legacy shake effect named "shake", with an intensity of 0.25 as property 1 and an enabled flag.
 */
using System;

[Serializable]
public class TileEffectShake : IObjectEffect
{
	private float intensity = 0.25f;

	private bool enabled = true;

	public string GetEffectName()
	{
		return "shake";
	}

	public bool GetEffectEnabled()
	{
		return enabled;
	}

	public void SetEffectEnabled(bool val)
	{
		enabled = val;
	}

	public float GetProperty1()
	{
		return intensity;
	}

	/// <summary>
	/// There is no second property, so reads return 0 and writes are ignored.
	/// </summary>
	public float GetProperty2()
	{
		return 0f;
	}

	public void SetProperty1(float val)
	{
		intensity = val;
	}

	public void SetProperty2(float val)
	{
	}
}
