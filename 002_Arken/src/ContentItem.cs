/*
 * Pairs loaded content with a file path stored relative to FilePathLocation.dataPath, and handles
 * relative and full paths, casting, the official check and comparison. Backslashes become forward
 * slashes and the data-path prefix is cut off, so FullFilePath rebuilds the absolute path by plain
 * concatenation.
 */
using UnityEngine;
using System;
using ark;


[Serializable]
public class ContentItem
{

	string _filePath;

	object _content;

	/// <summary>
	/// A null or empty path becomes an empty string; otherwise, with a dataPath of "C:/Data/", the
	/// path "C:\Data\Maps\a.png" is stored as "Maps/a.png".
	/// </summary>
	public ContentItem(string path, object content = null, bool hidden = false)
	{
		if(string.IsNullOrEmpty(path))
		{
			_filePath = "";
		}
		else
		{
			_filePath = path.Replace('\\', '/');
		}
		if(_filePath.StartsWith(FilePathLocation.dataPath))
		{
			_filePath = _filePath.Substring(FilePathLocation.dataPath.Length);
		}
		_content = content;

	}   

	public string FilePath 
	{

		get
		{
			return _filePath;
		}

		private set 
		{
			
		}
	}

	public string FullFilePath
	{
		get
		{
			return FilePathLocation.dataPath + _filePath;
		}
	}
	public void SetFilePath(string path)
	{
		_filePath = path;
		if(path.Replace('\\','/').Contains(FilePathLocation.dataPath))
		{
			_filePath = path.Replace('\\', '/').Substring(FilePathLocation.dataPath.Length);
		}
	}
	/// <summary>
	/// The path must be at least as long as dataPath, or the first Substring throws before the
	/// containment check runs.
	/// </summary>
	public void SetFullFilePath(string path)
	{
		Debug.Log("Setting file path: "+path);
		_filePath = path.Substring(FilePathLocation.dataPath.Length).Replace('\\', '/');
		if(path.Replace('\\','/').Contains(FilePathLocation.dataPath))
		{
			_filePath = path.Replace('\\', '/').Substring(FilePathLocation.dataPath.Length);
		}
	}
	public object Content 
	{

		get
		{
			return _content;
		}

		private set 
		{
			
		}
	}

	public void OverrideContent(object o)
	{
		_content = o;
	}

	public T As<T>()
	{
		try{
			return (T)_content;
		}
		catch(Exception e)
		{
			Debug.Log("Type error: "+_content.GetType()+" - Expecting: "+typeof(T));
			throw e;
		}

	}

	/// <summary>
	/// Checked in order: no content, no path, or a path containing "://" or "|b|" gives false; meta
	/// content whose pack is found takes that pack's flag; anything else counts as official when
	/// FilesManager names a content pack for it.
	/// </summary>
	public bool Official
	{
		get
		{
			if(_content == null) return false;
			if(string.IsNullOrEmpty(FilePath)) return false;
			if(FilePath.ToLower().Contains("://") || FilePath.ToLower().Contains("|b|")) return false;
			if(_content is DrasavoBaseMeta || _content.GetType().IsSubclassOf(typeof(DrasavoBaseMeta))){
				//Figure out pack and official-ness
				DrasavoPackMeta pack = DrasavoLibraryUpgrade.GetPackMeta(((DrasavoBaseMeta)_content).Pack, ((DrasavoBaseMeta)_content).Creator);
				if(pack != null)
				{
					return pack.Official;
				}
			}
			return !string.IsNullOrEmpty(FilesManager.GetContentPack(_content));
		}
		private set 
		{
			
		}
	}

	/// <summary>
	/// Two null items are equal; when both paths are empty the content is compared by reference,
	/// otherwise only the stored paths decide, so different content under one path still matches.
	/// </summary>
	public static bool operator == (ContentItem s1, ContentItem s2)
	{
		if( (object) s1 == null) return (object) s2 == null;
		if((object) s2 == null) return false;
		if(s1.FilePath.Length == 0 && s2.FilePath.Length == 0) return s1._content == s2._content;
		return s1._filePath == s2._filePath; 
	}

	
	public static bool operator != (ContentItem s1, ContentItem s2)
	{
		return !(s1 == s2);
	}

	public override bool Equals(System.Object obj)
	{
		if(obj == null || obj.GetType() != GetType()) return false;
		return (this == (ContentItem)obj); 
	}

	public override int GetHashCode()
	{
		return _filePath.GetHashCode();
	}

	public override string ToString()
	{
		return string.Format("{0} - {1} -- {2}",_filePath, _content, _content == null ? "NULL" : _content.GetType().ToString());
	}
}
