/*
 * Describes a sound effect: identity, tags, category, UID and a flag marking conversion from an
 * ambient meta. Equality uses name, pack, creator and UID. Deserialization callbacks reset the
 * ambient flag and, when the category is empty, take it from the tags.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;
using UnityEngine;

[Serializable]
public class ArkenSFXMeta : ArkenBaseMeta
{
    private string _category;
    private bool _isAmbient;
    private long _duration;
    private int _uID;

    public ArkenSFXMeta(SoundEffect s) : base(s.Pack, s.Name, s.Creator)
    {
        _tags = s.Tags;
        // With no category, the first tag becomes the category but also stays in the tags; with no
        // tags either, the category stays null.
        if (string.IsNullOrEmpty(s.Category))
        {
            if (s.Tags.Count > 0)
            {
                _category = s.Tags[0];
            }
        }
        else
        {
            _category = s.Category;
        }
        _isAmbient = false;
        _uID = s.UID;
    }

    public ArkenSFXMeta(SoundEffect s, string creator) : this(s) { SetCreator(creator); }

    /// <summary>
    /// UID and duration are not set here and stay 0.
    /// </summary>
    public ArkenSFXMeta(ArkenAmbientMeta meta) : base(meta.Pack, meta.Name, meta.Creator)
    {
        _tags = meta.Tags;
        _category = meta.Category;
        _isAmbient = true;
    }

    public string Category => _category;
    public int UID => _uID;
    public long Duration => _duration;
    public bool IsAmbient => _isAmbient;

    #region Overrides
    public static bool operator ==(ArkenSFXMeta s1, ArkenSFXMeta s2)
    {
        if (object.ReferenceEquals(s1, null))
        {
            return object.ReferenceEquals(s2, null);
        }

        if (object.ReferenceEquals(s2, null))
        {
            return false;
        }

        return s1._name == s2._name && s1._pack == s2._pack && s1._creator == s2._creator && s1._uID == s2._uID;
    }

    public static bool operator !=(ArkenSFXMeta s1, ArkenSFXMeta s2)
    {
        return !(s1 == s2);
    }

    public override bool Equals(object obj)
    {
        if (obj.GetType() != GetType())
        {
            return false;
        }

        return this == (ArkenSFXMeta)obj;
    }

    public override int GetHashCode()
    {
        return (_name + _pack + _creator + _uID).GetHashCode();
    }

    #endregion

    #region Data Conversion

    [OnDeserialized]
    public void SetCategory(StreamingContext context)
    {
        if (string.IsNullOrEmpty(_category))
        {
            // Unlike the constructor, this removes the first tag: tags ["rain","loop"] give
            // category "rain" and tags ["loop"]. With no tags the category becomes
            // "Uncategorised".
            if(_tags.Count > 0)
            {
                _category = _tags[0];
                _tags.Remove(_tags[0]);
            }
            else
            {
                _category = "Uncategorised";
            }
        }
    }

    [OnDeserializing]
    public void SetDefaults(StreamingContext context)
    {
        // Runs before fields load, so a saved flag still wins; only data without the field reads
        // false.
        _isAmbient = false;
    }

    #endregion
}
