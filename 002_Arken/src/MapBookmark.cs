/*
 * Holds a serializable map bookmark: a position, a map level, an identifier, a description, and
 * optional display colours. Colours left unset read back as UI defaults. Equality compares only
 * the identifier and the description.
 */
using System;
using UnityEngine;

[Serializable]
public class MapBookmark
{
    string _name;
    SVector2 _position;
    int _level;
    string _identifier;
    SVector3 _identifierTextColour;
    SVector3 _identifierBackgroundColour;
    SVector3 _identifierRimColour;
    SVector3 _iconColour;

    /// <summary>
    /// Leaves the description null, so a button shows only the identifier.
    /// </summary>
    public MapBookmark (string identifier, Vector2 position, int level)
    {
        _identifier = identifier;
        _position = new SVector2(position);
        _level = level;
    }

    public MapBookmark(string identifier, string name, Vector2 position, int level)
    {
        _identifier = identifier;
        _name = name;
        _position = new SVector2(position);
        _level = level;
    }

    /// <summary>
    /// The description is stored in _name; the setters here do nothing, so changes go through the
    /// Set and Update methods.
    /// </summary>
    public string Description { get { return _name; } private set { ;} }
    public void SetDescription (string name)
    {
        _name = name;
    }

    public Vector2 Position { get { return _position.ToVector2(); } private set { ;} }
    public void UpdatePosition (Vector2 pos)
    {
        _position = new SVector2(pos);
    }

    public int Level { get { return _level; } private set { ;} }
    public void UpdateLevel (int level)
    {
        _level = level;
    }

    public void SetName (string val)
    {
        _identifier = val;
    }
    /// <summary>
    /// Returns the identifier, not the description.
    /// </summary>
    public string Name
    {
        get
        {
            return _identifier;
        }
    }

    public void SetIdentifierTextColour (Color c)
    {
        _identifierTextColour = SVector3.FromColor(c);
    }
    public Color IdentifierTextColour
    {
        get
        {
            // An unset colour is still null after deserialization, so the UI default is returned.
            if (_identifierTextColour == null) return UISettings.UIDarkColor;
            return _identifierTextColour.ToColor;
        }
    }
    public void SetRimColour(Color c)
    {
        _identifierRimColour = SVector3.FromColor(c);
    }
    public Color RimColour
    {
        get
        {
            if (_identifierRimColour == null) return UISettings.UISelectedColor;
            return _identifierRimColour.ToColor;
        }
    }
    public void SetBackgroundColour (Color c)
    {
        _identifierBackgroundColour = SVector3.FromColor(c);
    }

    public Color BackgroundColour
    {
        get
        {
            if(_identifierBackgroundColour == null) return UISettings.UIBackgroundColor;
            return _identifierBackgroundColour.ToColor;
        }
    }

    public void SetIconColour(Color c)
    {
        _iconColour = SVector3.FromColor(c);
    }

    public Color IconColour
    {
        get
        {
            if (_iconColour == null) return Color.white;
            return _iconColour.ToColor;
        }
    }

    public static bool operator == (MapBookmark b1, MapBookmark b2)
    {
        if (b1 is null) return b2 is null;
        if (b2 is null) return false;

        // Position and level are ignored, so bookmarks "A"/"Cave" at two different spots compare
        // equal.
        return b1._identifier == b2._identifier && b1._name == b2._name;
    }

    public static bool operator !=(MapBookmark b1, MapBookmark b2)
    {
        return !(b1 == b2);
    }

    public override bool Equals(object obj)
    {
        // Only objects of exactly the same runtime type can be equal.
        if (obj is null || obj.GetType() != GetType()) return false;
        return this == (MapBookmark)obj;
    }

    public override int GetHashCode()
    {
        // Built from the same two fields as ==, so equal bookmarks share a hash.
        return (_identifier + _name).GetHashCode();
    }
}
