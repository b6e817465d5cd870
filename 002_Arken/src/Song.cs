using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Music item made of several tracks played together; duration is the longest clip set so far.
/// </summary>
[System.Serializable]
public class Song
{
    /// <summary>
    /// Not serialised, so listeners must subscribe again after a load.
    /// </summary>
    [field: System.NonSerialized]
    public event ArkenAudioTrackEvent OnTrackAdded;

    private string _name;
    private string _pack;
    private string _creator;
    private float _duration;

    private List<AudioTrack> _tracks;

    private List<string> _tags;

    private List<string> _artists;

    private int _uID;

    public Song (string pack, string name, string creator)
    {
        _name = name;
        _creator = creator;
        _tags = new List<string>();
        _tracks = new List<AudioTrack>();
        _artists = new List<string>();
        _pack = pack;
        _duration = 0.0f;
        // The id is random and part of equality, which is what tells apart songs with the same
        // name in the same pack.
        _uID = Random.Range(0, 1000000);
    }

    /// <summary>
    /// Same as the other constructor, with a single artist added.
    /// </summary>
    public Song (string pack, string name, string creator, string artist)
    {
        _name = name;
        _creator = creator;
        _tags = new List<string>();
        _tracks = new List<AudioTrack>();
        _artists = new List<string>();
        _artists.Add(artist);
        _duration = 0.0f;
        _pack = pack;
        _uID = Random.Range(0, 1000000);
    }

    public List<string> Artists
    {
        get {
            return _artists;
        }
    }

    /// <summary>
    /// Joins artists with ", " and no trailing separator: ["A","B"] gives "A, B"; an empty list
    /// gives "".
    /// </summary>
    public string ArtistsString
    {
        get
        {
            string s = "";
            for(int i = 0; i < _artists.Count; i++)
            {
                s += _artists[i];
                if(i+1 != _artists.Count)
                {
                    s += ", ";
                }
            }
            return s;
        }
    }

    /// <summary>
    /// Retrieve the name of the song
    /// </summary>
    public string Name
    {
        get
        {
            return _name;
        }
    }

    /// <summary>
    /// Returns the duration of the song (and therefore the longest track)
    /// </summary>
    public float Duration
    {
        get
        {
            return _duration;
        }
    }

    /// <summary>
    /// Retrieve the name of the pack that song belongs to
    /// </summary>
    public string Pack
    {
        get
        {
            return _pack;
        }
    }

    /// <summary>
    /// Retrieve the name of the primary creator of this arken pack
    /// </summary>
    public string Creator
    {
        get
        {
            return _creator;
        }
    }

    /// <summary>
    /// Moves this item into a pack (the launcher sets these on installing one)
    /// </summary>
    public void SetPack(string pack)
    {
        _pack = pack;
    }

    public void SetCreator(string creator)
    {
        _creator = creator;
    }

    public List<string> Tags
    {
        get
        {
            return _tags;
        }
    }

    /// <summary>
    /// Joins tags the same way as ArtistsString.
    /// </summary>
    public string TagsString
    {
        get
        {
            string s = "";
            for (int i = 0; i < _tags.Count; i++)
            {
                s += _tags[i];
                if (i + 1 != _tags.Count)
                {
                    s += ", ";
                }
            }
            return s;
        }
    }
    /// <summary>
    /// Returns all of the audio tracks and their information, loaded into the manager
    /// </summary>
    public List<AudioTrack> Tracks
    {
        get
        {
            return _tracks;
        }
    }

    public int NoOfTracks()
    {
        return _tracks.Count;
    }

    /// <summary>
    /// Adds an audio track to the song, if it doesn't already exist
    /// </summary>
    /// <param name="trackName">The name given to that track</param>
    /// <param name="rawData">The .raw data of the track</param>
    public void AddTrack(string trackName, string originalFile, byte[] rawData)
    {

        // Track names are unique within a song; adding an existing name does nothing and raises no
        // event.
        if (!AudioTrackExists(trackName))
        {
            AudioTrack track = new AudioTrack(_name, trackName, originalFile,rawData);
            _tracks.Add(track);
            Debug.Log("Track added to " + _name + ": " + trackName);
            if (OnTrackAdded != null) OnTrackAdded(track);
        }
    }

    /// <summary>
    /// Retrieve the AudioClip asset for the given track, if it exists.
    /// </summary>
    /// <param name="clip">Track being retrieved</param>
    /// <returns>The audioclip asset (or null), if it doesn't exist</returns>
    public AudioClip GetClipAudio(string clip)
    {
        foreach (AudioTrack track in _tracks)
        {
            if (track.Name == clip)
            {
                return track.Clip;
            }
        }
        return null;
    }

    /// <summary>
    /// Sets the AudioClip asset for the given track, if it exists.
    /// </summary>
    /// <param name="clip">Track being set</param>
    /// <param name="audio">The asset being added for that track</param>
    public void SetClipAudio(string clip, AudioClip audio)
    {
        foreach (AudioTrack track in _tracks)
        {
            if (track.Name == clip)
            {
                track.SetAudioClip(audio);
            }
        }
        // Duration only ever grows, even if no track has that name; a null clip throws here.
        if (_duration < audio.length) _duration = audio.length;
    }

