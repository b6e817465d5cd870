using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Looping background audio item; shares its name, pack, creator, tags and tracks with SoundEffect
/// so either can be built from the other.
/// </summary>
[System.Serializable]
public class AmbientEffect
{
    /// <summary>
    /// The event is not serialised, so subscribers are lost after loading and must attach again.
    /// </summary>
    [field: System.NonSerialized]
    public event ArkenAudioTrackEvent OnTrackAdded;

    private string _name;
    private string _pack;
    private string _creator;
    private string _category;

    private List<string> _tags;

    private List<AudioTrack> _tracks;
    private float _duration;

    private int _uID;

    public AmbientEffect(string name, string pack, string creator)
    {
        _name = name;
        _creator = creator;
        _category = "Uncategorised";
        _pack = pack;
        _tracks = new List<AudioTrack>();
        _tags = new List<string>();
        // The id is random, not unique, and takes part in equality, so two effects with the same
        // name, pack and creator still differ unless their ids match.
        _uID = Random.Range(0, 1000000);
    }

    public AmbientEffect(SoundEffect effect)
    {
        _name = effect.Name;
        _pack = effect.Pack;
        _creator = effect.Creator;
        _category = "Uncategorised";
        _tracks = new List<AudioTrack>();
        for (int i = 0; i < effect.NoOfTracks; i++) _tracks.Add(effect.GetTrackForNumber(i));
        // Shares the source effect's tag list instead of copying it; a change to either list shows
        // in both until SetTags replaces it.
        _tags = effect.Tags;
        // Keeps the source's id, so this effect matches any item that shares its name, pack,
        // creator and id.
        _uID = effect.UID;
    }

    public string Category
    {
        get { return _category; }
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

    public float Duration
    {
        get { return _duration; }
    }

    /// <summary>
    /// Tags are stored with the first letter capitalised by SetTags, so the query is normalised the
    /// same way before the lookup.
    /// </summary>
    public bool HasTag(string tag)
    {
        return _tags.Contains(tag.CapitalizeFirstLetter());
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
        get { return _tracks.Count; }
    }

    public int UID
    {
        get
        {
            return _uID;
        }
    }

    public void SetName(string name)
    {
        _name = name;
    }

    public void SetCategory(string category)
    {
        _category = category;
    }

    public void SetTags(string[] tags)
    {
        _tags = new List<string>();
        // Spaces are trimmed and the first letter capitalised, so " rain" and "Rain" are stored as
        // the same tag.
        foreach (string s in tags) _tags.Add(s.Trim(' ').CapitalizeFirstLetter());
    }

    /// <summary>
    /// Unlike the name-based overload, this adds the track even if one with the same name already
    /// exists.
    /// </summary>
    public void AddTrack(AudioTrack track)
    {
        _tracks.Add(track);
        if (OnTrackAdded != null) OnTrackAdded(track);
    }

    /// <summary>
    /// Adds an audio track to the sound effect, if it doesn't already exist
    /// </summary>
    /// <param name="trackName">The name given to that track</param>
    /// <param name="rawData">The .raw data of the track</param>
    public void AddTrack(string trackName, string originalFile, byte[] rawData)
    {
        if (!AudioTrackExists(trackName))
        {
            AudioTrack track = new AudioTrack(_name, trackName, originalFile, rawData);
            _tracks.Add(track);
            if (OnTrackAdded != null) OnTrackAdded(track);
        }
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
    /// Check whether an audio track already exists in the sound effect pack.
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
        // A one-byte array, not null, is returned when no track matches; callers must tell it
        // apart from real data by length.
        return new byte[1];
    }

    public byte[] GetRAWForTrack(int track)
    {
        // Only an index past the end is handled here; a negative index throws.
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
        if (_tracks.Count <= trackNo) return null;
        return _tracks[trackNo];
    }

    /// <summary>
    /// Retrieve the AudioClip asset for the given track.
    /// </summary>
    /// <param name="clip">Index of the track being retrieved.</param>
    /// <returns>The audioclip asset (or null), if it doesn't exist.</returns>
    public AudioClip GetClipAudio(int clip)
    {
        // An index past the end falls back to the first track's clip, and null comes back only
        // when there are no tracks.
        if (_tracks.Count > clip) return _tracks[clip].Clip;
        else if (_tracks.Count > 0) return _tracks[0].Clip;
        else return null;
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
            // Runs for every track, not only the matching one, so duration grows to this clip's
            // length whenever any track exists; with no tracks it is left unchanged.
            if (_duration < audio.length) _duration = audio.length;
        }
    }

    public void SetClipAudio(int clip, AudioClip audio)
    {
        // Out-of-range indexes are ignored here, with no fallback to the first track.
        if (clip >= 0 && clip < _tracks.Count) _tracks[clip].SetAudioClip(audio);
    }


    public void DeleteRAWS()
    {
        foreach (AudioTrack audio in _tracks) audio.RemoveRAW();
    }

    public void DeleteTrack(AudioTrack track)
    {
        // The clip and raw data are freed before the track leaves the list; a null track throws
        // here.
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
    /// Two effects are equal only when name, pack, creator and random id all match.
    /// </summary>
    public static bool operator ==(AmbientEffect s1, AmbientEffect s2)
    {
        if (ReferenceEquals(s1, null) && ReferenceEquals(s2, null)) return true;
        else if (ReferenceEquals(s1, null) || ReferenceEquals(s2, null)) return false;

        return s1._name == s2._name && s1._pack == s2._pack && s1._creator == s2._creator && s1._uID == s2._uID;
    }

    public static bool operator !=(AmbientEffect s1, AmbientEffect s2)
    {
        return !(s1 == s2);
    }

    public override bool Equals(object obj)
    {
        if (obj.GetType() != this.GetType()) return false;
        return this == (AmbientEffect)obj;
    }

    public override int GetHashCode()
    {
        // Built from the same fields as ==, so equal effects hash alike.
        return (this._name + this._pack + this._creator + this._uID.ToString()).GetHashCode();
    }
}
