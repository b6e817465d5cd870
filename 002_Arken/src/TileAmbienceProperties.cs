/*
 * Stores one tile's ambient sound settings: whether it is on, which audio file, two radii, a
 * volume, a time window and play flags. Most setters store their value and then raise
 * OnAmbienceValuesChanged, and the path and active setters also raise OnAmbienceActiveChanged, so
 * listeners can react without polling. The events are marked not serialized, so saving these
 * settings does not save their subscribers.
 */
using UnityEngine;
using System;

[Serializable]
public class TileAmbienceProperties
{
    // Booleans
    bool _active;

    // Strings
    string _audioPath;

    // Floats
    float _radius;
    float _falloffRadius;
    float _volume;
    float _activeTimeMin;
    float _activeTimeMax;

    // Ambience events
    [field: NonSerialized] public event BoolEvent OnAmbienceActiveChanged;
    [field: NonSerialized] public event VoidEvent OnAmbienceValuesChanged;
    [field: NonSerialized] public event VoidEvent OnAmbienceCleared;
    [field: NonSerialized] public event BoolEvent OnShowAmbienceRadius;

    bool _playOnAllLevels;
    /// <summary>
    /// This is set by its initializer rather than by the constructor, so a new instance plays while
    /// hidden.
    /// </summary>
    bool _playWhenHidden = true;

    public TileAmbienceProperties()
    {
        _active = false;
        _audioPath = null;
        // The falloff default is twice the radius, which already meets the rule in
        // SetFalloffRadius that falloff is not below the radius.
        _radius = 12.799999f;
        _falloffRadius = 25.599998f;
        _volume = 1f;
        _activeTimeMin = 0f;
        _activeTimeMax = 1f;
        _playOnAllLevels = false;
    }

    /// <summary>
    /// Copies values only: this instance keeps its own subscribers and none of them are notified.
    /// </summary>
    public void CopyAmbienceProperties(TileAmbienceProperties other)
    {
        _active = other._active;
        _audioPath = other._audioPath;
        _radius = other._radius;
        _falloffRadius = other._falloffRadius;
        _volume = other._volume;
        _playWhenHidden = other._playWhenHidden;
        _activeTimeMin = other._activeTimeMin;
        _activeTimeMax = other._activeTimeMax;
        _playOnAllLevels = other._playOnAllLevels;
    }

    /// <summary>
    /// Maps an older preset type onto these fields, with its Locational flag becoming the active
    /// flag.
    /// </summary>
    public void CopyAmbienceValues(DrasavoTilePresetAmbiencePreset oldPreset)
    {
        _active = oldPreset.Locational;

        _audioPath = oldPreset.ContentPath;

        _radius = oldPreset.Radius;
        _falloffRadius = oldPreset.FalloffRadius;
        _volume = oldPreset.Volume;

        _playWhenHidden = oldPreset.PlayWhileHidden;

        _activeTimeMin = oldPreset.ActiveTimeMin;
        _activeTimeMax = oldPreset.ActiveTimeMax;

        // All-levels play is turned off on conversion, whatever this instance held before.
        _playOnAllLevels = false;
    }

    #region BOOLEANS
    public bool Active
    {
        get
        {
            // Needs both the flag and a path: active with a null path reads false here, while
            // ActiveUI still reads true for the toggle.
            return _active && _audioPath != null;
        }
    }

    public bool ActiveUI
    {
        get
        {
            return _active;
        }
    }

    public void SetActive(bool val)
    {
        _active = val;

        if (OnAmbienceActiveChanged != null)
            OnAmbienceActiveChanged.Invoke(_active);

        if (OnAmbienceValuesChanged != null)
            OnAmbienceValuesChanged();
    }
    #endregion

    #region STRINGS
    public string Path
    {
        get
        {
            return _audioPath;
        }
    }

