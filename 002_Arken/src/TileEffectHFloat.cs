/*
 * Legacy horizontal float effect named "hfloat", shaped like the float effect, with intensity as
 * property 1 and time as property 2.
 */
using System;

[Serializable]
public class TileEffectHFloat : IObjectEffect
{
	private float intensity = 0.5f;

	private float time = 1f;

	private bool enabled = true;

	public string GetEffectName()
	{
		return "hfloat";
	}

	public bool GetEffectEnabled()
	{
		return enabled;
	}

	public void SetEffectEnabled(bool val)
	{
		enabled = val;
	}

	/// <summary>
	/// ObjectEffectFloat reads this value as distance and assigns direction 90.
	/// </summary>
	public float GetProperty1()
	{
		return intensity;
	}

	public float GetProperty2()
	{
		return time;
	}

	public void SetProperty1(float val)
	{
		intensity = val;
	}

	public void SetProperty2(float val)
	{
		time = val;
	}
}
