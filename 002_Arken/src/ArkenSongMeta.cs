/*
 * Describes a song: base identity plus duration, artists, tags and UID. The creator can be
 * replaced after copying. Artists are offered capitalised as a list or joined raw into one string,
 * and equality adds UID to name, pack and creator.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

[Serializable]
public class ArkenSongMeta : ArkenBaseMeta
{
    private float _duration;
    private List<string> _artists;
    private int _uID;

    public ArkenSongMeta(Song s) : base(s.Pack, s.Name, s.Creator)
    {
        // Logs the artist count on every construction.
        Debug.Log("Artist is: " + s.Artists.Count);
        _duration = s.Duration;
        _artists = s.Artists;
        _tags = s.Tags;
        _uID = s.UID;
    }

    public ArkenSongMeta(Song s, string creator) : this(s) { SetCreator(creator); }

    public float Duration => _duration;

    public List<string> Artists
    {
        get
        {
            // Builds a new list on each read: "aNN" becomes "Ann" and one-letter names are
            // upper-cased; the stored names are unchanged.
            List<string> sortCorrect = new List<string>();
            foreach (string art in _artists)
            {
                if (art.Length > 1)
                {
                    sortCorrect.Add(art[0].ToString().ToUpper() + art.Substring(1).ToLower());
                }
                else
                {
                    sortCorrect.Add(art.ToUpper());
                }
            }
            return sortCorrect;
        }
    }

    public string ArtistString
    {
        get
        {
            // Joins the raw names with ", ", so ["ann", "Bo"] gives "ann, Bo".
            string st = "";
            for (int i = 0; i < _artists.Count; i++)
            {
                st += _artists[i];
                if (i + 1 != _artists.Count)
                {
                    st += ", ";
                }
            }
            return st;
        }
    }

    public int UID => _uID;
    #region Overrides
    public static bool operator ==(ArkenSongMeta s1, ArkenSongMeta s2)
    {
        if (object.ReferenceEquals(s1, null))
        {
            return object.ReferenceEquals(s2, null);
        }

        if (object.ReferenceEquals(s2, null))
        {
            return false;
        }

        // Duration, artists and tags are not compared.
        return s1._name == s2._name && s1._pack == s2._pack && s1._creator == s2._creator && s1._uID == s2._uID;
    }

    public static bool operator !=(ArkenSongMeta s1, ArkenSongMeta s2)
    {
        return !(s1 == s2);
    }

    public override bool Equals(object obj)
    {
        if (obj.GetType() != GetType())
        {
            return false;
        }

        return this == (ArkenSongMeta)obj;
    }

    public override int GetHashCode()
    {
        return (_name + _pack + _creator + _uID).GetHashCode();
    }

    #endregion
}
