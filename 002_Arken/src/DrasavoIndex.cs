/*
 * Keeps a static in-memory list of index items and the distinct tags across them. Initialize must
 * run before items are added; files are added from their .rwmeta path after library checks, or
 * from already-loaded metadata. Lookups match on pack, creator, name and type. The list is written
 * to and read from one FileIndex.rwindex file in the misc folder, one serialized item per line.
 * Saving without arguments and loading both rebuild the tag list from the items.
 */
using System.Collections.Generic;
using System.IO;
using System.Security.Cryptography;
using UnityEngine;

public class DrasavoIndex {

    private static List<DrasavoIndexItem> _index;
    private static List<string> _tags;

	/// <summary>
	/// Both lists start empty here; the add methods expect them to exist already.
	/// </summary>
	public static void Initialize() {
        _index = new List<DrasavoIndexItem>();
        _tags = new List<string>();
	}

    /// <summary>
    /// Non-metadata files are ignored. Content is indexed only if the library allows it, it sits in
    /// its expected location, and it is not under the pack's Saved/ folder.
    /// </summary>
    public static void AddFileToIndex(string path)
    {
        if(!path.EndsWith(".rwmeta")){return;}
        object o = FilesManager.LoadFile(path);
        if (o is DrasavoBaseMeta)
        {
            DrasavoBaseMeta meta = o as DrasavoBaseMeta;
            if (DrasavoLibraryUpgrade.ContentIsAllowed(meta) && DrasavoLibraryUpgrade.ContentInCorrectLocation(path, meta)
                && !path.StartsWith(FilePathLocation.ReturnPackPath(meta.Creator, meta.Pack) + "Saved/"))
            {
                AddFileToIndex(meta, path);    
            }
        }
        
        o = null;
    }

    /// <summary>
    /// An item equal to one already listed, by file name, directory, pack and creator, is not added
    /// twice, but its tags are merged into the tag list either way. Tag matching here is
    /// case-sensitive.
    /// </summary>
    public static void AddFileToIndex(DrasavoBaseMeta meta, string path)
    {
        if(!path.EndsWith(".rwmeta")){return;}
        DrasavoIndexItem item = new DrasavoIndexItem(meta, path);
        if (!_index.Contains(item))
        {
            _index.Add(item);
        }

        foreach (string tag in item.Tags)
        {
            if (!_tags.Contains(tag))
            {
                _tags.Add(tag);
            }
        }
    }

    public static void RemoveFileFromIndex(string path)
    {
        if(!path.EndsWith(".rwmeta")){return;}
        // Builds a key item from the path alone; removal goes through item equality on file name,
        // directory, pack and creator.
        DrasavoIndexItem toRemove = new DrasavoIndexItem(path, "", "");
        _index.Remove(toRemove);
    }

    public static bool FileInIndex(string path, string pack, string creator)
    {
        // The key item carries only location, pack and creator, which is all that equality looks
        // at.
        DrasavoIndexItem item = new DrasavoIndexItem(path, pack, creator);
        return _index.Contains(item);
    }

    /// <summary>
    /// Returns the first item matching every field, or null. A MapTile stored with subtype Image
    /// also answers a request for subtype None, so a (MapTile, None) request finds an Image tile.
    /// If the index was never built, a prompt is shown and null returned.
    /// </summary>
    public static DrasavoIndexItem GetItemWithoutFilepath(string pack, string creator, string assetName,
        DrasavoIndexItem.ContentType contentType, DrasavoIndexItem.ContentSubType subType)
    {
        Debug.Log("Searching index for: " + pack + " -- "+ creator + " -- "+ assetName + " -- "+ contentType.ToString() + " -- "+ subType.ToString());

        if (_index == null)
        {
            PromptManager.TempPrompt("Index has not been built", 0f);
            return null;
        }
        for (int i = 0; i < _index.Count; i++)
            {
                if (_index[i] == null) {continue;}
                if (_index[i].Pack == pack && _index[i].Creator == creator 
                    && _index[i].Name == assetName && _index[i].Type == contentType &&
                    (_index[i].SubType == subType || (_index[i].SubType == DrasavoIndexItem.ContentSubType.Image && subType == DrasavoIndexItem.ContentSubType.None && contentType == DrasavoIndexItem.ContentType.MapTile)))
                {
                    return _index[i];
                }
            }

        return null;
    }

