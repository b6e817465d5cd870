/*
 * Describes one piece of library content as a flat record for the search index: name, pack,
 * creator, a content type and subtype, its location relative to the data path, tags and a hidden
 * flag. One constructor fills it from loaded metadata, classifying audio and tile content by which
 * pack folder the file sits under; another fills only the location, pack and creator that equality
 * needs. Serialized writes a nine-field pipe-separated line that the string constructor reads
 * back, and equality and hashing use only file name, directory, pack and creator.
 */
using System.Collections.Generic;
using System.IO;
using System.Security.Cryptography;
using UnityEngine;

public class ArkenIndexItem
{

    //Content data to be turned into search wrapper

    private string _name;
    private string _pack;
    private string _creator;
    private ContentType _type;
    private ContentSubType _subType;

    private string _directory;
    private string _fileName;
    private List<string> _tags;
    private bool _hidden;

    /// <summary>
    /// Unknown is the first member, so it is also the value left in _type when no branch assigns
    /// one, as with a tile outside all three tile folders.
    /// </summary>
    public enum ContentType
    {
        Unknown,
        Playlist,
        AmbiencePreset,
        SFXPalette,
        Song,
        SFX,
        Map,
        MapTile,
        Note,
        Token,
        EncyclopediaMedia,
        NONE
    }

    /// <summary>
    /// None is set for all non-tile content and kept for any tile category the switch below does
    /// not map.
    /// </summary>
    public enum ContentSubType
    {
        None,
        Image,
        Animation,
        Video,
        Group
    }

    /// <summary>
    /// Fills only the fields equality compares; name, type, subtype and hidden stay at their
    /// defaults. The directory is the path's folder with backslashes turned to slashes, the first
    /// dataPath.Length characters cut off and a slash appended. For example, dataPath "C:/D" and
    /// "C:/D/Packs/a.rwmeta" give directory "/Packs/" and file name "a.rwmeta". The cut is by
    /// length, so fullPath must lie under dataPath.
    /// </summary>
    public ArkenIndexItem(string fullPath, string pack, string creator)
    {
        _directory = Path.GetDirectoryName(fullPath).Replace('\\', '/').Substring(FilePathLocation.dataPath.Length) + "/";
        _fileName = Path.GetFileName(fullPath);
        _pack = pack;
        _creator = creator;
        _tags = new List<string>();
    }

    /// <summary>
    /// Null name, pack and creator become empty strings, and the name is trimmed. The type follows
    /// the runtime type of meta, tested in order. For audio and tile metadata it also depends on
    /// which pack folder the file's absolute folder starts with; that folder is built from the raw
    /// meta.Creator and meta.Pack.
    /// </summary>
    public ArkenIndexItem(DrasavoBaseMeta meta, string fullPath)
    {
        _directory = Path.GetDirectoryName(fullPath).Replace('\\', '/').Substring(FilePathLocation.dataPath.Length) + "/";
        _fileName = Path.GetFileName(fullPath);

        if (meta.Name == null) {_name = "";}
        else { _name = meta.Name.Trim(); } 
        _pack = meta.Pack;
        if (_pack == null) { _pack = ""; }
        _creator = meta.Creator;
        if (_creator == null) { _creator = ""; }
        _subType = ContentSubType.None;
        _tags = new List<string>();
        foreach(string s in meta.Tags)
        {
            _tags.Add(s);
        }

        if (meta is DrasavoPlaylistMeta) {_type = ContentType.Playlist;}
        else if(meta is DrasavoAmbiencePresetMeta) {_type = ContentType.AmbiencePreset;}
        else if (meta is DrasavoSFXPaletteMeta) {_type = ContentType.SFXPalette;}
        else if(meta is DrasavoAudioMeta)
        {
            // Audio under the pack's song folder is a Song; any other audio is SFX.
            if ((FilePathLocation.dataPath + _directory).StartsWith(FilePathLocation.ReturnNewSongPath(meta.Creator, meta.Pack).Replace('\\', '/'))) {_type = ContentType.Song;}
            else { _type = ContentType.SFX;}
        }
        else if(meta is DrasavoMapMeta) {_type = ContentType.Map;}
        else if(meta is DrasavoTileMeta)
        {
            // Tile metadata becomes MapTile, Token or EncyclopediaMedia by folder, checked in that
            // order; if none matches, _type stays Unknown.
            if ((FilePathLocation.dataPath + _directory).StartsWith(FilePathLocation.ReturnCartographerMediaPath(meta.Creator, meta.Pack).Replace('\\', '/'))) {_type = ContentType.MapTile;}
            else if((FilePathLocation.dataPath + _directory).StartsWith(FilePathLocation.ReturnEncyclopediaTokenPath(meta.Creator, meta.Pack).Replace('\\', '/'))) 
            { _type = ContentType.Token; }
            else if ((FilePathLocation.dataPath + _directory).StartsWith(FilePathLocation.ReturnEncyclopediaMediaPath(meta.Creator, meta.Pack).Replace('\\', '/'))) 
            { _type = ContentType.EncyclopediaMedia; }

            // The subtype comes from the tile's category; a category not listed keeps the None set
            // above.
            switch (((DrasavoTileMeta)meta).TileCategory)
            {
                case DrasavoTileUpgrade.TileCategory.Image:
                    _subType = ContentSubType.Image;
                    break;
                case DrasavoTileUpgrade.TileCategory.Animated:
                    _subType = ContentSubType.Animation;
                    break;
                case DrasavoTileUpgrade.TileCategory.Video:
                    _subType = ContentSubType.Video;
                    break;
                case DrasavoTileUpgrade.TileCategory.Group:
                    _subType = ContentSubType.Group;
                    break;
            }
            
        }
        else if (meta is DrasavoNoteUpgradeMeta)
        {
            _type = ContentType.Note;
        } 
        else {_type = ContentType.Unknown;}
        
        // Content is hidden by its own flag, or by sitting in a "Hidden items" folder of the
        // Quavobex creator.
        _hidden = meta.HideFromView || (meta.Creator == "Quavobex" && _directory.Contains("Hidden items"));
    }

