/*
 * Keeps auto-link settings in static state and inserts links into text. Ininialize must run first,
 * since it creates the content-type list that every other member reads; it loads each setting from
 * the config file. Each setter changes the in-memory value and writes it back to the config.
 * FindLinks searches a text for names of indexed content of the enabled types and gives each
 * accepted match a link and the default link colour.
 */
using System.Collections.Generic;
using System.Linq;

public class AutoLink
{
	/// <summary>
	/// Enabled types; EnableContentType adds a type only if absent, so the list holds no
	/// duplicates.
	/// </summary>
	static List<ArkenIndexItem.ContentType> _contentTypes;
	static int _minContentLength;
	static bool _findFirstLinkOnly;

	#region Configuration
	#region Initialization
	//Set enabled content types for auto-linking according to config file
	public static void Ininialize()
	{
		_contentTypes = new List<ArkenIndexItem.ContentType>();
		// The second argument is the default when the key is missing (only Map and Note default to
		// on). Since enabling and disabling both write the config, each value read here is also
		// written back.
		SetContentTypeEnabled(ArkenIndexItem.ContentType.AmbiencePreset, ConfigFileManager.GetVariable("AutoLink-AmbiencePreset", false));
		SetContentTypeEnabled(ArkenIndexItem.ContentType.EncyclopediaMedia, ConfigFileManager.GetVariable("AutoLink-EncyclopediaMedia", false));
		SetContentTypeEnabled(ArkenIndexItem.ContentType.Map, ConfigFileManager.GetVariable("AutoLink-Map", true));
		SetContentTypeEnabled(ArkenIndexItem.ContentType.MapTile, ConfigFileManager.GetVariable("AutoLink-MapTile", false));
		SetContentTypeEnabled(ArkenIndexItem.ContentType.Note, ConfigFileManager.GetVariable("AutoLink-Note", true));
		SetContentTypeEnabled(ArkenIndexItem.ContentType.Playlist, ConfigFileManager.GetVariable("AutoLink-Playlist", false));
		SetContentTypeEnabled(ArkenIndexItem.ContentType.SFX, ConfigFileManager.GetVariable("AutoLink-SFX", false));
		SetContentTypeEnabled(ArkenIndexItem.ContentType.SFXPalette, ConfigFileManager.GetVariable("AutoLink-SFXPalette", false));
		SetContentTypeEnabled(ArkenIndexItem.ContentType.Song, ConfigFileManager.GetVariable("AutoLink-Song", false));
		SetContentTypeEnabled(ArkenIndexItem.ContentType.Token, ConfigFileManager.GetVariable("AutoLink-Token", false));

		_minContentLength = ConfigFileManager.GetVariable("AutoLink-MinContentLength", 3);
		_findFirstLinkOnly = ConfigFileManager.GetVariable("AutoLink-FindFirstLinkOnly", true);
	}
	#endregion

	#region Content Types
	//Enable or disable auto-linking for a particular type of content
	public static void SetContentTypeEnabled(ArkenIndexItem.ContentType ct, bool val)
	{
		if(val)
		{
			EnableContentType(ct);
		}
		else
		{
			DisableContentType(ct);
		}
	}

	public static void EnableContentType(ArkenIndexItem.ContentType ct)
	{
		if(!_contentTypes.Contains(ct))
		{
			_contentTypes.Add(ct);
			// The key is built from the enum name, e.g. ContentType.Map gives "AutoLink-Map",
			// matching the key Ininialize reads.
			ConfigFileManager.SetConfigVariable("AutoLink-" + System.Enum.GetName(typeof(ArkenIndexItem.ContentType), ct), true);
		}
	}
	public static void DisableContentType(ArkenIndexItem.ContentType ct)
	{
		_contentTypes.Remove(ct);
		ConfigFileManager.SetConfigVariable("AutoLink-" + System.Enum.GetName(typeof(ArkenIndexItem.ContentType), ct), false);
	}
	public static bool ContentTypeEnabled(ArkenIndexItem.ContentType ct)
	{
		return _contentTypes.Contains(ct);
	}
	#endregion

