/// <summary>
/// Base for soundsets, moods and elements, with identifiers fixed at construction.
/// </summary>
public class SyrinscapeObject 
{
	protected string _name;
	protected string _url;
	protected string _pk;

	public SyrinscapeObject(string name, string url, string pk)
	{
		_name = name;
		_url = url;
		_pk = pk;
	}

	#region Getters/Setters

	/// <summary>
	/// Gets the name of the object.
	/// </summary>
	/// <value>The name.</value>
	public string Name { get { return _name; } private set { } }
	/// <summary>
	/// Gets the url of the object (used by Syrinscape as a unique identifier).
	/// </summary>
	/// <value>The URL.</value>
	public string URL { get { return _url; } private set { } }
	/// <summary>
	/// Gets the pk of the object (used by Syrinscape as a second unique identifier.
	/// </summary>
	/// <value>The PK.</value>
	public string PK { get { return _pk; } private set { } }
	#endregion

}
