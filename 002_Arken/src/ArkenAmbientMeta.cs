/*
 * Describes an ambient sound by identity, category, tags, duration and UID, plus a flag marking a
 * meta converted from a sound effect. It is built from an AmbientEffect or from an ArkenSFXMeta,
 * and equality adds the SFX flag and UID to name, pack and creator.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

[Serializable]
public class ArkenAmbientMeta : ArkenBaseMeta
{
    private string _category;
    private bool _isSFX;
    private float _duration;
    private int _uID;

    public ArkenAmbientMeta(AmbientEffect a) : base(a.Pack, a.Name, a.Creator)
    {
        _category = a.Category;
        _tags = a.Tags;
        _isSFX = false;
        _duration = a.Duration;
        _uID = a.UID;
    }

    /// <summary>
    /// Copies everything from the effect first, then replaces the creator the effect supplied.
    /// </summary>
    public ArkenAmbientMeta(AmbientEffect a, string creator) : this(a) { SetCreator(creator); }

    /// <summary>
    /// Conversion from a sound effect: the category is fixed to "Uncategorised", duration stays 0
    /// and the SFX flag is set.
    /// </summary>
    public ArkenAmbientMeta(ArkenSFXMeta m) : base(m.Pack, m.Name, m.Creator)
    {
        _category = "Uncategorised";
        _isSFX = true;
        _tags = m.Tags;
        _uID = m.UID;
    }
    public string Category => _category;
    /// <summary>
    /// Returns the stored list itself, hiding the base Tags that builds a capitalised copy; callers
    /// holding an ArkenBaseMeta reference get the base version.
    /// </summary>
    public List<string> Tags { get => _tags; }
    public float Duration { get => _duration; }
    public string TagsString
    {
        get
        {
            string st = "";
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

    public bool IsSFX => _isSFX;
    public int UID => _uID;

    #region Overrides
    public static bool operator ==(ArkenAmbientMeta s1, ArkenAmbientMeta s2)
    {
        if (object.ReferenceEquals(s1, null))
        {
            return object.ReferenceEquals(s2, null);
        }

        if (object.ReferenceEquals(s2, null))
        {
            return false;
        }

        // Category, tags and duration play no part, so metas differing only in those compare
        // equal.
        return s1._name == s2._name && s1._pack == s2._pack && s1._creator == s2._creator && s1._isSFX == s2._isSFX && s1._uID == s2.UID;
    }

    public static bool operator !=(ArkenAmbientMeta s1, ArkenAmbientMeta s2)
    {
        return !(s1 == s2);
    }

    public override bool Equals(object obj)
    {
        if (obj.GetType() != GetType())
        {
            return false;
        }

        return this == (ArkenAmbientMeta)obj;
    }

    public override int GetHashCode()
    {
        return (_name + _pack + _creator + _uID + _isSFX).GetHashCode();
    }

    #endregion
}
