/*
 * Static registry that turns active ambience presets into running AmbientSound objects.
 * _playingPresets maps each active preset's ContentItem to one sound per playable track. A removed
 * preset moves its sounds to _removedPresets, where ManualUpdate keeps updating them until all are
 * destroyed, and then detaches the preset's track handlers. Initialize must run first because it
 * creates the dictionaries and reads the config. An external caller drives ManualUpdate, which
 * also applies queued volume requests. Events let UI such as mixer rows follow additions, removals
 * and mix changes, and preset meta items are redirected to the ".rwamb" content at the same path.
 */
using System.Collections.Generic;
using UnityEngine;

public class AmbiencePlayer
{
    static Dictionary<ContentItem, List<AmbientSound>> _playingPresets;
    static Dictionary<ContentItem, List<AmbientSound>> _removedPresets;

    /// <summary>
    /// Named defaults for track parameters, each base value paired with a matching variance entry.
    /// </summary>
    static public Dictionary<string, float> DefaultVarianceSettings = new Dictionary<string, float>() { { "Timing", 1.0f },
        { "Timing Variance", 0.0f }, { "Volume", 0.5f }, { "Volume Variance", 0.0f },
        {"Panning", 0f }, {"Panning Variance", 0f },
        {"Pitch", 1.0f }, { "Pitch Variance", 0.0f },
        {"Reverb", 1.0f}
    };

    /// <summary>
    /// These three settings are overwritten from the config file in Initialize; the values here
    /// apply only until then.
    /// </summary>
    static public float _crossfadeTime = 2f;
    static public float _defaultAmbienceVolume = 0.5f;
    static public bool _ambienceFadesOutOnStop = false;

    public static event ContentItemEvent OnAmbienceAdded;
    public static event ContentItemEvent OnAmbienceRemoved;
    public static event VoidEvent OnAmbienceMixChanged;
    public static event VoidEvent OnHardStopAllAmbience;

    public static void Initialize()
    {
        _playingPresets = new Dictionary<ContentItem, List<AmbientSound>>();
        _removedPresets = new Dictionary<ContentItem, List<AmbientSound>>();
        _queuedVolumeChanges = new Dictionary<ContentItem, float>();

        // Each lookup supplies the same fallback as the field's initializer.
        _defaultAmbienceVolume = ConfigFileManager.GetVariable("DefaultAmbienceVolume", 0.5f);
        _crossfadeTime = ConfigFileManager.GetVariable("AmbienceCrossfadeTime", 2f);
        _ambienceFadesOutOnStop = ConfigFileManager.GetVariable("AmbienceStopbuttonFadesOut", false);

        // Both the dedicated hotkey and the general clear-audio hotkey remove every active
        // ambience.
        InputManager.OnHotkeyPressed += ProcessHotkey;
    }

    private static void ProcessHotkey(string hotkey)
    {
        if (hotkey == "Remove All Active Ambience" || hotkey == "Clear all audio")
            RemoveAllActiveAmbience();
    }

    public static void SetCrossfadeTime(float value) { _crossfadeTime = value; }

    public static float CrossfadeTime { get { return _crossfadeTime; } }

    /// <summary>
    /// Returns a new list of the active presets, so callers can keep it while presets are added or
    /// removed.
    /// </summary>
    public static List<ContentItem> ActiveAmbiences {
        get
        {
            List<ContentItem> ambience = new List<ContentItem>();

            foreach (ContentItem c in _playingPresets.Keys)
                ambience.Add(c);

            return ambience;
        }
    }

    /// <summary>
    /// Matches a playing preset by its own path or by that path with its extension replaced by
    /// ".rwmeta".
    /// </summary>
    public static bool ContainsAmbiencePresetFile(string path)
    {
        foreach(ContentItem c in _playingPresets.Keys)
        {
            if (c.FilePath == path || Utilities.ReplaceExtension(c.FilePath, ".rwmeta") == path)
                return true;
        }

        return false;
    }

    /// <summary>
    /// Meta files are swapped for the ".rwamb" content at the same path. A preset that is already
    /// playing is ignored, and adding one resets its volume to the configured default.
    /// </summary>
    /// <summary>
    /// Form the ambience menu calls; adding always makes the preset active, so forceActive needs no
    /// handling of its own.
    /// </summary>
    public static void AddActiveAmbience(ContentItem content, bool forceActive, bool fadein = true) => AddActiveAmbience(content, fadein);