    /// <summary>
    /// Sets the name of the song
    /// </summary>
    /// <param name="name">The new name</param>
    public void SetSongName(string name)
    {
        _name = name;
    }

    public void SetArtist(string[] artists)
    {
        _artists = new List<string>();
        // Only spaces are trimmed, and artist names are not capitalised the way tags are.
        foreach (string s in artists) _artists.Add(s.Trim(' '));
    }

    /// <summary>
    /// Removes the audio clips for every track, allowing them to be found by the garbage collector. This is required to stop memory leaks.
    /// This takes a bit, so it's best not to call it everytime you change a pack - only when absolutely necessary.
    /// </summary>
    public void RemoveAudioClips()
    {

        foreach (AudioTrack track in _tracks)
        {
            track.RemoveAudioClip();
        }
    }

    /// <summary>
    /// Check whether an audio track already exists in the song pack.
    /// </summary>
    /// <param name="trackName">The name of the track BEING SEARCHED FOR</param>
    public bool AudioTrackExists(string trackName)
    {

        foreach (AudioTrack track in _tracks)
        {

            if (track.Name == trackName)
            {
                return true;
            }
        }
        return false;
    }

    /// <summary>
    /// Retrieve the raw data of a given track, if it exists
    /// </summary>
    /// <param name="trackName">The name of the track being retrieved</param>
    /// <returns>The RAW byte data for the track (or byte[1], if not found)</returns>
    public byte[] GetRAWForTrack(string trackName)
    {
        foreach (AudioTrack track in _tracks)
        {
            if (track.Name == trackName)
            {
                return track.ClipRAW;
            }
        }
        // A one-byte array, not null, signals a missing track.
        return new byte[1];
    }

    /// <summary>
    /// Retrieve a list of the names of every audio track, loaded into the pack.
    /// </summary>
    /// <returns>A list of track names (strings)</returns>
    public List<string> GetTrackNames()
    {
        List<string> names = new List<string>();
        foreach(AudioTrack track in _tracks)
        {
            names.Add(track.Name);
        }
        return names;
    }

    /// <summary>
    /// Gets the AudioTrackInfo of the track with that name.
    /// </summary>
    /// <param name="trackName">The name of the track being retrieved</param>
    public AudioTrack GetTrackForName(string trackName)
    {
        foreach (AudioTrack track in _tracks)
        {
            if (track.Name == trackName)
            {
                return track;
            }
        }
        return null;
    }

    public void DeleteRAWS()
    {
        foreach (AudioTrack audio in _tracks) audio.RemoveRAW();
    }

    /// <summary>
    /// Frees the clip and raw data before removing; a null track throws.
    /// </summary>
    public void DeleteTrack(AudioTrack track)
    {
        track.RemoveAudioClip();
        track.RemoveRAW();
        _tracks.Remove(track);
    }

    public void DeleteTrack(string track)
    {
        // An unknown name gives null, which makes DeleteTrack throw.
        AudioTrack t = GetTrackForName(track);
        DeleteTrack(t);
    }

    /// <summary>
    /// Gets the ID of this song (so as we can verify we're dealing with the exact same song
    /// if it's stored on multiple packs, or people try to overwrite by matching the name).
    /// </summary>
    public int UID
    {
        get
        {
            return _uID;
        }
    }

    /// <summary>
    /// Does nothing on load.
    /// </summary>
    [System.Runtime.Serialization.OnDeserialized]
    void PreviewPack(System.Runtime.Serialization.StreamingContext context)
    {
    }

    public static bool operator ==(Song s1, Song s2)
    {
        if (ReferenceEquals(s1, null) && ReferenceEquals(s2, null)) return true;
        else if (ReferenceEquals(s1,null) || ReferenceEquals(s2,null)) return false;

        // All four fields must match, including the random id.
        return s1._name == s2._name && s1._pack == s2._pack && s1._creator == s2._creator && s1._uID == s2._uID;
    }

    public static bool operator !=(Song s1, Song s2)
    {
        return !(s1 == s2);
    }

    public override bool Equals(object obj)
    {
        if (obj.GetType() != this.GetType()) return false;
        return this == (Song)obj;
    }

    public override int GetHashCode()
    {
        // Uses the same fields as ==, so equal songs hash alike.
        return (this._name + this._pack + this._creator + this._uID.ToString()).GetHashCode();
    }

    public bool HasTag(string tag)
    {
        // Matches the capitalisation SetTags applies when it stores tags.
        return _tags.Contains(tag.CapitalizeFirstLetter());
    }

    public void SetTags(string[] tags)
    {
        _tags = new List<string>();
        // Trims spaces and capitalises the first letter, so tags compare the same way in HasTag.
        foreach (string s in tags) _tags.Add(s.Trim(' ').CapitalizeFirstLetter());
    }
}
