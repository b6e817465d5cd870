using System.Runtime.Serialization;
using System;
using System.Linq;
using System.Collections.Generic;
using UnityEngine;

[Serializable]
public class AmbienceTrack
{
    string _name; //Holds the name of the track

    string _pack; // the name of the pack of audio tracks this track belongs to
    string _creator; // Sometimes, the creator of the track can be specific [i.e. over music artists]

    int _noOfTimes; // How many times this track will play during the ambient tracks run
    int _timing; // The integer interval of the ambience timing in either seconds, minutes or hours

    UnitConversion.TimeUnit _timeUnit; // The time unit the time of this audio track will play

    /// <summary>
    /// Option name to value; "Reverb" holds only 1 as a marker, with the settings kept in
    /// _reverbOptions.
    /// </summary>
    Dictionary<string, float> _options; //A nice dictionary of all options

    ArkenReverbPreset _reverbOptions;

    [NonSerialized]
    bool _isSetToPlay; // Sets whether or not this track should play, above all other settings
    [NonSerialized]
    bool _generateVolumeData = false; // Unused as yet - processing prevents streaming volume data from a low latency output stream
    
    [field: NonSerialized]
    public event VoidEvent OnOptionChanged;
    [field: NonSerialized]
    public event StringEvent OnOptionAdded;
    [field: NonSerialized]
    public event StringEvent OnOptionRemoved;
    [field: NonSerialized]
    public event BoolEvent OnPlaying;
    [field: NonSerialized]
    public event BoolEvent OnIsSetToPlayChanged;
    [field: NonSerialized]
    public event FloatIntEvent OnCurrentVolumeSet;
    [field: NonSerialized]
    public event VoidEvent OnPlayDirectly;

    public AmbienceTrack(ArkenAudioMeta meta)
    {
        _name = meta.Name;
        _pack = meta.Pack;
        _creator = meta.Creator;

        _noOfTimes = 1;
        _timing = 0;
        _timeUnit = UnitConversion.TimeUnit.second;

        _options = new Dictionary<string, float>();
        // A new track always starts with a Volume option at the shared default.
        _options.Add("Volume", AmbiencePlayer.DefaultVarianceSettings["Volume"]);
    }

    public AmbienceTrack(AmbienceTrack other)
    {
        _name = other._name;
        _pack = other._pack;
        _creator = other._creator;
        _noOfTimes = other._noOfTimes;
        _timing = other._timing;
        _timeUnit = other._timeUnit;
        
        // Options are copied into a new dictionary so changes to one track do not reach the other.
        // Reverb settings and the play state are not copied.
        _options = new Dictionary<string, float>();

        foreach (string key in other._options.Keys)
        {
            _options.Add(key, other._options[key]);
        }
    }

    /// <summary>
    /// The name of this track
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
    /// The timing that this audiotrack will play in relation to the background music
    /// </summary>
    public int Timing
    {
        get { return _timing; }
    }

    /// <summary>
    /// How many times this track will play on each loop (the time it plays is from the end of the last play)
    /// </summary>
    public int NoOfTimes
    {
        get { return _noOfTimes; }
    }

    /// <summary>
    /// The unit which the ambience track will play within
    /// </summary>
    public UnitConversion.TimeUnit TimeUnit
    {
        get { return _timeUnit; }
    }

    /// <summary>
    /// Changes the name of this preset
    /// </summary>
    /// <param name="name">The name to be changed to</param>
    public void SetName(string name)
    {
        _name = name;
        Debug.Log("New name set: " + name);
    }
    /// <summary>
    /// Changes the pack that this preset belongs to
    /// </summary>
    /// <param name="pack">The name of the pack the preset should belong to</param>
    public void SetPack(string pack)
    {
        _pack = pack;
    }
    /// <summary>
    /// Changes the creator of this preset
    /// </summary>
    /// <param name="creator">THe name of the creator of this preset</param>
    public void SetCreator(string creator)
    {
        _creator = creator;
    }

    /// <summary>
    /// Sets the time unit the timing of this track is measured in
    /// </summary>
    /// <param name="unit"></param>
    public void SetTimeUnit(UnitConversion.TimeUnit unit)
    {
        _timeUnit = unit;
        OptionsChangedEvent();
    }

    /// <summary>
    /// Sets the interval at which this audio track will play
    /// </summary>
    /// <param name="timing"></param>
    public void SetTiming(int timing)
    {
        _timing = timing;
        OptionsChangedEvent();
    }

    /// <summary>
    /// Sets the number of times in between each timing (in the timing unit) that it will play
    /// </summary>
    /// <param name="noOfTimes"></param>
    public void SetNoOfTimes(int noOfTimes)
    {
        // Unlike the other setters this raises no change event.
        _noOfTimes = noOfTimes;
    }

