using System.Collections.Generic;
/// <summary>
/// Defines a "soundset", a collection of "moods" and "global sounds".
/// </summary>
public class SyrinscapeSoundset : SyrinscapeObject
{
	#region Private variables

	// The Syrinscape unique id for this soundset (for managing the access key)
	private string _uuid;
	// A list of all moods in this soundset
	private List<SyrinscapeMood> _moods;
	// A list of all "global" sounds (aka playlists that don't have any moods for some reason. Will probably be empty for all soundsets in this app).
	private List<SyrinscapeElement> _globalElements;
	// A list of general playlists
	private List<SyrinscapeElement> _elements;
	#endregion

	#region Public functions

	/// <summary>
	/// All three lists start empty and are filled only through the Add methods.
	/// </summary>
	public SyrinscapeSoundset(string name, string uuid, string url, string pk) : base (name, url, pk)
	{
		_uuid = uuid;
		_moods = new List<SyrinscapeMood>();
		_elements = new List<SyrinscapeElement>();
		_globalElements = new List<SyrinscapeElement>();
	}
	#endregion

	#region Getters/Setters

	/// <summary>
	/// Gets the unique identifier in Syrinscape for this soundset.
	/// </summary>
	/// <value>The UUID.</value>
	public string UUID { get { return _uuid; } private set { } }
	/// <summary>
	/// Gets a list of all moods in the soundset.
	/// </summary>
	/// <value>The moods.</value>
	public List<SyrinscapeMood> Moods { get { return _moods; } private set { } }
	/// <summary>
	/// Gets a list of all "global" elements in the soundset (do any soundsets in this app have global elements?).
	/// </summary>
	/// <value>The global elements.</value>
	public List<SyrinscapeElement> GlobalElements { get { return _globalElements; } private set { } }
	/// <summary>
	/// Gets a list of all general playlists.
	/// </summary>
	/// <value>The elements.</value>
	public List<SyrinscapeElement> Elements { get { return _elements; } private set { } }

	#region Adding to lists
	/// <summary>
	/// Adds a mood to the soundset.
	/// </summary>
	/// <param name="mood">Mood.</param>
	public void AddMood(SyrinscapeMood mood)
	{
		_moods.Add(mood);
	}

	/// <summary>
	/// Adds a global element.
	/// </summary>
	/// <param name="element">Element.</param>
	public void AddGlobalElement(SyrinscapeElement element)
	{
		_globalElements.Add(element);
	}

	/// <summary>
	/// Adds a general playlist.
	/// </summary>
	/// <param name="element">Element.</param>
	public void AddElement(SyrinscapeElement element)
	{
		_elements.Add(element);
	}
	#endregion
	#endregion

}
