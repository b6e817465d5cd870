/*
 * Serializable base for named object effects: each effect keeps a display name, an enabled flag
 * and a runtime-only flag recording whether a disable has been handled. Subclasses pass their name
 * to the base and copy through the copy constructor.
 */
using System;

[Serializable]
public class ObjectEffectBase
{
	protected string _name;

	protected bool _enabled;

	/// <summary>
	/// Not serialized, so it reads false after loading.
	/// </summary>
	[NonSerialized]
	private bool _effectDisableProcessed;

	public string Name => _name;

	public bool Enabled => _enabled;

	public bool EffectDisableProcessed => _effectDisableProcessed;

	public ObjectEffectBase(string name)
	{
		_name = name;
		_enabled = true;
	}

	public ObjectEffectBase(ObjectEffectBase other)
	{
		_name = other._name;
		_enabled = other._enabled;
	}

	public void SetEnabled(bool val)
	{
		_enabled = val;
		// Changing the enabled state clears the processed flag, so the new state gets handled
		// again.
		_effectDisableProcessed = false;
	}

	/// <summary>
	/// The base accepts every preset type, and subclasses narrow this.
	/// </summary>
	public virtual bool ValidEffectForContentType(DrasavoTilePresetBase preset)
	{
		return true;
	}

	public void SetEffectDisableProcessed()
	{
		_effectDisableProcessed = true;
	}
}
