/*
 * Binds one audio mixer volume to a UI slider and keeps it saved and in step with other sliders.
 * Start loads the saved level, hooks an optional mute button, joins a static event that every
 * instance listens to, and applies the level. SetMixerValue writes the mixer, raises the instance
 * and static events, and saves the value. Each slider's VolumeChanged then copies any broadcast
 * value meant for its own mixer name.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Audio;
using TMPro;
using UnityEngine.EventSystems;

public class MusicMasterSlider : MonoBehaviour, IPointerClickHandler
{
    public AudioMixer m;
    /// <summary>
    /// Used twice: as the exposed mixer parameter name in SetFloat and as the config key suffix,
    /// e.g. "MasterVolume" is saved under "SoundscapeMasterVolume".
    /// </summary>
    public string mixer;
    /// <summary>
    /// Static, so one invocation reaches every slider instance; each one filters by mixer name in
    /// VolumeChanged.
    /// </summary>
    private static event StringFloatEvent OnVolumeChangedInternal;
    public event FloatEvent OnVolumeChanged;

    private DrasavoUIImage volumeButton;

    private float preMuteValue;
    private bool muted;

    public static event StringEvent OnVolumeGroupChanged;

    void Start()
    {
        muted = false;
        this.GetComponent<Slider>().value = ConfigFileManager.GetVariable("Soundscape" + mixer, 1f);

        // The mute button child is optional; without it volumeButton stays null and
        // SetVolumeButtonImage skips it.
        if (this.transform.Find("VolumeButton") != null)
        {
            volumeButton = this.transform.Find("VolumeButton").GetComponent<DrasavoUIImage>();
            volumeButton.GetComponent<DrasavoImageButton>().onClick.AddListener(ToggleMute);
        }

        SetVolumeButtonImage();

        OnVolumeChangedInternal += VolumeChanged;
        SetMixerValue(GetComponent<Slider>().value);

        if(mixer == "MasterVolume")
        {
            MixerReference.OnUpdateMasterMixer += MasterVolumeRefresh;
        }
    }

    private void OnEnable()
    {
        this.GetComponent<Slider>().value = ConfigFileManager.GetVariable("Soundscape" + mixer, 1f);
    }

    private void SetVolumeButtonImage()
    {
        if (volumeButton != null)
        {
            volumeButton.sprite = (GetComponent<Slider>().value == 0) ? SpriteReference.instance.volumeOffSprite : SpriteReference.instance.volumeOnSprite;
        }
    }

    private void SetVolumeButtonImageFromEvent(bool muted)
    {
        volumeButton.sprite = (muted) ? SpriteReference.instance.volumeOffSprite : SpriteReference.instance.volumeOnSprite;
    }

    public void SetMixerValue(float value)
    {
        m.SetFloat(mixer, MathUtilities.LinearToDecibel(value));

        // Any nonzero level clears the mute flag, so the next ToggleMute mutes again instead of
        // restoring preMuteValue.
        if(value != 0)
        {
            muted = false;
        }

        if(OnVolumeChanged != null)
        {
            OnVolumeChanged(value);
        }

        if(OnVolumeChangedInternal != null)
        {
            // Other sliders for the same mixer copy the value; this slider's own handler sees an
            // equal value and only refreshes the icon.
            OnVolumeChangedInternal(mixer, value);
        }

        if(OnVolumeGroupChanged != null)
        {
            OnVolumeGroupChanged.Invoke(mixer);
        }

        ConfigFileManager.SetConfigVariable("Soundscape" + mixer, value);
    }

    private void VolumeChanged(string mix, float value)
    {
        if (mix == mixer)
        {
            if (value != GetComponent<Slider>().value)
            {
                GetComponent<Slider>().value = value;
            }
            
            SetVolumeButtonImage();
        }
    }

    private void MasterVolumeRefresh()
    {
        TriggerInternalEvent("MasterVolume", ConfigFileManager.GetVariable("MasterVolume", 1f));
    }

    public static void TriggerInternalEvent(string mix, float value)
    {
        if (OnVolumeChangedInternal != null)
        {
            OnVolumeChangedInternal(mix, value);
        }
    }

    /// <summary>
    /// Only moves the slider; mixer writes, events and saving happen where SetMixerValue is called.
    /// Example: at 0.6, muting stores 0.6 and sets 0, and unmuting sets 0.6 back.
    /// </summary>
    public void ToggleMute()
    {
        muted = !muted;
        if (muted)
        {
            preMuteValue = GetComponent<Slider>().value;
            GetComponent<Slider>().value = 0;
        }
        else
        {
            GetComponent<Slider>().value = preMuteValue;
        }
    }

    public void OnPointerClick(PointerEventData eventData)
    {
        if(eventData.button == PointerEventData.InputButton.Right)
        {
            RightClickMenu2 menu = UIUtilities.RightClickMenu($"Slider: {mixer}");

            // The payload captures the value at the moment the menu opens, e.g.
            // "SLIDER|MasterVolume|0.5".
            menu.SetCustomButton("Assign Hotkey", new RightClickProperty("Assign Hotkey", new ContentItem("", "SLIDER|" + mixer + "|" + this.GetComponent<Slider>().value.ToString(), false), "Assign a hotkey for this volume value"));
        }
    }

    private void OnDestroy()
    {
        OnVolumeChangedInternal -= VolumeChanged;
    }
}