    /// <summary>
    /// Adds an option for this disc, these options relate to audio processing, timing and reverb
    /// </summary>
    /// <param name="option">Either a key value pair of option string to effect amount float value (must be named as such) or a key value pair of string reverb to reverb preset</param>
    public void AddOption(System.Object option)
    {
        if (option is KeyValuePair<string, ArkenReverbPreset>)
        {
            if (((KeyValuePair<string, ArkenReverbPreset>)option).Key == "Reverb")
            {
                _reverbOptions = ((KeyValuePair<string, ArkenReverbPreset>)option).Value;
            }

            // The Reverb key is added even if the pair's key was not "Reverb", but then no reverb
            // preset is stored.
            if (!_options.ContainsKey("Reverb"))
            {
                _options.Add("Reverb", 1f);
                if (OnOptionAdded != null)
                    OnOptionAdded("Reverb");
            }
        }

        if(option is KeyValuePair<string, float>)
        {
            string key = ((KeyValuePair<string, float>)option).Key;
            float val = ((KeyValuePair<string, float>)option).Value;

            if (!_options.ContainsKey(key))
            {
                _options.Add(key, val);
                if (OnOptionAdded != null)
                    OnOptionAdded(key);
            }
            else
            {
                _options[key] = val;
                if (OnOptionChanged != null)
                    OnOptionChanged();
            }
        }

    }

    /// <summary>
    /// Removes an option from this disc - follows the protocol of add options in that it may remove either an option from type string (effect value) or options from reverb preset
    /// </summary>
    /// <param name="option">The option to be removed</param>
    public void RemoveOption(string option)
    {
        if (_options.Remove(option))
        {
            if (OnOptionChanged != null)
                OnOptionChanged();
            if (OnOptionRemoved != null)
                OnOptionRemoved(option);
            // Reverb settings are cleared only after listeners run, so handlers can still read
            // them.
            if (option == "Reverb")
                _reverbOptions = null;
        }
    }

    /// <summary>
    /// Sets the value for the track option provided that it exists
    /// </summary>
    /// <param name="option">The name of the option to change</param>
    /// <param name="value">The value to be assigned to that option</param>
    public void SetOptionValue(string option, float value)
    {
        if (!_options.ContainsKey(option))
        {
            // The option is passed as a plain string, which neither branch of AddOption accepts,
            // so nothing is added there; the key is created by the assignment below and
            // OnOptionAdded is not raised.
            AddOption(option);
        }
        _options[option] = value;
        OptionsChangedEvent();
    }

    /// <summary>
    /// Standard event invoker, used to inform other scripts that the options for this track has changed, and so they run either add, remove or update processes on the specified audio track
    /// </summary>
    private void OptionsChangedEvent()
    {
        if (OnOptionChanged != null)
            OnOptionChanged();
    }

    public ArkenReverbPreset Reverb
    {
        get { return _reverbOptions; }
    }

    public void SetReverb(ArkenReverbPreset preset)
    {
        _reverbOptions = preset;
    }

    /// <summary>
    /// A protected version of the list containing all options for external classes to evaluate [no extra [option] has been added]
    /// </summary>
    public List<string> AllOptions
    {
        get
        {
            // A copy of the keys, so callers cannot change the track's options through it.
            return new List<string>(_options.Keys);
        }
    }

    /// <summary>
    /// Allows classes that need to know a value to get it, whilst protecting the integrity of this track's values list
    /// </summary>
    /// <param name="option">The string key matching the option value desired</param>
    /// <param name="defaultValue">The default value that will return if the key is not found</param>
    /// <returns></returns>
    public float GetValueForOption(string option, float defaultValue)
    {
        float value;
        if (_options.TryGetValue(option, out value))
        {
            return value;
        }

        return defaultValue;
    }

    /// <summary>
    /// Called externally for this track being activated via play
    /// </summary>
    /// <param name="value">Should either be true or false</param>
    public void FirePlayingEvent(bool value)
    {
        if (OnPlaying != null)
            OnPlaying(value);
    }

    /// <summary>
    /// Sets the playing state for this AmbienceTrack [false prevents it from playing if it is scheduled to]
    /// </summary>
    /// <param name="value">Whether or not this track should animate</param>
    public void SetToPlay(bool value)
    {
        Debug.Log("Setting to play: " + value);
        _isSetToPlay = value;
        if (OnIsSetToPlayChanged != null)
        {
            OnIsSetToPlayChanged(value);
        }
    }

    /// <summary>
    /// Forcibly sets this track to play
    /// </summary>
    /// <param name="value">Whether to play the track and animate the button</param>
    public void SetToPlayDirectly(bool value)
    {
        Debug.Log("Track set to play: " + value);
        // Unlike SetToPlay, this raises OnPlayDirectly, not OnIsSetToPlayChanged.
        _isSetToPlay = value;
        if (OnPlayDirectly != null)
        {
            OnPlayDirectly();
        }
    }

    public bool IsSetToPlay
    {
        get { return _isSetToPlay; }
    }

    public void SendVolumeData(float volume, int channel)
    {
        if(OnCurrentVolumeSet != null)
        {
            OnCurrentVolumeSet(volume, channel);
        }
    }

    public void SetGenerateVolumeData(bool val)
    {
        _generateVolumeData = val;
    }

    public bool GenerateVolumeData
    {
        get { return _generateVolumeData; }
    }

    [OnDeserialized]
    public void ReverbCheck(StreamingContext context)
    {
        // A deserialized Dictionary is not filled until OnDeserialization is called; doing it here
        // lets the Reverb check below see its keys.
        _options.OnDeserialization(this);
        if (_options == null)
        {
            _options = new Dictionary<string, float>();
        }

        // A saved reverb preset without its marker key gets the key back, so the Reverb option row
        // still shows.
        if (!_options.ContainsKey("Reverb") && _reverbOptions != null)
        {
            _options.Add("Reverb", 1f);
        }
    }
}
