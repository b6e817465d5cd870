/*
 * Holds the playback settings of a video element on top of the shared preset data: sound, volume,
 * looping, speed, start delay and whether it is destroyed after one play. Constructors from map
 * tiles, upgrades and catalogue data start from fixed defaults. The preset copy constructor and
 * CopyValuesFromOtherPreset instead take the values from a DrasavoTilePresetVideo source. Most
 * setters raise OnVideoValuesChanged; RestartVideo raises OnVideoReset and changes no field.
 */
using System;

[System.Serializable]
public class ArkenTilePresetVideo : DrasavoTilePresetBase
{
    /// <summary>
    /// Both events are excluded from serialization, so subscribers are lost on load and every raise
    /// goes through ?.Invoke.
    /// </summary>
    [field: System.NonSerialized]
    public event VoidEvent OnVideoValuesChanged;
    [field: System.NonSerialized]
    public event VoidEvent OnVideoReset;

    #region Video Properties
    private bool _soundEnabled;
    private bool _videoPlaying = true;
    private float _volume;
    private bool _loop = true;
    private float _speed;

    private bool _destroyAfterOnePlay;

    private bool _delay;
    private float _delayTime;
    private float _delayVariance;
    private bool _deactivateOnDelay;
    #endregion

    /// <summary>
    /// Every constructor that sets a category forces Video, whatever the base constructor set.
    /// </summary>
    public ArkenTilePresetVideo(DrasavoMapTileBase tile) : base(tile) {
        _category = DrasavoTileUpgrade.TileCategory.Video;
        _soundEnabled = false;
        _volume = 1;
        _speed = 1;
        _videoPlaying = true;
        _delay = false;
        _delayTime = 0;
        _delayVariance = 0;
        _deactivateOnDelay = false;
        _destroyAfterOnePlay = false;
        _loop = true;
    }

    /// <summary>
    /// _loop is set true before the type test so non-video sources loop too; for them the delay and
    /// destroy flags keep their zero defaults, while a DrasavoTilePresetVideo source supplies all
    /// ten playback values.
    /// </summary>
    public ArkenTilePresetVideo(DrasavoTilePresetBase tile, bool copySortOrder = false) : base(tile, copySortOrder)
    {
        _category = DrasavoTileUpgrade.TileCategory.Video;
        _loop = true;
        if (tile is DrasavoTilePresetVideo)
        {
            DrasavoTilePresetVideo a = tile as DrasavoTilePresetVideo;
            _soundEnabled = a._soundEnabled;
            _loop = a._loop;
            _volume = a._volume;
            _videoPlaying = a.VideoPlaying;
            _speed = a._speed;
            _delay = a._delay;
            _delayTime = a._delayTime;
            _delayVariance = a._delayVariance;
            _deactivateOnDelay = a._deactivateOnDelay;
            _destroyAfterOnePlay = a._destroyAfterOnePlay;
        }
        else
        {
            _soundEnabled = false;
            _volume = 1;
            _videoPlaying = true;
            _speed = 1;
        }
    }
    /// <summary>
    /// Unlike the other default constructors, _videoPlaying is not assigned here and keeps its
    /// field initializer value true.
    /// </summary>
    public ArkenTilePresetVideo(DrasavoTileUpgrade tile) : base(tile) {
        _category = DrasavoTileUpgrade.TileCategory.Video;
        _soundEnabled = false;
        _volume = 1;
        _loop = true;
        _speed = 1;
        _delay = false;
        _delayTime = 0;
        _delayVariance = 0;
        _deactivateOnDelay = false;
        _destroyAfterOnePlay = false;
    }
    public ArkenTilePresetVideo(DrasavoTileMeta meta) : base(meta) {
        _category = DrasavoTileUpgrade.TileCategory.Video;
        _soundEnabled = false;
        _volume = 1;
        _videoPlaying = true;
        _loop = true;
        _speed = 1;
        _delay = false;
        _delayTime = 0;
        _delayVariance = 0;
        _deactivateOnDelay = false;
        _destroyAfterOnePlay = false;
    }

    /// <summary>
    /// Base values are copied first; the video fields change only when other is a
    /// DrasavoTilePresetVideo, and no event is raised, so listeners are not told of the copy.
    /// </summary>
    public override void CopyValuesFromOtherPreset(DrasavoTilePresetBase other, bool copyBaseTile, bool copySortOrder)
    {
        DrasavoTilePresetVideo t = other as DrasavoTilePresetVideo;
        base.CopyValuesFromOtherPreset(other, copyBaseTile, copySortOrder);
        if (t == null) return;

        _soundEnabled = t._soundEnabled;
        _volume = t._volume;
        _videoPlaying = t._videoPlaying;
        _loop = t._loop;
        _speed = t._speed;
        _delay = t._delay;
        _delayTime = t._delayTime;
        _delayVariance = t._delayVariance;
        _deactivateOnDelay = t._deactivateOnDelay;
        _destroyAfterOnePlay = t._destroyAfterOnePlay;
    }

