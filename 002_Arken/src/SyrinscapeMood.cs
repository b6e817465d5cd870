/// <summary>
/// Defines a "mood", a group of sounds with an assigned name in Syrinscape. Used for the High Fantasy soundset and maybe other future soundsets.
/// </summary>
public class SyrinscapeMood : SyrinscapeObject 
{
	public SyrinscapeMood(string name, string url, string pk) : base(name, url, pk){}	
}
