using System;
using System.Collections.Generic;

/// <summary>
/// A newer version of ambience preset - now simply a list of tracks and has a more readable save format
/// </summary>
[Serializable]
public class AmbiencePreset : LinkableContent
{
    string _name; // The name of this preset - given on loading

    string _pack;
    string _creator;
    List<ContentItem> _tracks; // The tracks contained within this item - used to load an instance of AmbienceTrackButton

    ArkenImage _image;

    [field: NonSerialized]
    public event VoidEvent OnOfficialModificationAttempted; 
    [field: NonSerialized]
    public event AmbiencePresetTrackEvent OnTrackAdded;
    [field: NonSerialized]
    public event AmbiencePresetTrackEvent OnTrackRemoved;
    [field: NonSerialized]
    public event VoidEvent OnVolumeChanged;
    [field: NonSerialized]
    public event VoidEvent OnPlayChanged;

    float _defaultVolume = 1f;
    /// <summary>
    /// Not saved; FixContent resets it to 1 on load.
    /// </summary>
    [NonSerialized]
    float _currentVolume = 1f; //Percentage of volume as a float value
    [NonSerialized]
    bool _playing = true; // This sets the background play state

    #region Public methods

    /// <summary>
    /// Creates a new, empty preset
    /// </summary>
    /// <param name="name">The name of the preset</param>
    public AmbiencePreset(string name)
    {
        // Newlines in the name are turned into spaces so the name stays on one line.
        if(name.IndexOf('\n') != -1)
        {
            name = name.Replace('\n', ' ');
        }
        _name = name;
        _pack = "";
        _creator = "";
        _tracks = new List<ContentItem>();
    }

    /// <summary>
    /// The name of this preset
    /// </summary>
    public string Name
    {
        get { return _name; }
    }
    /// <summary>
    /// The pack this preset belongs to - informs the player of the source of this preset
    /// </summary>
    public string Pack
    {
        get { return _pack; }
    }
    /// <summary>
    /// The creator of this preset
    /// </summary>
    public string Creator
    {
        get { return _creator; }
    }
    /// <summary>
    /// The ambience image for this preset
    /// </summary>
    public ArkenImage AmbienceImage
    {
        get { return _image; }
    }

    /// <summary>
    /// A register of all the tracks within this 
    /// </summary>
    public List<ContentItem> AllTracks
    {
        get { return _tracks; }
    }

    /// <summary>
    /// The value that the ambience preset will be set to when initialized or when the reset button is preseed
    /// </summary>
    public float DefaultVolume
    {
        get { return _defaultVolume; }
    }
    public float Volume
    {
        get { return _currentVolume; }
    }
    
    /// <summary>
    /// Change the name of this preset
    /// </summary>
    /// <param name="name">The name to change too</param>
    public void SetName(string name)
    {
        _name = name;
    }
    /// <summary>
    /// Change the pack this preset is apart of
    /// </summary>
    /// <param name="pack"></param>
    public void SetPack(string pack)
    {
        _pack = pack;
    }
    /// <summary>
    /// Change the creator of this preset
    /// </summary>
    /// <param name="creator"></param>
    public void SetCreator(string creator)
    {
        _creator = creator;
    }
    /// <summary>
    /// After the preset is moved into its pack, tracks that pointed into the author's MyAssets
    /// point at the same files inside the pack folder; tracks of other packs keep their paths.
    /// </summary>
    public void UpdatePaths()
    {
        string packFolder = FilePathLocation.ReturnPackPath(_creator, _pack).Substring(FilePathLocation.dataPath.Length);
        foreach (ContentItem track in _tracks)
        {
            if (track.FilePath.StartsWith("MyAssets/")) track.SetFilePath(packFolder + track.FilePath.Substring("MyAssets/".Length));
        }
    }
    /// <summary>
    /// Set this preset to have a new image
    /// </summary>
    /// <param name="image"></param>
    public void SetAmbienceImage(ArkenImage image)
    {
        _image = image;
    }

