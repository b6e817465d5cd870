/*
 * Holds a named set of reverb parameters matching the properties of Unity's AudioReverbFilter, as
 * a serializable value that can be saved and carried in menu commands. One constructor fills fixed
 * default values; the other copies a filter's current values.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;

[System.Serializable]
public class DrasavoReverbPreset
{
    /// <summary>
    /// Read through Name; only the constructors set it.
    /// </summary>
    string _name;
    public float _dryLevel;
    public float _room;
    public float _roomHF;
    public float _roomLF;
    public float _decayTime;
    public float _decayHFRatio;
    public float _reflectionLevel;
    public float _reflectionDelay;
    public float _reverbLevel;
    public float _reverbDelay;
    public float _hfReference;
    public float _lfReference;
    public float _diffusion;
    public float _density;

    public DrasavoReverbPreset(string name)
    {
        _name = name;
        _dryLevel = 0;
        _room = 0;
        _roomHF = 0;
        _roomLF = 0;
        _decayTime = 3.53f;
        _decayHFRatio = 0.907f;
        _reflectionLevel = -10000;
        _reflectionDelay = 0;
        _reverbLevel = 0;
        _reverbDelay = 0.04f;
        _hfReference = 5000;
        _lfReference = 347;
        _diffusion = 100;
        _density = 100;
    }

    /// <summary>
    /// The floats are copied at construction, so later changes to the filter do not affect this
    /// object.
    /// </summary>
    public DrasavoReverbPreset(string name, AudioReverbFilter filter)
    {
        _name = name;
        _dryLevel = filter.dryLevel;
        _room = filter.room;
        _roomHF = filter.roomHF;
        _roomLF = filter.roomLF;
        _decayTime = filter.decayTime;
        _decayHFRatio = filter.decayHFRatio;
        _reflectionLevel = filter.reflectionsLevel;
        _reflectionDelay = filter.reflectionsDelay;
        _reverbLevel = filter.reverbLevel;
        _reverbDelay = filter.reverbDelay;
        _hfReference = filter.hfReference;
        _lfReference = filter.lfReference;
        _diffusion = filter.diffusion;
        _density = filter.density;
    }

    public string Name
    {
        get { return _name; }
    }
}
