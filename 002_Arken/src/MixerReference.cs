/*
 * Controls master, music, ambience and SFX levels on an AudioMixer, driven by hotkey strings or by
 * direct calls. A relative change reads the stored linear level (0 to 1) from the config, adds the
 * step and clamps the result. It then writes the level to the mixer as decibels and saves it back
 * to the config. Muting only sets the group to LinearToDecibel(0), which is -144 dB, and leaves
 * the config alone, so unmuting restores the saved level. The mute events pass true or false to
 * listeners, and a master change raises OnUpdateMasterMixer.
 */
using UnityEngine;
using UnityEngine.Audio;
using UnityEngine.Networking;

public class MixerReference : MonoBehaviour
{
    /// <summary>
    /// Set in Awake, so the most recently woken instance is the one other code reaches.
    /// </summary>
    public static MixerReference instance;
	// Mixer controller component.
	public AudioMixer mixer = null;

    public static event BoolEvent OnMusicMuted;
    public static event BoolEvent OnAmbienceMuted;
    public static event BoolEvent OnSFXMuted;
    public static event VoidEvent OnUpdateMasterMixer;

    void Awake()
    {
        instance = this;
        InputManager.OnHotkeyPressed += ProcessHotkey;
    }

    /// <summary>
    /// Hotkey names must match these strings exactly; any other string is ignored. A "10" step
    /// moves the linear level by 0.1 and a "1" step by 0.01.
    /// </summary>
    private void ProcessHotkey(string hotkey) {
        switch (hotkey) {
            case "Master volume -1":
                SetMasterVolumeRelative(-0.01f);
                break;
            case "Master volume -10":
                SetMasterVolumeRelative(-0.1f);

                break;
            case "Master volume +10":
                SetMasterVolumeRelative(0.1f);

                break;
            case "Master volume +1":
                SetMasterVolumeRelative(0.01f);
                break;
            case "Mute all audio":
                MuteAllAudio();
                break;
            case "Unmute all audio":
                UnmuteAllAudio();   
                break;
            case "Unmute music":
                UnmuteMusic();
                break;
            case "Mute music":
                MuteMusic();
                break;
            case "Music volume +10":
                SetMusicVolumeRelative(0.1f);

                break;
            case "Music volume -10":
                SetMusicVolumeRelative(-0.1f);

                break;
            case "Music volume +1":
                SetMusicVolumeRelative(0.01f);

                break;
            case "Music volume -1":
                SetMusicVolumeRelative(-0.01f);
                break;
            case "Mute all ambience":
                MuteAmbience();
                break;
            case "Unmute all ambience":
                UnmuteAmbience();
                break;
            case "Ambience volume +10":
                SetAmbientVolumeRelative(0.1f);
                break;
            case "Ambience volume -10":
                SetAmbientVolumeRelative(-0.1f);

                break;
            case "Ambience volume +1":
                SetAmbientVolumeRelative(0.01f);

                break;
            case "Ambience volume -1":
                SetAmbientVolumeRelative(-0.01f);
                break;
            case "Mute SFX":
                MuteSFX();
                break;
            case "Unmute SFX":
                UnmuteSFX();
                break;
            case "SFX volume +10":
                SetSFXVolumeRelative(0.1f);

                break;
            case "SFX volume -10":
                SetSFXVolumeRelative(-0.1f);

                break;
            case "SFX volume +1":
                SetSFXVolumeRelative(0.01f);

                break;
            case "SFX volume -1":
                SetSFXVolumeRelative(-0.01f);
                break;

        }
    }

    /// <summary>
    /// Mutes the three groups one at a time, so each raises its own mute event; the master level is
    /// left unchanged.
    /// </summary>
    public void MuteAllAudio() {
        MuteMusic();
        MuteAmbience();
        MuteSFX();
    }
    public void UnmuteAllAudio() {
        UnmuteMusic();
        UnmuteAmbience();
        UnmuteSFX();   
    }