    public void SetPath(string path)
    {
        _audioPath = path;

        // A null path clears the audio but raises no event, unlike the ContentItem overload, which
        // reports inactive.
        if (path != null)
        {
            // A path ending in .rwmeta is stored with the .rwamb extension instead.
            if (path.EndsWith(".rwmeta"))
            {
                _audioPath = Utilities.ReplaceExtension(_audioPath, ".rwamb");
            }

            if (OnAmbienceActiveChanged != null)
                OnAmbienceActiveChanged(_active);

            if (OnAmbienceValuesChanged != null)
                OnAmbienceValuesChanged();
        }
    }

    public void SetPath(ContentItem path)
    {
        // Listeners hear false before the path is cleared, and OnAmbienceValuesChanged is not
        // raised on this route.
        if (path == null)
        {
            if (OnAmbienceActiveChanged != null)
                OnAmbienceActiveChanged(false);

            _audioPath = null;
            return;
        }

        _audioPath = path.FilePath;

        if (path.FilePath.EndsWith(".rwmeta"))
        {
            _audioPath = Utilities.ReplaceExtension(_audioPath, ".rwamb");
        }

        if (OnAmbienceActiveChanged != null)
            OnAmbienceActiveChanged(_active);

        if (OnAmbienceValuesChanged != null)
            OnAmbienceValuesChanged();
    }
    #endregion

    #region FLOATS
    public float Radius
    {
        get
        {
            return _radius;
        }
    }

    public void SetRadius(float radius)
    {
        _radius = radius;

        if (OnAmbienceValuesChanged != null)
            OnAmbienceValuesChanged();
    }

    public float FalloffRadius
    {
        get
        {
            return _falloffRadius;
        }
    }

    public void SetFalloffRadius(float falloff)
    {
        _falloffRadius = falloff;
        // Falloff is raised to the current radius if it is smaller: radius 12.8 with falloff 5
        // stores 12.8. Only this setter applies the rule, and SetRadius stores its value as given.
        if (_falloffRadius < _radius)
            _falloffRadius = _radius;

        if (OnAmbienceValuesChanged != null)
            OnAmbienceValuesChanged();
    }

    public float Volume
    {
        get
        {
            return _volume;
        }
    }

    public void SetVolume(float volume)
    {
        _volume = volume;

        if (OnAmbienceValuesChanged != null)
            OnAmbienceValuesChanged();
    }

    public bool PlayWhileHidden
    {
        get
        {
            return _playWhenHidden;
        }
    }

    public void SetPlayWhileHidden(bool play)
    {
        _playWhenHidden = play;

        if (OnAmbienceValuesChanged != null)
            OnAmbienceValuesChanged();
    }

    public bool PlayOnAllLevels
    {
        get
        {
            return _playOnAllLevels;
        }
    }

    public void SetPlayOnAllLevels(bool play)
    {
        _playOnAllLevels = play;

        if (OnAmbienceValuesChanged != null)
            OnAmbienceValuesChanged();
    }

    public float ActiveTimeMin
    {
        get
        {
            return _activeTimeMin;
        }
    }

    /// <summary>
    /// Min and max are stored independently, and neither setter compares them.
    /// </summary>
    public void SetActiveTimeMin(float val)
    {
        _activeTimeMin = val;

        if (OnAmbienceValuesChanged != null)
            OnAmbienceValuesChanged();
    }

    public float ActiveTimeMax
    {
        get
        {
            return _activeTimeMax;
        }
    }

    public void SetActiveTimeMax(float val)
    {
        _activeTimeMax = val;

        if (OnAmbienceValuesChanged != null)
            OnAmbienceValuesChanged();
    }
    #endregion

    #region RADIUS SHOWING EVENTS
    public void ShowAmbienceRadius()
    {
        // These calls only tell listeners to show or hide the radius; no visibility state is kept
        // here.
        if (OnShowAmbienceRadius != null)
            OnShowAmbienceRadius.Invoke(true);
    }

    public void HideAmbienceRadius()
    {
        if (OnShowAmbienceRadius != null)
            OnShowAmbienceRadius.Invoke(false);
    }
    #endregion
}