    public static void AddActiveAmbience(ContentItem content, bool fadein = true)
    {
        //Check for the old preset and get the new one if true

        Debug.Log("Adding ambience to player: " + content);

        if (content == null)
            return;

        if(content.Content is DrasavoAmbiencePresetMeta)
        {
            AddActiveAmbience(DrasavoLibraryUpgrade.GetContentForRelativeFilePath(Utilities.ReplaceExtension(content.FilePath, ".rwamb")));
            return;
        }

        if (content == null)
            return;

        if(_playingPresets.ContainsKey(content))
        {
            Debug.Log("Preset exists already: " + content);
            return;
        }

        // The preset is registered before its sounds are built, so a repeated add hits the
        // ContainsKey check above and returns.
        _playingPresets.Add(content, new List<AmbientSound>());

        AmbiencePreset preset = content.Content as AmbiencePreset;

        Debug.Log("Number of SFX in ambience: " + preset.AllTracks.Count);

        preset.SetPlaying(true);

        // Every add resets the preset's default volume and current volume to the configured
        // default.
        preset.SetDefaultVolume(_defaultAmbienceVolume);
        preset.SetVolume(_defaultAmbienceVolume);

        // Removing the handlers before adding them leaves exactly one subscription, even when the
        // handlers are still attached from an earlier activation whose cleanup has not finished.
        preset.OnTrackAdded -= ExternalTrackAdded;
        preset.OnTrackRemoved -= TrackRemoved;
        preset.OnTrackAdded += ExternalTrackAdded;
        preset.OnTrackRemoved += TrackRemoved;

        //Clean up the previous presets
        if (_removedPresets.ContainsKey(content))
        {
            //Manually kill all ambience sounds 
            foreach(AmbientSound removeAmb in _removedPresets[content])
            {
                if(removeAmb != null)
                {
                    removeAmb.InstantStopAmbience();
                    GameObject.Destroy(removeAmb.gameObject);
                }
            }

            _removedPresets.Remove(content);
        }

        foreach (ContentItem c in preset.AllTracks)
        {
            // A track gets a sound only when its pack and creator match an installed pack, or when
            // both are empty; other tracks are skipped.
            if (DrasavoLibraryUpgrade.AllPacks().Contains(new DrasavoPackMeta(c.As<AmbienceTrack>().Pack, c.As<AmbienceTrack>().Creator)) || (c.As<AmbienceTrack>().Pack == "" && c.As<AmbienceTrack>().Creator == ""))
            {
                //Make the content go from editing to playing
                c.As<AmbienceTrack>().SetToPlay(true);

                //Make the variable track
                GameObject go = GameObject.Instantiate(GameObjectReference.instance.ambientSoundObject);

                AmbientSound ambientSound = go.GetComponent<AmbientSound>();
                ambientSound.Initialize(c, content);

                _playingPresets[content].Add(ambientSound);
            }
        }

        if (OnAmbienceAdded != null)
            OnAmbienceAdded(content);

        if (OnAmbienceMixChanged != null)
            OnAmbienceMixChanged();

        PromptManager.TempPrompt("Ambience added: " + preset.Name);
    }

    /// <summary>
    /// Moves every playing sound into _removedPresets, adding to any lists already there, and
    /// starts a new playing map. Then every removed preset gets an instant removal and an
    /// OnAmbienceRemoved event, including presets that were already fading out from an earlier
    /// removal.
    /// </summary>
    public static void RemoveAllActiveAmbience()
    {
        foreach (ContentItem c in _playingPresets.Keys)
        {
            if (!_removedPresets.ContainsKey(c))
                _removedPresets.Add(c, new List<AmbientSound>());

            foreach (AmbientSound sound in _playingPresets[c])
            {
                _removedPresets[c].Add(sound);
            }
        }

        _playingPresets = new Dictionary<ContentItem, List<AmbientSound>>();

        foreach (ContentItem c in _removedPresets.Keys)
        {
            foreach (AmbientSound sound in _removedPresets[c])
            {
                sound.RemoveAmbience(true);
            }

            if (OnAmbienceRemoved != null)
                OnAmbienceRemoved(c);
        }

        if (OnAmbienceMixChanged != null)
            OnAmbienceMixChanged();

        if (OnHardStopAllAmbience != null)
            OnHardStopAllAmbience();

        PromptManager.TempPrompt("All ambience removed");
    } 