    public string Name { get { return _name; } }
    public string Pack { get { return _pack; } }
    public string Creator { get { return _creator; } }
    public ContentType Type { get { return _type; } }
    public ContentSubType SubType { get { return _subType; } }
    public string Directory { get { return _directory; } }
    public string FileName { get { return _fileName; } }
    /// <summary>
    /// Recombines the stored parts; FullPath prefixes dataPath again, so the constructor example
    /// gives back "C:/D/Packs/a.rwmeta".
    /// </summary>
    public string FullPathRelative { get { return _directory + _fileName;} }
    public string FullPath { get {return FilePathLocation.dataPath + FullPathRelative; } }
    public List<string> Tags { get { return _tags; } }

    /// <summary>
    /// Joins tags with commas and drops the trailing one, so ["a", "b"] gives "a,b"; a null or
    /// empty list gives "". This becomes the tags field of Serialized.
    /// </summary>
    public string TagsString
    {
        get
        {
            if (_tags == null ) { return "";}
            if (_tags.Count == 0) {return "";}
            string tagString = "";
            foreach (string s in _tags)
            {
                tagString += s + ",";
            }

            return tagString.Substring(0, tagString.Length - 1);

        }
    }

    public bool Hidden {
        get { return _hidden; }
    }

    public override string ToString()
    {
        // Same text as Serialized, with each field separator shown as " - ".
        return Serialized().Replace("|", " - ");
    }

    /// <summary>
    /// Two nulls are equal and one null is not. Otherwise items match on file name, directory, pack
    /// and creator only, so name, type, tags and hidden flag play no part.
    /// </summary>
    public static bool operator == (DrasavoIndexItem s1, DrasavoIndexItem s2)
    {
        if (object.ReferenceEquals(s1, null))
        {
            return object.ReferenceEquals(s2, null);
        }
        if (object.ReferenceEquals(s2, null)) { return false; }

        return (s1._fileName == s2._fileName &&
               s1._directory == s2._directory &&
               s1._pack == s2._pack &&
               s1._creator == s2._creator);
    }

    public static bool operator !=(DrasavoIndexItem s1, DrasavoIndexItem s2)
    {
        return !(s1 == s2);
    }

    /// <summary>
    /// Requires the exact same runtime type before deferring to the == operator.
    /// </summary>
    public override bool Equals(object obj)
    {
        if (obj == null || obj.GetType() != this.GetType()) {return false;}
        return this == (DrasavoIndexItem)obj;
    }

    public override int GetHashCode()
    {
        // Hashes the same four fields that equality compares, so equal items hash alike.
        return (_fileName + _directory + _pack + _creator).GetHashCode();
    }

    /// <summary>
    /// Field order is name, pack, creator, type, subtype, directory, file name, tags, hidden; the
    /// string constructor reads them back by these positions. Enums are written by member name and
    /// hidden as True or False.
    /// </summary>
    public string Serialized()
    {
        return string.Format("{0}|{1}|{2}|{3}|{4}|{5}|{6}|{7}|{8}", 
        _name, _pack, _creator, _type.ToString(), _subType.ToString(), 
            _directory, _fileName, TagsString, _hidden);
    }

    /// <summary>
    /// Rebuilds an item from a Serialized line. A line that does not split into exactly nine fields
    /// returns at once, leaving every field at its default. Enum.Parse and Boolean.Parse accept the
    /// member names and True/False that Serialized writes.
    /// </summary>
    public ArkenIndexItem(string deserialised)
    {
        string[] parts = deserialised.Split('|');
        if(parts.Length != 9)
        {
            return;
        }

        _name = parts[0];
        _pack = parts[1];
        _creator = parts[2];
        _type = (ContentType) System.Enum.Parse(typeof(ContentType), parts[3]);
        _subType = (ContentSubType)System.Enum.Parse(typeof(ContentSubType), parts[4]);
        _directory = parts[5];
        _fileName = parts[6];
        
        // Tags are split back on the commas that TagsString inserted.
        string[] tags = parts[7].Split(',');
        _tags = new List<string>();
        for(int i = 0; i < tags.Length; i++)
        {
            _tags.Add(tags[i]);
        }

        _hidden = System.Boolean.Parse(parts[8]);
    }

}
