/*
 * Holds one pack's descriptive data in a form Unity can serialize, with equality defined by the
 * identifier alone. Two PackInfo values with the same identifier compare equal and hash alike even
 * if their names, creators or paths differ, so hashed collections treat them as one pack.
 */
using System;
using UnityEngine;

[Serializable]
public class PackInfo
{
    public string _name;
    public string _creator;
    public string _identifierName;
    public string _storeURL;
    /// <summary>
    /// Private and not marked for serialization, so Unity's serializer skips it; only SetPath
    /// assigns it.
    /// </summary>
    private string _path;
    public Texture2D _packImage;
    public bool _custom;
    public string _creationDate;

    public PackInfo(string name, string creator, string identifier, bool custom = false, Texture2D art = null)
    {
        this._name = name;
        this._creator = creator;
        this._identifierName = identifier;
        _custom = custom;
        _packImage = art;
    }

    /// <summary>
    /// The private setters discard any value, so these properties only read the fields.
    /// </summary>
    public string Name { get { return _name; } private set { } }
    public string Creator { get { return _creator; } private set { } }
    public string Identifier { get { return _identifierName; } private set { } }
    public string Path { get { return _path;} private set { } }
    public string StoreURL { get { return _storeURL; } private set { } }
    public bool Custom { get { return _custom; } private set { } }
    public string CreationDate { get { return _creationDate; } private set { } }

    public void SetPath(string path)
    {
        _path = path;
    }

    public void SetDate(string date)
    {
        _creationDate = date;
    }

    public override string ToString()
    {
        return string.Format("{0} - {1}: {2}", this._name, this._creator, this._identifierName);
    }

    public static bool operator ==(PackInfo p1, PackInfo p2)
    {
        // Casting to object keeps the null checks from recursing into this operator; null equals
        // only null.
        if (((object)p1) == null)
            return (object)p2 == null;
        if (((object)p2) == null)
            return false;
        return p1._identifierName == p2._identifierName;
    }

    public static bool operator !=(PackInfo p1, PackInfo p2)
    {
        return !(p1 == p2);
    }

    public override bool Equals(object obj)
    {
        // The runtime types must match exactly, so a subclass instance never equals a base
        // instance.
        if (obj.GetType() != GetType())
            return false;
        return this == (PackInfo)obj;
    }

    public override int GetHashCode()
    {
        // Hashes the same field that == compares, keeping equal packs in the same hash bucket.
        return _identifierName.GetHashCode();
    }
}