    /// <summary>
    /// Does nothing for null input, for a preset that is not playing, or for one that is already
    /// being removed. Otherwise it moves the preset's sounds into _removedPresets so that
    /// ManualUpdate keeps updating them until they are gone.
    /// </summary>
    public static void RemoveActiveAmbience(ContentItem preset, bool instant = false)
    {
        Debug.Log("Removing active ambience: " + preset);

        if (preset == null)
            return;

        if (preset.Content == null)
            return;

        if (preset.Content is DrasavoAmbiencePresetMeta)
        {
            // The redirect always passes instant as false, whatever value the caller gave.
            RemoveActiveAmbience(DrasavoLibraryUpgrade.GetContentForRelativeFilePath(Utilities.ReplaceExtension(preset.FilePath, ".rwamb")), false);
            return;
        }

        if (preset == null)
            return;

        Debug.Log("Preset not null");

        if (!_playingPresets.ContainsKey(preset))
        {
            Debug.Log("Preset isn't playing!");
            return;
        }

        if(_removedPresets.ContainsKey(preset))
        {
            Debug.Log("Preset already being removed!");
            return;
        }

        _removedPresets.Add(preset, new List<AmbientSound>());

        foreach(AmbientSound ambSound in _playingPresets[preset])
        {
            ambSound.RemoveAmbience(instant);
            _removedPresets[preset].Add(ambSound);
        }

        _playingPresets.Remove(preset);

        if (OnAmbienceRemoved != null)
            OnAmbienceRemoved(preset);

        if (OnAmbienceMixChanged != null)
            OnAmbienceMixChanged();

        PromptManager.TempPrompt("Ambience removed: " + preset.As<AmbiencePreset>().Name);
    }

    /// <summary>
    /// Adds the preset when it is not active and removes it otherwise; in both directions meta
    /// items are redirected first.
    /// </summary>
    public static void ToggleActiveAmbience(ContentItem preset)
    {
        if(preset.Content is DrasavoAmbiencePresetMeta)
        {
            ToggleActiveAmbience(DrasavoLibraryUpgrade.GetContentForRelativeFilePath(Utilities.ReplaceExtension(preset.FilePath, ".rwamb")));
            return;
        }

        if (!_playingPresets.ContainsKey(preset))
            AddActiveAmbience(preset);
        else
            RemoveActiveAmbience(preset);
    }

    //===========Current preset details=============
    public static AmbientSound GetSoundObjectForPresetAndTrack(ContentItem preset, AmbienceTrack track)
    {
        if (!_playingPresets.ContainsKey(preset))
            return null;

        foreach(AmbientSound amb in _playingPresets[preset])
        {
            // Tracks are matched by reference against each sound's track content.
            if (amb.MyTrack.As<AmbienceTrack>() == track)
                return amb;
        }
        return null;
    }

    /// <summary>
    /// Gives a track added to an active preset its own sound. The ContentItem key is found by
    /// scanning, and the call does nothing when the preset is not active.
    /// </summary>
    static void ExternalTrackAdded(AmbiencePreset p, ContentItem item)
    {
        ContentItem i = GetContentItemForPlayingPreset(p);

        if (i == null)
            return;

        if (!_playingPresets.ContainsKey(i))
            _playingPresets.Add(i, new List<AmbientSound>());

        ((AmbienceTrack)item.Content).SetToPlay(false);

        //Make the variable track
        GameObject go = GameObject.Instantiate(GameObjectReference.instance.ambientSoundObject);
        AmbientSound ambientSound = go.GetComponent<AmbientSound>();
        
        ambientSound.Initialize(item, i);

        _playingPresets[i].Add(ambientSound);
    }

    /// <summary>
    /// Instantly removes the first sound whose track is this item, and takes it out of the playing
    /// list so it is not added to the removal list.
    /// </summary>
    static void TrackRemoved(AmbiencePreset p, ContentItem item)
    {
        ContentItem i = GetContentItemForPlayingPreset(p);

        if (i == null)
            return;

        ((AmbienceTrack)item.Content).SetToPlay(false);

        if (!_playingPresets.ContainsKey(i))
            return;

        AmbientSound amb = null;

        foreach (AmbientSound sound in _playingPresets[i])
        {
            if (sound.MyTrack == item)
            {
                amb = sound;
                break;
            }
        }

        if (amb != null)
        {
            _playingPresets[i].Remove(amb);
            amb.RemoveAmbience(true);
        }
    }