    /// <summary>
    /// Sets the default volume for this amb preset
    /// </summary>
    /// <param name="volume">Default volume in float form, i.e. 100% = 1f, 50% = .5f</param>
    public void SetDefaultVolume(float volume)
    {
        _defaultVolume = volume;
    }
    /// <summary>
    /// Set the volume for this preset to play at
    /// </summary>
    /// <param name="volume">The desired volume in float form</param>
    public void SetVolume(float volume)
    {
        _currentVolume = volume;
        if(OnVolumeChanged != null)
        {
            OnVolumeChanged.Invoke();
        }
    }

    /// <summary>
    /// Sets the play state of this ambience preset for playing in the background
    /// </summary>
    /// <param name="playing"></param>
    public void SetPlaying(bool playing)
    {
        _playing = playing;
        UnityEngine.Debug.Log("Playing set: " + _playing);
        if (OnPlayChanged != null)
            OnPlayChanged.Invoke();
    }

    public bool Playing
    {
        get { return _playing; }
    }

    /// <summary>
    /// Add an amb track to this preset
    /// </summary>
    /// <param name="track">The track to be added</param>
    public void AddTrack(ContentItem track)
    {
        UnityEngine.Debug.Log("Adding track: " + track + " -- " + track.Content.GetType());
        ContentItem holder = track;
        // A raw audio file is wrapped in a new AmbienceTrack with default options, keeping the
        // audio's path; an item that already holds a track is added as it is.
        if (track.Content is ArkenAudioMeta)
        {
            holder = new ContentItem(track.FullFilePath, new AmbienceTrack(track.Content as ArkenAudioMeta), false);
        }
        _tracks.Add(holder);
        if (OnTrackAdded != null)
        {
            // Listeners get the wrapped holder, not the item passed in.
            OnTrackAdded(this, holder);
        }
    }

    public bool RemoveTrack(ContentItem track)
    {
        // Always reports true and always raises OnTrackRemoved, even when the track was not in the
        // list.
        _tracks.Remove(track);
        if(OnTrackRemoved != null)
        {
            OnTrackRemoved(this, track);
        }
        return true;
    }

    /// <summary>
    /// A readable description of the preset
    /// </summary>
    /// <returns></returns>
    public override string  ToString()
    {
        return String.Format("Amb preset: {0} - {1}, {2}", _name, _pack, _creator);
    }

    /// <summary>
    /// Presets compare equal by name, pack, creator and track count, so two different presets with
    /// the same values and number of tracks count as the same.
    /// </summary>
    public static bool operator ==(AmbiencePreset s1, AmbiencePreset s2)
    {
        if (Object.ReferenceEquals(s1, null))
            return Object.ReferenceEquals(s2, null);
        if (Object.ReferenceEquals(s2, null))
            return false;
        return s1._name == s2._name && s1._pack == s2._pack && s1._creator == s2._creator && s1._tracks.Count == s2._tracks.Count;
    }

    public static bool operator !=(AmbiencePreset s1, AmbiencePreset s2)
    {
        return !(s1 == s2);
    }

    public override bool Equals(object obj)
    {
        if (Object.ReferenceEquals(obj, null) || obj.GetType() != GetType())
            return false;
        return this == (AmbiencePreset)obj;
    }

    public override int GetHashCode()
    {
        // Built from the same fields as ==, so equal presets hash alike; adding or removing a
        // track changes the hash, so a preset used as a dictionary key must not change its track
        // count while stored.
        return (_name + _pack + _creator + _tracks.Count).GetHashCode();
    }

    /// <summary>
    /// Runs before field values are read in, so saved fields keep their stored values and only
    /// fields not in the stream keep these defaults.
    /// </summary>
    [System.Runtime.Serialization.OnDeserializing]
    void FixContent(System.Runtime.Serialization.StreamingContext context)
    {
        _currentVolume = 1f;
        _defaultVolume = 1f;
        _playing = true;
    }

    #endregion
}