    public ArkenTilePresetVideo(PresetTile legacy) : base(legacy)
    {
        SetDefaultParameters();
    }
    /// <summary>
    /// Only sound and volume are set; _videoPlaying and _loop keep their initializer value true,
    /// and the category stays as the base constructor left it.
    /// </summary>
    public ArkenTilePresetVideo(DrasavoMapVideoTile legacy) : base(legacy)
    {
        _soundEnabled = false;
        _volume = 1;
    }

    #region Getters and Setters
    public bool SoundEnabled { get { return _soundEnabled; } }
    public void SetSoundEnabled(bool value) {
        _soundEnabled = value;
        VideoValuesChanged();
    }

    public bool VideoPlaying { get { return _videoPlaying; } }
    public void SetVideoPlaying(bool value) {
        _videoPlaying = value;
        VideoValuesChanged();
        UnityEngine.Debug.Log("Video playing changed: " + value);
    }

    public float Volume { get { return _volume; } }
    public void SetVolume(float value) {
        _volume = value;
        VideoValuesChanged();
    }

    public bool Loop { get { return _loop; } }
    public void SetVideoLoop(bool value) {
        _loop = value;
        VideoValuesChanged();
    }

    public float PlaySpeed { get { return _speed; } }
    public void SetPlaySpeed(float val)
    {
        _speed = val;
        VideoValuesChanged();
    }

    /// <summary>
    /// Raises OnVideoReset without changing any stored value.
    /// </summary>
    public void RestartVideo()
    {
        OnVideoReset?.Invoke();
    }

    /// <summary>
    /// Unlike the other setters, this one raises no event.
    /// </summary>
    public void SetDestroyAfterOnePlay(bool val)
    {
        _destroyAfterOnePlay = val;
    }
    public bool DestroyAfterOnePlay { get { return _destroyAfterOnePlay; } }

    /// <summary>
    /// Shared by the setters so that each change raises OnVideoValuesChanged once.
    /// </summary>
    private void VideoValuesChanged()
    {
        OnVideoValuesChanged?.Invoke();
    }

    public bool Delay { get{ return _delay; } }
    public void SetDelay(bool val)
    {
        _delay = val;
        VideoValuesChanged();
    }
    public float DelayTime { get { return _delayTime; } }
    public void SetDelayTime(float val)
    {
        _delayTime = val;
        VideoValuesChanged();
    }
    public float DelayVariance { get { return _delayVariance; } }
    public void SetDelayVariance(float val)
    {
        _delayVariance = val;
        VideoValuesChanged();
    }
    public bool DeactivateOnDelay { get { return _deactivateOnDelay; } }
    public void SetDeactivateOnDelay(bool val)
    {
        _deactivateOnDelay = val;
        VideoValuesChanged();
    }
    #endregion

    #region Comparison
    /// <summary>
    /// Compares the same eleven identity and layout fields as the other preset types; none of the
    /// playback settings take part, so two presets differing only in volume or delay are equal.
    /// </summary>
    public static bool operator ==(DrasavoTilePresetVideo s1, DrasavoTilePresetVideo s2)
    {
        if ((object)s1 == null)
        {
            return (object)s2 == null;
        }
        else if ((object)s2 == null)
        {
            return false;
        }

        return (s1._name == s2._name &&
            s1._tileName == s2._tileName &&
            s1._tilePack == s2._tilePack &&
            s1._tileCreator == s2._tileCreator &&
            s1._tilePath == s2._tilePath &&
            s1._tileType == s2._tileType &&
            s1._category == s2._category &&
            s1._sortingOrder == s2._sortingOrder &&
            s1._position == s2._position &&
            s1._mapLevel == s2._mapLevel &&
                s1._defaultPlacementType == s2._defaultPlacementType);
    }

    public static bool operator !=(DrasavoTilePresetVideo s1, DrasavoTilePresetVideo s2)
    {
        return !(s1 == s2);
    }

    /// <summary>
    /// An object of exactly DrasavoTilePresetBase is compared through == on that type; any other
    /// type except this preset's own returns false.
    /// </summary>
    public override bool Equals(object obj)
    {
        if (obj.GetType() != GetType() && obj.GetType() != typeof(DrasavoTilePresetBase))
            return false;
        if (obj.GetType() == typeof(DrasavoTilePresetBase))
            return (DrasavoTilePresetBase)this == (DrasavoTilePresetBase)obj;
        return this == (DrasavoTilePresetVideo)obj;
    }
    #endregion

    #region Deserialization
    /// <summary>
    /// OnDeserializing runs before stored fields are written, so these values survive only for
    /// fields the saved data does not carry; a stored _videoPlaying overwrites the true set here,
    /// and a speed still zero at this point becomes 1.
    /// </summary>
    [System.Runtime.Serialization.OnDeserializing]
    public void SetDefaultValues(System.Runtime.Serialization.StreamingContext context)
    {
        _videoPlaying = true;
        if(_speed == 0)
        {
            _speed = 1;
        }
    }
    #endregion
}