    /// <summary>
    /// Linear scan over the active presets. Returns null when the preset is not active.
    /// </summary>
    static ContentItem GetContentItemForPlayingPreset(AmbiencePreset p)
    {
        foreach (ContentItem c in _playingPresets.Keys)
        {
            if ((AmbiencePreset)c.Content == p)
                return c;
        }

        return null;
    }

    /// <summary>
    /// Does nothing unless the item is active, and it leaves the preset's Playing flag unchanged,
    /// unlike PlayAllAmbience.
    /// </summary>
    public static void PlayAmbience(ContentItem item)
    {
        if (_playingPresets.ContainsKey(item))
        {
            foreach (AmbientSound s in _playingPresets[item])
                s.PlayAmbience();
        }
    }

    public static void PlayAllAmbience()
    {
        foreach (ContentItem c in _playingPresets.Keys)
        {
            c.As<AmbiencePreset>().SetPlaying(true);
            foreach (AmbientSound s in _playingPresets[c])
            {
                s.PlayAmbience();
            }
        }
    }

    /// <summary>
    /// Always stops at once, whatever _ambienceFadesOutOnStop says, unlike StopAllAmbience.
    /// </summary>
    public static void StopAmbience(ContentItem item)
    {
        if (_playingPresets.ContainsKey(item))
        {
            foreach (AmbientSound s in _playingPresets[item])
                s.InstantStopAmbience();
        }
    }

    public static void StopAllAmbience()
    {
        foreach (ContentItem c in _playingPresets.Keys)
        {
            c.As<AmbiencePreset>().SetPlaying(false);
            

            foreach (AmbientSound s in _playingPresets[c])
            {
                if (_ambienceFadesOutOnStop)
                    s.StopAmbience();
                else
                    s.InstantStopAmbience();
            }
        }
    }

    /// <summary>
    /// Volume requests collected between ManualUpdate calls, one per preset.
    /// </summary>
    static Dictionary<ContentItem, float> _queuedVolumeChanges;

    /// <summary>
    /// The highest request since the last update wins. A new entry starts at 0, so requests of 0.3,
    /// 0.7 and 0.4 leave 0.7, and a single negative request leaves 0.
    /// </summary>
    public static void SetQueuedVolume(ContentItem item, float volume)
    {
        if (item == null)
            return;

        if (!_queuedVolumeChanges.ContainsKey(item))
            _queuedVolumeChanges.Add(item, 0f);

        if (volume > _queuedVolumeChanges[item])
            _queuedVolumeChanges[item] = volume;

    }

    /// <summary>
    /// Queued volumes are applied only to presets that are still playing. The whole queue is then
    /// discarded, so requests for inactive presets are lost.
    /// </summary>
    public static void ManualUpdate()
    {
        if (_playingPresets == null)
            _playingPresets = new Dictionary<ContentItem, List<AmbientSound>>();

        List<ContentItem> itemsToRemove = new List<ContentItem>();

        foreach (ContentItem c in _playingPresets.Keys)
        {
            if (_queuedVolumeChanges.ContainsKey(c))
                c.As<AmbiencePreset>().SetVolume(_queuedVolumeChanges[c]);

            foreach (AmbientSound s in _playingPresets[c])
            {
                // Skips sounds whose objects have already been destroyed.
                if (s != null && s.gameObject != null)
                {
                    s.ManualUpdate();
                }
                    
            }

        }

        _queuedVolumeChanges = new Dictionary<ContentItem, float>();

        foreach (ContentItem c in _removedPresets.Keys)
        {
            foreach (AmbientSound s in _removedPresets[c])
            {
                // A preset goes on the cleanup list once all of its sounds have been destroyed.
                if (s != null)
                    s.ManualUpdate2();
            }

            // TrueForAll returns true for an empty list, so a removed preset with no sounds is
            // cleaned up on the next update.
            if (_removedPresets[c].TrueForAll(x => x == null))
            {
                itemsToRemove.Add(c);
            }
        }

        // Entries are removed after the loop because a Dictionary cannot be changed while it is
        // being enumerated.
        foreach (ContentItem c in itemsToRemove)
        {
            AmbiencePreset preset = c.Content as AmbiencePreset;

            // The track handlers stay attached until this point, not until RemoveActiveAmbience,
            // so cleanup is where they are finally detached.
            preset.OnTrackAdded -= ExternalTrackAdded;
            preset.OnTrackRemoved -= TrackRemoved;

            _removedPresets.Remove(c);
        }
    }
}
