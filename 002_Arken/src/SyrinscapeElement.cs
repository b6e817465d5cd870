using UnityEngine;
/// <summary>
/// Defines an object that can be played, such as a playlist, an individual playlist track, or a one-shot sound effect, etc.
/// </summary>
public class SyrinscapeElement : SyrinscapeObject 
{
	private string _iconPath;
	private Texture2D _icon;
	private ElementType _elementType;
	private float _volume;

	/// <summary>
	/// eType must match an ElementType name exactly or Enum.Parse throws; the volume argument is
	/// parsed and stored.
	/// </summary>
	public SyrinscapeElement(string name, string url, string imgPath, string eType, string pkValue, string volume) : base(name, url, pkValue)
	{
		_iconPath = imgPath;
		_elementType = (ElementType)System.Enum.Parse(typeof(ElementType), eType);
		float.TryParse(volume, System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture, out _volume);
	}

	#region Getters/setters

	/// <summary>
	/// Gets the icon path.
	/// </summary>
	/// <value>The icon path.</value>
	public string IconPath { get { return _iconPath; } private set { } }
	/// <summary>
	/// Gets the texture of the icon.
	/// </summary>
	/// <value>The icon.</value>
	public Texture2D Icon { get { return _icon; } private set { } }
	/// <summary>
	/// Gets the type of the element.
	/// </summary>
	/// <value>The type of the e.</value>
	public ElementType EType { get { return _elementType; } private set { } }
	/// <summary>
	/// Gets the volume.
	/// </summary>
	/// <value>The volume.</value>
	public float Volume { get { return _volume; } set { } }
	//Used to alert things to change the sprite
	public event VoidEvent OnIconSet;
	#endregion

	#region Functions

	/// <summary>
	/// Sets the icon.
	/// </summary>
	/// <param name="icon">Icon.</param>
	public void SetIcon(Texture2D icon)
	{
		_icon = icon;
		if(OnIconSet != null)
		{
			OnIconSet();
		}
	}

	/// <summary>
	/// Sets the volume.
	/// </summary>
	/// <param name="volume">Volume.</param>
	public void SetVolume(float volume)
	{
		_volume = volume;
	}

	/// <summary>
	/// Hash is based on the URL alone, while Equals is not overridden.
	/// </summary>
	public override int GetHashCode()
	{
		return URL.GetHashCode();
	}

	#endregion

	#region Nested types\enumerators

	/// <summary>
	/// Use this enumerator to distinguish which type of element you have
	/// </summary>
	public enum ElementType
	{
		// A playlist
		music,
		// An individual track from a playlist
		sfx,
		// A one shot sound effect (that does not belong to a playlist)
		oneshot
	}
	#endregion
}
