/*
 * Describes an audio track: base identity plus artists, album, category, duration, an order value
 * and a song flag whose negation is IsSFX. Artists can be set from a comma-separated string or
 * from a list, and read back capitalised or joined raw. Equality and hashing use only name, pack
 * and creator.
 */
using Newtonsoft.Json;
using System;
using System.Collections.Generic;

[Serializable]
public class ArkenAudioMeta : ArkenBaseMeta
{
    private List<string> _artists;
    private string _album;
    private string _category;
    private float _duration;
    private bool _isSong;
    private int _orderValue;

    public ArkenAudioMeta(ArkenAudio audio) : base(audio.Pack, audio.Name, audio.Creator)
    {
        _duration = audio.Duration;
        _artists = audio.Artists;
        _tags = audio.Tags;
        _category = audio.Category;
        _isSong = audio.IsSong;
        _album = audio.Album;
        _orderValue = audio.OrderValue;
    }

    public void SetIsSong(bool value)
    {
        _isSong = value;
    }

    public bool IsSong => _isSong;
    public bool IsSFX => !_isSong;
    public string Category => _category;

    public void SetDuration(float duration)
    {
        _duration = duration;
    }

    public float Duration => _duration;

    public void AddArtist(string artist)
    {
        _artists.Add(artist);
    }

    /// <summary>
    /// Splits on commas without trimming, so "a, b" stores "a" and " b".
    /// </summary>
    public void SetArtists(string artists)
    {
        List<string> artistsSplit = new List<string>(artists.Split(','));
        SetArtists(artistsSplit);
    }

    public void SetArtists(List<string> artists)
    {
        // A fresh list is filled, so later changes to the caller's list do not reach this meta.
        _artists = new List<string>();
        foreach (string artist in artists)
        {
            _artists.Add(artist);
        }
    }

    /// <summary>
    /// Builds a new list on each read, with the first letter upper-cased and the rest lower-cased,
    /// so "mIKE" becomes "Mike". One-letter names are upper-cased, and a null list gives an empty
    /// list.
    /// </summary>
    public List<string> Artists
    {
        get
        {
            List<string> sortCorrect = new List<string>();
            if (_artists == null) return new List<string>();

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

    /// <summary>
    /// Joins the stored names as given, without the capitalising that Artists applies: ["ann",
    /// "Bo"] gives "ann, Bo".
    /// </summary>
    public string ArtistString
    {
        get
        {
            string st = "";
            for(int i = 0; i < _artists.Count; i++)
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

    #region Overrides
    public static bool operator ==(ArkenAudioMeta s1, ArkenAudioMeta s2)
    {
        if (object.ReferenceEquals(s1, null))
        {
            return object.ReferenceEquals(s2, null);
        }

        if (object.ReferenceEquals(s2, null))
        {
            return false;
        }

        // Album, artists, duration and the song flag play no part in equality.
        return s1._name == s2._name && s1._pack == s2._pack && s1._creator == s2._creator;
    }

    public static bool operator !=(ArkenAudioMeta s1, ArkenAudioMeta s2)
    {
        return !(s1 == s2);
    }

    public override bool Equals(object obj)
    {
        if (obj.GetType() != GetType())
        {
            return false;
        }

        return this == (ArkenAudioMeta)obj;
    }

    public override int GetHashCode()
    {
        return (_name + _pack + _creator).GetHashCode();
    }

    #endregion
}
