using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Short one-shot audio item; its category is filled from the first tag of older saves when loaded.
/// </summary>
[System.Serializable]
public class SoundEffect
{
    /// <summary>
    /// Not serialised, so subscribers must attach again after a load.
    /// </summary>
    [field: System.NonSerialized]
    public event ArkenAudioTrackEvent OnTrackAdded;

    private string _name;
    private string _pack;
    private string _creator;
    private string _category;

    private List<string> _tags;

    private List<AudioTrack> _tracks;

    private int _uID;

    public SoundEffect(string name, string pack, string creator)
    {
        _name = name;
        _pack = pack;
        _creator = creator;
        _tracks = new List<AudioTrack>();
        _tags = new List<string>();
        // The random id takes part in equality and is not guaranteed unique.
        _uID = Random.Range(0, 1000000);
    }

    /// <summary>
    /// Shares the ambient effect's track and tag lists instead of copying them, so changes show in
    /// both. The id stays 0 and the category stays null.
    /// </summary>
    public SoundEffect(AmbientEffect amb)
    {
        _name = amb.Name;
        _pack = amb.Pack;
        _creator = amb.Creator;
        _tracks = amb.Tracks;
        _tags = amb.Tags;
    }

    /// <summary>
    /// Retrieve the name of this sound effect pack
    /// </summary>
    public string Name
    {
        get
        {
            return _name;
        }
    }

    /// <summary>
    /// Retrieve the name of the pack that sound effect belongs to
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

    public string Category
    {
        get { return _category; }
    }

    public List<string> Tags
    {
        get { return _tags; }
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

    public int NoOfTracks
    {
        get
        {
            return _tracks.Count;
        }
    }

    public int UID
    {
        get
        {
            return _uID;
        }
    }

    public void SetCategory(string category)
    {
        _category = category;
    }

    /// <summary>
    /// Adds an audio track to the song, if it doesn't already exist, and loads the original .raw data in
    /// </summary>
    /// <param name="trackName">The name given to that track</param>
    /// <param name="rawData">The .raw data of the track</param>
    public void AddTrack(string trackName, string originalFile, byte[] rawData)
    {

        // Duplicate track names are ignored and raise no event.
        if (!AudioTrackExists(trackName))
        {
            Debug.Log("Track doesn't exist");
            AudioTrack track = new AudioTrack(_name, trackName, originalFile, rawData);
            _tracks.Add(track);
            if (OnTrackAdded != null) OnTrackAdded(track);
        }
    }

    /// <summary>
    /// Adds an audio track to the song, if it doesn't already exist. Doesn't require 
    /// RAW data
    /// </summary>
    /// <param name="trackName">The name given to that track</param>
    public void AddTrack(string trackName, string originalFile)
    {

        // Builds the track with no raw data; the same unique-name rule applies.
        if (!AudioTrackExists(trackName))
        {
            Debug.Log("Track doesn't exist");
            AudioTrack track = new AudioTrack(_name, trackName, originalFile);
            _tracks.Add(track);
            if (OnTrackAdded != null) OnTrackAdded(track);
        }
    }

    /// <summary>
    /// Retrieve the AudioClip asset for the given track, if it exists.
    /// </summary>
    /// <param name="clip">Index of the track being retrieved</param>
    /// <returns>The audioclip asset (or null), if it doesn't exist</returns>
    public AudioClip GetClipAudio(int clip)
    {
        // An index past the end falls back to the first track; null comes back only when there are
        // no tracks.
        if (_tracks.Count > clip) return _tracks[clip].Clip;
        else if (_tracks.Count > 0) return _tracks[0].Clip;
        else return null;
    }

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
        // Unlike AmbientEffect and Song, this does not touch any duration.
        foreach (AudioTrack track in _tracks)
        {
            if (track.Name == clip)
            {
                track.SetAudioClip(audio);
            }
        }
    }

    /// <summary>
    /// Sets the name of the song
    /// </summary>
    /// <param name="name">The new name</param>
    public void SetSongName(string name)
    {
        _name = name;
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

    public byte[] GetRAWForTrack(int track)
    {
        // Only an index past the end is handled; a negative index throws.
        if (track >= _tracks.Count)
        {
            return new byte[1];
        }
        else return _tracks[track].ClipRAW;
    }
    /// <summary>
    /// Retrieve a list of the names of every audio track, loaded into the pack.
    /// </summary>
    /// <returns>A list of track names (strings)</returns>
    public List<string> GetTrackNames()
    {
        List<string> names = new List<string>();
        foreach (AudioTrack track in _tracks)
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

    public AudioTrack GetTrackForNumber(int trackNo)
    {
        // Only an index past the end is handled; a negative index throws.
        if (_tracks.Count <= trackNo) return null;
        else return _tracks[trackNo];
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
        // An unknown name gives null, which then throws in DeleteTrack.
        AudioTrack t = GetTrackForName(track);
        DeleteTrack(t);
    }

    /// <summary>
    /// Does nothing on load.
    /// </summary>
    [System.Runtime.Serialization.OnDeserialized]
    void PreviewPack(System.Runtime.Serialization.StreamingContext context)
    {

    }

    public static bool operator ==(SoundEffect s1, SoundEffect s2)
    {
        if (ReferenceEquals(s1, null) && ReferenceEquals(s2, null)) return true;
        else if (ReferenceEquals(s1, null) || ReferenceEquals(s2, null)) return false;

        // Equal only when name, pack, creator and random id all match.
        return s1._name == s2._name && s1._pack == s2._pack && s1._creator == s2._creator && s1._uID == s2._uID;
    }

    public static bool operator !=(SoundEffect s1, SoundEffect s2)
    {
        return !(s1 == s2);
    }

    public override bool Equals(object obj)
    {
        if (obj.GetType() != this.GetType()) return false;
        return this == (SoundEffect)obj;
    }

    public override int GetHashCode()
    {
        // Uses the same fields as ==, so equal effects hash alike.
        return (this._name + this._pack + this._creator + this._uID.ToString()).GetHashCode();
    }

    public bool HasTag(string tag)
    {
        return _tags.Contains(tag.CapitalizeFirstLetter());
    }

    public void SetTags(string[] tags)
    {
        _tags = new List<string>();
        // Trims spaces and capitalises the first letter, so HasTag's lookup matches.
        foreach (string s in tags) _tags.Add(s.Trim(' ').CapitalizeFirstLetter());
    }

    /// <summary>
    /// For loaded data with no category, the first tag becomes the category and is removed from the
    /// tags, so tags ["Rain","Storm"] give category "Rain" and tags ["Storm"]. Throws if tags is
    /// null.
    /// </summary>
    [System.Runtime.Serialization.OnDeserialized]
    public void SetCategory(System.Runtime.Serialization.StreamingContext context)
    {
        if (string.IsNullOrEmpty(_category) && _tags.Count > 0)
        {
            _category = _tags[0];
            _tags.Remove(_tags[0]);
        }
    }
}
