/*
 * Legacy rotate effect named "rotate", with a signed speed, default 20, as property 1 and a pivot
 * flag encoded as a number in property 2.
 */
using System;

[Serializable]
public class TileEffectRotate : IObjectEffect
{
	private float speed = 20f;

	private bool pivot;

	private bool enabled = true;

	public string GetEffectName()
	{
		return "rotate";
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
		return speed;
	}

	/// <summary>
	/// Returns the pivot flag as 1 or 0.
	/// </summary>
	public float GetProperty2()
	{
		if (!pivot)
		{
			return 0f;
		}
		return 1f;
	}

	public void SetProperty1(float val)
	{
		speed = val;
	}

	public void SetProperty2(float val)
	{
		// Only exactly 1 turns pivot on, and any other value turns it off.
		pivot = val == 1f;
	}
}
