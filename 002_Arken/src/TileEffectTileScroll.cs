/*
 * Legacy tile scroll effect named "tilescroll", with x and y speeds of 1.28 each exposed as
 * properties 1 and 2.
 */
using System;

[Serializable]
public class TileEffectTileScroll : IObjectEffect
{
	private float xSpeed = 1.28f;

	private float ySpeed = 1.28f;

	private bool enabled = true;

	public string GetEffectName()
	{
		return "tilescroll";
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
	/// ObjectEffectTileScroll reads property 1 as x and property 2 as y when it builds its angle
	/// and speed.
	/// </summary>
	public float GetProperty1()
	{
		return xSpeed;
	}

	public float GetProperty2()
	{
		return ySpeed;
	}

	public void SetProperty1(float val)
	{
		xSpeed = val;
	}

	public void SetProperty2(float val)
	{
		ySpeed = val;
	}
}