    public void SetMasterVolumeRelative(float val) {
        float curVol = ConfigFileManager.GetVariable("MasterVolume", 1.0f);
        // Example: a stored 0.95 plus 0.1 clamps to 1.0, which is 0 dB on the mixer; a stored 0.05
        // minus 0.1 clamps to 0, which is -144 dB.
        curVol = Mathf.Clamp(curVol+val, 0f, 1f);

        // "MasterVolume" must match a parameter exposed on the mixer; the other groups use
        // "SongVolume", "AmbientVolume" and "SFXVolume".
        mixer.SetFloat("MasterVolume", MathUtilities.LinearToDecibel(curVol));
        ConfigFileManager.SetConfigVariable("MasterVolume", curVol);

        // Only master changes raise this event; the per-group relative setters raise nothing.
        if (OnUpdateMasterMixer != null) {
            OnUpdateMasterMixer();
        };
		
	}
    /// <summary>
    /// Sets the volume of the background music in a mixer using Unity's audio manager
    /// All UI is on the mixer, but when we play/stop the music, it WAS on the mixer,
    /// but was causing an issue because the editor mixer is not saved
    /// </summary>
    public void MuteMusic() {
        // The saved music level is not changed, so UnmuteMusic can restore it.
        mixer.SetFloat("SongVolume", MathUtilities.LinearToDecibel(0f));
        if (OnMusicMuted!= null)
            OnMusicMuted(true);
    }
    public void UnmuteMusic() {
        // With no saved value, the default of 1 gives 0 dB.
        mixer.SetFloat("SongVolume", MathUtilities.LinearToDecibel(ConfigFileManager.GetVariable("SoundscapeSongVolume", 1f)));
        if (OnMusicMuted!= null)
            OnMusicMuted(false);
    }

    /// <summary>
    /// The new level is written to the mixer even while music is muted, so it becomes audible again
    /// without OnMusicMuted(false) being raised.
    /// </summary>
    public void SetMusicVolumeRelative(float val) {
        float curVol = ConfigFileManager.GetVariable("SoundscapeSongVolume", 1.0f);
        curVol = Mathf.Clamp(curVol+val, 0f, 1f);

        mixer.SetFloat("SongVolume", MathUtilities.LinearToDecibel(curVol));
        ConfigFileManager.SetConfigVariable("SoundscapeSongVolume", curVol);

    }


    public void MuteAmbience() {
        // Same pattern as MuteMusic: -144 dB on the mixer and the saved "SoundscapeAmbientVolume"
        // left as it was.
        mixer.SetFloat("AmbientVolume", MathUtilities.LinearToDecibel(0f));
        if (OnAmbienceMuted!= null)
            OnAmbienceMuted(true);
    }

    public void UnmuteAmbience() {
        mixer.SetFloat("AmbientVolume", MathUtilities.LinearToDecibel(ConfigFileManager.GetVariable("SoundscapeAmbientVolume", 1f)));
        if (OnAmbienceMuted!= null)
            OnAmbienceMuted(false);
    }


    /// <summary>
    /// Writes to the mixer even when ambience is muted, which makes it audible again.
    /// </summary>
    public void SetAmbientVolumeRelative(float val) {
        float curVol = ConfigFileManager.GetVariable("SoundscapeAmbientVolume", 1.0f);
        curVol = Mathf.Clamp(curVol+val, 0f, 1f);

        mixer.SetFloat("AmbientVolume", MathUtilities.LinearToDecibel(curVol));
        ConfigFileManager.SetConfigVariable("SoundscapeAmbientVolume", curVol);
    }

    public void MuteSFX() {
        // Mutes SFX the same way, leaving "SoundscapeSFXVolume" in the config for UnmuteSFX to
        // restore.
        mixer.SetFloat("SFXVolume", MathUtilities.LinearToDecibel(0f));
        if (OnSFXMuted!= null)
            OnSFXMuted(true);
    }

    public void UnmuteSFX() {
        mixer.SetFloat("SFXVolume", MathUtilities.LinearToDecibel(ConfigFileManager.GetVariable("SoundscapeSFXVolume", 1f)));
        if (OnSFXMuted!= null)
            OnSFXMuted(false);

    }

    /// <summary>
    /// Works like the other relative setters, clamping the result to 0 to 1 before saving it to
    /// "SoundscapeSFXVolume".
    /// </summary>
    public void SetSFXVolumeRelative(float val) {
        float curVol = ConfigFileManager.GetVariable("SoundscapeSFXVolume", 1.0f);
        curVol = Mathf.Clamp(curVol+val, 0f, 1f);

        mixer.SetFloat("SFXVolume", MathUtilities.LinearToDecibel(curVol));
        ConfigFileManager.SetConfigVariable("SoundscapeSFXVolume", curVol);
    }


}
