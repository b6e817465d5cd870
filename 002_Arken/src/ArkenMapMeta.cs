/*
 * Holds the saved metadata for one map (name, creator, dates, description, favourite and autosave
 * flags, thumbnail, autosave path) and turns its stored date strings into display text or DateTime
 * values. Dates are kept as strings that may hold either a Windows file-time number or ordinary
 * date text, so each date getter tries both forms. The two constructors copy fields from either
 * map type and fill the rest with defaults. Equality and hashing use only the name, autosave flag,
 * base creator and map type. After deserialization a hook fills base-class fields from the legacy
 * ones and moves a pack-less creator into _mapCreator.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;
using UnityEngine;

[Serializable]
public class ArkenMapMeta : DrasavoBaseMeta
{
    //Leave these strings even though they're in base now.
    //Legacy reasons, the file was serialised with these variables
    private string _mapName;
    private string _mapCreator;
    private MapOptions.MapModule _mapType;
    private string _creationDate;
    private string _lastModified;
    private string _description;

    private bool _canBeCommercialized;

    //new on v11.2
    private bool _favourited;
    private bool _isAutosave;
    private string _autosavePath;
    private DrasavoImage _thumbnail; //new 11.1
    private List<string> _bookmarks;
    
    /// <summary>
    /// Builds metadata from a live map with an empty base pack and creator, map type Encounter, not
    /// favourited and no thumbnail. The creation date is stamped now as a file-time number
    /// (100-nanosecond ticks since 1601 UTC) written as a decimal string.
    /// </summary>
    public ArkenMapMeta(DrasavoMap map, bool isAutosave=false) : 
        base("", map.Name, "")
    {
        _mapName = map.Name;
        _lastModified = map.LastModified;
        _creator = ""; //because this private base cannot be accessed, sets to "" to default
        _mapCreator = map.Creator;
        _description = map.Description;
        _canBeCommercialized = map.CanBeCommercialized;
        _favourited = false;
        _tags = new List<string>();

        _mapType = MapOptions.MapModule.Encounter;

        _isAutosave = isAutosave;

        _thumbnail = null;

        _bookmarks = new List<string>();
        _creationDate = (DateTime.Now).ToFileTime().ToString();
    }

    /// <summary>
    /// Matches the DrasavoMap constructor, except that it keeps the upgrade map's own CreationDate
    /// string rather than stamping the current time.
    /// </summary>
    public ArkenMapMeta(DrasavoMapUpgrade map, bool isAutosave = false) :
        base("", map.Name, "")
    {
        _mapName = map.Name;
        _lastModified = map.LastModified;
        _creator = ""; //because this private base cannot be accessed, sets to "" to default
        _mapCreator = map.Creator;
        _description = map.Description;
        _canBeCommercialized = map.CanBeCommercialized;
        _favourited = false;
        _tags = new List<string>();

        _mapType = MapOptions.MapModule.Encounter;

        _isAutosave = isAutosave;

        _thumbnail = null;

        _bookmarks = new List<string>();
        _creationDate = map.CreationDate;
    }

    public string LastModified
    {
        get
        {
            // A value that parses as a long is treated as a file time and formatted. Any other
            // text, including null, is returned unchanged, so dates stored as text display as
            // stored.
            if (long.TryParse(_lastModified, out long t))
            {
                DateTime parsed = DateTime.FromFileTime(t);
                parsed = parsed.ToLocalTime();
                return parsed.ToString();
            }

            return _lastModified;
        }
    }

    public DateTime LastModifiedAsDateTime
    {
        get
        {
            // Conversion order is empty to MinValue, then date text, then file-time number. A
            // value that is neither lands in the catch and yields FromFileTime(0), the 1601 epoch
            // in local time.
            if (string.IsNullOrEmpty(_lastModified))
            {
                return DateTime.MinValue;
            }
            else
            {
                  if(DateTime.TryParse(_lastModified, out DateTime dt))
                {
                    return dt;
                }


                try
                {
                    return DateTime.FromFileTime(long.Parse(_lastModified));
                }
                catch
                {
                    return DateTime.FromFileTime(0);
                }
                
            }
        }
    }

    public string MapCreator
    {
        get { return _mapCreator; }
    }

    public void SetMapCreator(string creator)
    {
        _mapCreator = creator;
    }
    

    public string Description
    {
        get { return _description; }
    }

    public string CreationDate
    {
        get
        {
            // Empty gives "Unknown", a file-time number gives a short date only, and any other
            // text is returned as stored.
            if (string.IsNullOrEmpty(_creationDate))
            {
                return "Unknown";
            }
            else
            {
                if(long.TryParse(_creationDate, out long t))
                {
                    return DateTime.FromFileTime(t).ToShortDateString();
                }
                return _creationDate;
            }
        }
    }

    public DateTime CreationDateAsDateTime
    {
        get
        {
            // Uses the same order as LastModifiedAsDateTime: empty to MinValue, date text,
            // file-time number, then the 1601 epoch as the fallback.
            if (string.IsNullOrEmpty(_creationDate))
            {
                return DateTime.MinValue;
            }
            else
            {
                if(DateTime.TryParse(_creationDate, out DateTime dt))
                {
                    return dt;
                }

                try
                {
                    return DateTime.FromFileTime(long.Parse(_creationDate));
                }
                catch
                {
                    return DateTime.FromFileTime(0);
                }

                
            }
        }
    }

    public bool Favourited
    {
        get { return _favourited; }
    }

    public MapOptions.MapModule MapType
    {
        get { return _mapType; }
    }

    public DrasavoImage Thumbnail
    {
        get { return _thumbnail; }
    }

    public void SetThumbnail(DrasavoImage img)
    {
        _thumbnail = img;
    }

    public void SetDescription(string description)
    {
        _description = description;
    }
    public void SetFavourite(bool favourite)
    {
        _favourited = favourite;
    }

    public void SetLastModified()
    {
        // Writes a file-time number, so LastModified and LastModifiedAsDateTime take their numeric
        // branch for this value.
        _lastModified = (DateTime.Now).ToFileTime().ToString();
    }

    public void SetAutosave(bool value)
    {
        _isAutosave = value;
    }

    public void SetAutosavePath(string path)
    {
        _autosavePath = path;
    }

    public string AutosavePath
    {
        get { return _autosavePath; }
    }

    //Comparison operators added to ensure that the deserialised meta is accurate when looking
    //for the name
    public static bool operator ==(DrasavoMapMeta s1, DrasavoMapMeta s2)
    {
        // Two nulls compare equal. Exactly one null compares unequal, and the field comparison
        // below never sees a null.
        if (ReferenceEquals(s1, null) || ReferenceEquals(s2,null)) { return ReferenceEquals(s1, null) && ReferenceEquals(s2, null); }
        // Description, dates, favourite and thumbnail are ignored, so metas that differ only in
        // those fields compare equal.
        return s1._mapName == s2._mapName && s1._isAutosave == s2._isAutosave && s1._creator == s2._creator
            && s1._mapType == s2._mapType;
    }

    public static bool operator !=(DrasavoMapMeta s1, DrasavoMapMeta s2)
    {
        return !(s1 == s2);
    }

    public override bool Equals(object obj)
    {
        // Requires the exact same runtime type, then defers to the == operator.
        if(ReferenceEquals(obj, null) || obj.GetType() != GetType())
        {
            return false;
        }
        else
        {
            return this == (DrasavoMapMeta)obj;
        }
    }

    public override int GetHashCode()
    {
        // Joins the same four fields that == compares, so equal metas get equal hashes. For
        // example, "Cave" + "False" + "" + "Encounter" hashes "CaveFalseEncounter".
        return (_mapName + _isAutosave.ToString() + _creator + _mapType.ToString()).GetHashCode();
    }

    /// <summary>
    /// Runs after the serializer has filled the fields. It fills base values that are missing from
    /// older files, and it replaces a null pack or creator with "" so later string checks work.
    /// </summary>
    [OnDeserialized]
    void EnsureBaseMetaVariables(StreamingContext context)
    {
        if (string.IsNullOrEmpty(this._name))
        {
            this._name = this._mapName;
        }

        if (this._pack == null)
        {
            this._pack = "";
        }

        if (this._creator == null)
        {
            this._creator = "";
        }

        // With no pack, a creator left in the base field is moved to _mapCreator and the base
        // field is cleared. This matches the constructors, which always leave _creator empty.
        if (this._pack == "" && (!string.IsNullOrEmpty(this._creator)))
        {
            
            this._mapCreator = this._creator;
            this._creator = "";
        }
    }
}
