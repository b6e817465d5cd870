/*
 * Legacy float effect named "float" with an enabled flag, an intensity of 0.5 exposed as property
 * 1 and a time of 1 exposed as property 2.
 */
using System;

[Serializable]
public class TileEffectFloat : IObjectEffect
{
	private float intensity = 0.5f;

	private float time = 1f;

	private bool enabled = true;

	public string GetEffectName()
	{
		return "float";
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
	/// ObjectEffectFloat reads this value as distance.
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
