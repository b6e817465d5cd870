/*
 * Holds the identity and catalogue state shared by content metas: name, pack, creator, genre,
 * tags, the starred and hidden flags, the worlds an item is limited to, and its path before
 * deletion. Subclasses add their own fields and mostly their own equality. Two unserialized events
 * let UI react to starring and to explicit refresh requests. When deserialization starts, a
 * callback sets defaults that values in the stream then overwrite.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;
using UnityEngine;

[Serializable]
public class ArkenBaseMeta : LinkableContent
{
    /// <summary>
    /// NonSerialized on the backing fields keeps subscribers out of saved data, so after loading
    /// these events have no handlers until code subscribes again.
    /// </summary>
    [field: NonSerialized] public event BoolEvent OnStarredChanged;
    [field: NonSerialized] public event VoidEvent OnUIRefreshRequired;

    protected string _name;
    protected string _pack;
    protected string _creator;

    protected string _genre;
    protected string _subgenre;
    protected List<string> _tags;
    protected bool _starred;

    protected bool _hideFromView;

    /// <summary>
    /// An empty list means the item is available in every world; see InWorld.
    /// </summary>
    protected List<string> _includedWorldPaths;

    protected bool _official;

    protected string _prevPathIfDeleted;

    public ArkenBaseMeta(string pack, string name, string creator)
    {
        // Each line feed becomes a space; carriage returns are kept.
        if(name.IndexOf('\n') != -1)
        {
            name = name.Replace('\n', ' ');
        }
        _name = name;
        _pack = pack;
        _creator = creator;
        _genre = "";
        _subgenre = "";
        _tags = new List<string>();
        _prevPathIfDeleted = null;
    }

    public string Name => _name;
    public string Pack => _pack;
    public string Creator => _creator;
    /// <summary>
    /// Creator and name are joined with no separator: creator "Ann" and name "Rain" give "AnnRain".
    /// </summary>
    public string Path => _creator + _name;
    public string Genre => _genre;
    public string SubGenre => _subgenre;
    public bool HideFromView => _hideFromView;
    public bool HardHidden => _hideFromView;

    public void SetHiddenFromView(bool val)
    {
        _hideFromView = val;
    }

    /// <summary>
    /// Returns a capitalised copy, so "forest" becomes "Forest" and "x" becomes "X"; the stored
    /// tags keep their own case.
    /// </summary>
    public List<string> Tags
    {
        get
        {
            if (_tags == null) return new List<string>();
            List<string> sortCorrect = new List<string>();
            foreach (string tag in _tags)
            {
                if (tag.Length > 1)
                {
                    sortCorrect.Add(tag[0].ToString().ToUpper() + tag.Substring(1).ToLower());
                }
                else
                {
                    sortCorrect.Add(tag.ToUpper());
                }
            }
            return sortCorrect;
        }
    }

    public string TagsString
    {
        get
        {
            string st = "";
            // A null list is replaced with an empty one, so this getter can change state.
            if (_tags == null) { _tags = new List<string>(); }
            for (int i = 0; i < _tags.Count; i++)
            {
                st += _tags[i];
                if (i + 1 != _tags.Count)
                {
                    st += ", ";
                }
            }
            return st;
        }
    }

    public bool Official => _official;

    public bool Starred => _starred;

    public void SetName(string name)
    {
        _name = name;
    }

    public void SetPack(string pack)
    {
        _pack = pack;
    }

    public void SetCreator(string creator)
    {
        _creator = creator;
    }

    public void SetOfficial(bool official)
    {
        _official = official;
    }

    public void SetGenre(string genre)
    {
        _genre = genre;
    }

    public void SetSubGenre(string subGenre)
    {
        _subgenre = subGenre;
    }

    /// <summary>
    /// Handlers are called with the new value even when it equals the old one.
    /// </summary>
    public void SetStarred(bool starred)
    {
        _starred = starred;
        if(OnStarredChanged != null)
        {
            OnStarredChanged(starred);
        }
    }

    public void SetTags(string tags)
    {
        List<string> tagsSplit = new List<string>(tags.Split(','));
        SetTags(tagsSplit);
    }

    public void SetTags(List<string> tags)
    {
        _tags = new List<string>();
        foreach (string tag in tags)
        {
            _tags.Add(tag);
        }
    }

    /// <summary>
    /// Tags are stored lower-cased. RemoveTag lower-cases too, so it finds tags added here but
    /// misses any tag with capitals set through SetTags.
    /// </summary>
    public void AddTag(string tag)
    {
        if (_tags == null)
        {
            _tags = new List<string>();
        }
        _tags.Add(tag.ToLower());
    }

    public void RemoveTag(string tag)
    {
        if (_tags == null)
        {
            _tags = new List<string>();
        }
        _tags.Remove(tag.ToLower());
    }

    public List<string> InWorlds
    {
        get
        {
            if (_includedWorldPaths == null) _includedWorldPaths = new List<string>();

            return _includedWorldPaths;
        }
    }
    /// <summary>
    /// An empty list gives true for any world. Otherwise membership is exact: ["W1"] gives true for
    /// "W1" and false for "W2".
    /// </summary>
    public bool InWorld(string worldPath)
    {
        if (_includedWorldPaths == null) _includedWorldPaths = new List<string>();

        if (_includedWorldPaths.Count == 0)
        {
            return true;
        }

        return _includedWorldPaths.Contains(worldPath);
    }

    /// <summary>
    /// Records where the item lived before deletion; Restored sets it back to null, which
    /// PrevPathIfDeleted then reports.
    /// </summary>
    public void Deleted(string path)
    {
        _prevPathIfDeleted = path;
    }

    public void Restored()
    {
        _prevPathIfDeleted = null;
    }

    public string PrevPathIfDeleted
        => _prevPathIfDeleted;

    public void CallUIRefresh()
    {
        if (OnUIRefreshRequired != null)
            OnUIRefreshRequired();
    }

    #region Data Conversion

    /// <summary>
    /// Runs before the stream's fields are applied, so these values act only as defaults for fields
    /// missing from older saved data. Such data loads as official and unhidden, with empty genre,
    /// subgenre and links.
    /// </summary>
    [OnDeserializing]
    private void SetOfficial(StreamingContext context)
    {
        _official = true;
        _genre = "";
        _subgenre = "";
        _hideFromView = false;
        _links = new List<string>();
    }

    #endregion

    #region Overrides
    public static bool operator ==(ArkenBaseMeta s1, ArkenBaseMeta s2)
    {
        if (object.ReferenceEquals(s1, null))
        {
            return object.ReferenceEquals(s2, null);
        }

        if (object.ReferenceEquals(s2, null))
        {
            return false;
        }

        // Genre, tags, starred, hidden and world fields are ignored.
        return s1._name == s2._name && s1._pack == s2._pack && s1._creator == s2._creator;
    }

    public static bool operator !=(ArkenBaseMeta s1, ArkenBaseMeta s2)
    {
        return !(s1 == s2);
    }

    public override bool Equals(object obj)
    {
        // The runtime types must match exactly, so a base meta never equals a subclass instance
        // with the same identity.
        if (obj.GetType() != GetType())
        {
            return false;
        }

        return this == (ArkenBaseMeta)obj;
    }

    public override int GetHashCode()
    {
        unchecked
        {
            // Computes ((17*31 + name)*31 + pack)*31 + creator with wrap-around, where a null
            // string counts as 0.
            int hash = 17;
            hash = hash * 31 + (_name != null ? _name.GetHashCode() : 0);
            hash = hash * 31 + (_pack != null ? _pack.GetHashCode() : 0);
            hash = hash * 31 + (_creator != null ? _creator.GetHashCode() : 0);
            return hash;
        }
    }

    public override string ToString()
    {
        return string.Format("{0} - {1}, by {2}", _name, _pack, _creator);
    }
    #endregion
}
