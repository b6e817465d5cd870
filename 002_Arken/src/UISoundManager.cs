/*
 * Plays short interface sounds through one scene instance, which Awake stores for the static
 * PlaySound to use. Each sound gets a new AudioSource on this object, panned by screen position
 * and scaled by the configured UI volume. ManualUpdate, hooked to EverythingManager.OnUpdate,
 * destroys sources that have finished. Per-sound on/off flags live in activeAudio and are mirrored
 * to the config file under "UISound-" keys.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Audio;
using UnityEngine.UI;

public class UISoundManager : MonoBehaviour
{
    public enum SoundType
    {
        Click,
        Delete,
        Placement,
        Stretch,
        Dropdown,
        Slider,
        Hover,
        PingQ,
        PingA,
        Ping,
        Error,
        ExtendedScreenActivated,
        Tooltip,
        Rotate
    }

    private static UISoundManager instance;

    public List<AudioClip> clips;
    public List<AudioClip> stretchSounds;
    private List<AudioSource> allSources;

    public AudioMixerGroup uiMixer;


    /// <summary>
    /// Default per-sound switches, which Awake replaces with their saved config values. Ping, PingA
    /// and PingQ have no entry, so they always play and SoundActive reports false for them.
    /// </summary>
    private static Dictionary<string, bool> activeAudio = new Dictionary<string, bool>()
    {
        {"Click", false},
        {"Delete", false},
        {"Placement", false},
        {"Stretch", false},
        {"Dropdown", false},
        {"Slider", false},
        {"Hover", false},
        {"Error", true},
        {"ExtendedScreenActivated", true},
        {"Tooltip", false},
        {"Rotate", false}
    };

    public static float UIVolume;

    void Awake()
    {
        instance = this;
        allSources = new List<AudioSource>();
        
        // A UI volume still stored in PlayerPrefs is moved into the config file, then deleted so
        // the move happens only once.
        if (PlayerPrefs.HasKey("UIVolume"))
        {
            ConfigFileManager.SetConfigVariable("UIVolume", PlayerPrefs.GetFloat("UIVolume"));
            PlayerPrefs.DeleteKey("UIVolume");
        }

        // Keys are copied first so the loop below can assign dictionary values without changing
        // the collection it iterates.
        List<string> sounds = new List<string>();
        foreach (string s in activeAudio.Keys)
        {
            sounds.Add(s);
        }

        foreach (string s in sounds)
        {
            activeAudio[s] = ConfigFileManager.GetVariable<bool>("UISound-" + s, activeAudio[s]);
        }

        EverythingManager.OnUpdate += ManualUpdate;
    }

    /// <summary>
    /// Stores the volume in config, which PlaySFX reads, and also in the static UIVolume field.
    /// </summary>
    public static void SetVolume(float volume)
    {
        ConfigFileManager.SetConfigVariable("UIVolume", volume);
        UIVolume = volume;
    }

    
    public static void PlaySound(SoundType sound, float position, float pitch = 1f, float volume = 1f, bool ignoreUIVolume = false)
    {
        // With spatialisation on, a screen x position maps linearly to a stereo pan from -0.75 to
        // 0.75: x = 0 gives -0.75, x = Screen.width / 2 gives 0, and positions off either edge
        // clamp to the ends. With it off, sounds are centred.
        if (ConfigFileManager.GetVariable("SpacializeUIAudio", true))
        {
            position = -0.75f + Mathf.Clamp((position / (Screen.width)),0f,1f) * 1.5f;
        }
        else
        {
            position = 0;
        }
        instance.PlaySFX(sound, position, pitch, volume, ignoreUIVolume);
    }

    /// <summary>
    /// Names not in activeAudio are ignored, so no config entry is written for them.
    /// </summary>
    public static void SetSoundActive(string sound, bool active)
    {
        if(!activeAudio.ContainsKey(sound)){return;}
        activeAudio[sound] = active;
        ConfigFileManager.SetConfigVariable("UISound-" + sound, active);
    }

    public static bool SoundActive(string sound)
    {
        if(!activeAudio.ContainsKey(sound)){return false;}
        return activeAudio[sound];
    } 

    private void ManualUpdate()
    {
        // Finished sources are collected first and removed afterwards, since allSources cannot
        // change while it is being enumerated.
        List<AudioSource> toRemove = new List<AudioSource>();
        foreach (AudioSource a in allSources)
        {
            if (!a.isPlaying)
            {
                toRemove.Add(a);
            }
        }

        foreach (AudioSource a in toRemove)
        {
            allSources.Remove(a);
            Destroy(a);
        }

    }
    

    void PlaySFX(SoundType sound, float position, float pitch, float volume, bool ignoreUiVolume)
    {
        // Only a sound whose switch exists and is false is skipped.
        if (activeAudio.ContainsKey(sound.ToString()) && !activeAudio[sound.ToString()]) {return;}

        float finalVolume = (ignoreUiVolume) ? volume : ConfigFileManager.GetVariable("UIVolume", 1f) * volume;
        // A zero volume returns before any AudioSource is created.
        if (finalVolume == 0) {return;}

        AudioSource a = gameObject.AddComponent<AudioSource>();
        a.volume = finalVolume;
        a.panStereo = position;
        a.pitch = pitch;
        a.outputAudioMixerGroup = uiMixer;
        // The clips list must be ordered to match: 0 Click, 1 Delete, 2 Placement, 3 Dropdown, 4
        // Slider, 5 Hover, 6 Ping, 7 PingA, 8 PingQ, 9 Error, 10 ExtendedScreenActivated, 11
        // Tooltip.
        switch (sound)
        {
            case SoundType.Click:
                a.clip = clips[0];
                a.Play();
                break;
            
            case SoundType.Delete:

                a.clip = clips[1];
                a.Play();
                break;

            case SoundType.Placement:
                a.clip = clips[2];
                a.Play();
                break;

            case SoundType.Dropdown:
                a.clip = clips[3];
                a.Play();
                break;

            case SoundType.Slider:
                a.clip = clips[4];
                a.Play();
                break;

            case SoundType.Hover:
                a.clip = clips[5];
                a.Play();
                break;
            case SoundType.Ping:
                a.clip = clips[6];
                a.Play();
                break;
            case SoundType.PingA:
                a.clip = clips[7];
                a.Play();
                break;
            case SoundType.PingQ:
                a.clip = clips[8];
                a.Play();
                break;
            case SoundType.Error:
                a.clip = clips[9];
                a.Play();
                break;
            case SoundType.ExtendedScreenActivated:
                a.clip = clips[10];
                a.Play();
                break;
            case SoundType.Tooltip:
                a.clip = clips[11];
                a.Play();
                break;
            case SoundType.Stretch:
                // Stretch and Rotate both pick a random clip from stretchSounds; the integer
                // Random.Range excludes its upper bound, so the index stays in range.
                a.clip = stretchSounds[UnityEngine.Random.Range(0, stretchSounds.Count)];
                a.Play();
                break;
            case SoundType.Rotate:
                a.clip = stretchSounds[UnityEngine.Random.Range(0, stretchSounds.Count)];
                a.Play();
                break;
        }
        // Tracked so that ManualUpdate can destroy the source once it stops playing.
        allSources.Add(a);
    }
}