    /// <summary>
    /// Same search without the subtype; with several matches the earliest in the list wins.
    /// </summary>
    public static DrasavoIndexItem GetItemWithoutFilepath(string pack, string creator, string assetName,
        DrasavoIndexItem.ContentType contentType)
    {
            if (_index == null)
            {
                PromptManager.TempPrompt("Index has not been built", 0f);
                return null;
            }
            for (int i = 0; i < _index.Count; i++)
            {
                if (_index[i] == null) {continue;}
                if (_index[i].Pack == pack && _index[i].Creator == creator 
                    && _index[i].Name == assetName && _index[i].Type == contentType)
                {
                    return _index[i];
                }
            }

        return null;
    }

    public static void SaveIndex()
    {
        // Overwrites the index file with one Serialized line per item, then refreshes the tag
        // list.
        StreamWriter file = new StreamWriter(FilePathLocation.miscPath + "FileIndex.rwindex");

        foreach(DrasavoIndexItem item in _index)
        {
            file.WriteLine(item.Serialized());
        }

        file.Close();
        UpdateTags();
    }

    /// <summary>
    /// Replaces the in-memory list with the items of newIndex and writes them out; unlike the
    /// overload above, it does not call UpdateTags.
    /// </summary>
    public static void SaveIndex(List<DrasavoIndexItem> newIndex)
    {
        StreamWriter file = new StreamWriter(FilePathLocation.miscPath + "FileIndex.rwindex", false);
        _index = new List<DrasavoIndexItem>();
        foreach(DrasavoIndexItem item in newIndex)
        {
            file.WriteLine(item.Serialized());
            _index.Add(item);
        }
 
        file.Close();
    }
    
    public static void LoadIndex()
    {
        Debug.Log("Loading index");
            Debug.Log("Loading index 2");
            _index = new List<DrasavoIndexItem>();

            // Reads the file that SaveIndex writes; if the file is missing, the StreamReader
            // constructor throws.
            StreamReader file = new StreamReader(FilePathLocation.miscPath + "FileIndex.rwindex"); 
            Debug.Log("Streamreader open");
            string line;
            while((line = file.ReadLine()) != null)
            {
                // Empty or one-character lines, such as a trailing blank line, are skipped.
                if (line.Length < 2)
                {
                    
                    continue;
                }
                DrasavoIndexItem item = new DrasavoIndexItem(line);
                _index.Add(item);
                
            }
            
            file.Close();
        Debug.Log("Reading complete");

            if (_index != null) {UpdateTags();}
    }

    public static List<DrasavoIndexItem> Index
    { get { return _index; } }

    /// <summary>
    /// A new list holding the same item objects, so callers can reorder or filter it without
    /// changing the index.
    /// </summary>
    public static List<DrasavoIndexItem> IndexCopy
    {
        get
        {
            List<DrasavoIndexItem> indexCopy = new List<DrasavoIndexItem>();
            foreach (DrasavoIndexItem item in _index)
            {
                indexCopy.Add(item);
            }

            return indexCopy;
        }
    }

    /// <summary>
    /// Returns the non-hidden items whose type is in types, in index order; an empty types list
    /// gives an empty result. The break keeps an item from being added twice when a type is listed
    /// twice.
    /// </summary>
    public static List<DrasavoIndexItem> IndexForType(List<DrasavoIndexItem.ContentType> types)
    {
        if (types.Count == 0)
        {
            return new List<DrasavoIndexItem>();
        }
        else
        {
            List<DrasavoIndexItem> output = new List<DrasavoIndexItem>();
            for (int i = 0; i < _index.Count; i++)
            {
                if (_index[i].Hidden) { continue; }
                for (int j = 0; j < types.Count; j++)
                {
                    if (_index[i].Type == types[j])
                    {
                        output.Add(_index[i]);
                        break;
                    }
                }
            }

            return output;
        }
    }

    public static List<string> Tags { get { return _tags; } }

    /// <summary>
    /// Rebuilds the distinct tag list from scratch in order of first appearance, so tags that no
    /// item uses any more drop out.
    /// </summary>
    private static void UpdateTags()
    {
        List<string> newTags = new List<string>();
        foreach (DrasavoIndexItem a in _index)
        {
            if (a.Tags != null)
            {
                foreach (string tag in a.Tags)
                {
                    if (!newTags.Contains(tag))
                    {
                        newTags.Add(tag);
                    }
                }
            }
        }

        _tags = newTags;
    }
}