	#region Content prefernences
	public static void SetMinimumContentLength(int val)
	{
		_minContentLength = val;
		ConfigFileManager.SetConfigVariable("AutoLink-MinContentLength", val);
	}
	public static int MinimumContentLength
	{
		get { return _minContentLength; }
	}

	public static void SetFindFirstLinkOnly(bool val)
	{
		_findFirstLinkOnly = val;
		ConfigFileManager.SetConfigVariable("AutoLink-FindFirstLinkOnly", val);
	}
	public static bool FindFirstLinkOnly
	{
		get { return _findFirstLinkOnly; }
	}
	#endregion

	#endregion
	#region Find Links
	//Insert links in ArkenTextString where text matches existing content within enabled ContentTypes
	public static void FindLinks(ArkenTextString text)
	{
		// Longest names first, so longer names claim text before their substrings: "Iron Gate" is
		// linked before "Gate" is tried.
		List<ArkenIndexItem> contentToLink = ArkenIndex.IndexForType(_contentTypes).OrderByDescending(x => x.Name.Length).ToList<ArkenIndexItem>();

		string reference = text.ToStringNoFormatting().ToLower();

		List<int[]> excludeRanges = new List<int[]>();
		for(int i=0;i<contentToLink.Count;i++)
		{
			// Names are sorted by descending length, so once one is too short every later one is
			// too, and the loop can stop.
			if(contentToLink[i].Name.Length < _minContentLength)
			{
				break;
			}

			List<int> indexFound = new List<int>();
			int indexOf = 0;
			// Resuming one past each hit finds overlapping matches, e.g. "aa" in "aaa" at 0 and 1;
			// with FindFirstLinkOnly only the first hit per name is kept.
			while((indexOf = reference.IndexOf(contentToLink[i].Name.ToLower(), indexOf))!=-1)
			{
				indexFound.Add(indexOf++);
				if(_findFirstLinkOnly)
				{
					break;
				}
			}
			if(indexFound.Count > 0)
			{
				foreach(int start in indexFound)
				{
					// end is inclusive; link calls below use end+1 as an exclusive bound.
					int end = start + contentToLink[i].Name.Length-1;
					bool linkApproved = true;

					//"Expand the net" may cause better matches with large library but it may also just be noise for some users
					if(start > 0)
					{
						if(reference[start-1]!=' ' && reference[start-1]!='"' && reference[start-1]!='(' && reference[start-1]!=':' && reference[start-1]!='['
						   && reference[start-1]!='\n' && reference[start-1]!='\t' && reference[start-1]!='{' && reference[start-1]>' ')
						{
							linkApproved = false;
						}
					}
					//if object name continues after match ends, don't link
					if(end < reference.Length-1 && reference[end+1]!='.' && reference[end+1]!=' '&& reference[end+1]!='"' && reference[end+1]!=')' && reference[end+1]!=':'
					   && reference[end+1]!=']' && reference[end+1]!='}' && reference[end+1]>' ')
					{
						linkApproved = false;
					}

					//Check for substrings which have already been linked
					if(linkApproved)
					{
						// A stored range [10, 20] rejects a new match 8..12, since 10 lies in it,
						// but not a match 12..15 lying wholly inside it; the link check below
						// catches that case.
						foreach(int[] range in excludeRanges)
						{
							if (range[0] >= start && range[0] <= end || range[1] >= start && range[1] <= end)
							{
								linkApproved = false;
								break;
							}
						}
					}

					//Check for characters which already have links
					if(linkApproved)
					{
						// Also keeps links already in the text before this call.
						for(int i1=start;i1<=end;i1++)
						{
							// Indices come from the lower-cased plain string but are used as
							// positions in text, so the two must line up one to one.
							if(text.GetCharacterForPosition(i1).HasLink)
							{
								linkApproved = false;
								break;
							}
						}
					}

					//Add link if appropriate
					if(linkApproved)
					{
						text.SetLinkAtPosition(contentToLink[i].FullPathRelative, start, end+1);
						text.SetColourAtPosition(NoteDefaultValues._linkDefaultColor, start, end+1);
						excludeRanges.Add(new int[2]{start, end+1});
					}
				}
			}
		}
	}
	#endregion
}
