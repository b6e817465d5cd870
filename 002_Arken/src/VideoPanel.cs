/*
 * Shows the video playback and delay settings that ContentEditingManager reports for the selection
 * and sends checkbox and slider edits back to it. The panel refreshes on enable and on every
 * selection-list update. During a refresh the listeners are removed, so writing the widget values
 * does not call the setters. ResetVideo and SetUndoPoint are public but not attached to any widget
 * here.
 */
using UnityEngine;

public class VideoPanel : MonoBehaviour
{
    public DrasavoCheckbox videoPlaying;
    public DrasavoCheckbox videoLooping;
    public DrasavoSlider videoVolume;
    public DrasavoCheckbox videoMuted;
    public DrasavoSlider videoPlaybackSpeed;

    /// <summary>
    /// Checkbox for the setting that ContentEditingManager exposes as VideoDestroyAfterOnePlay.
    /// </summary>
    public DrasavoCheckbox videoDestroyAfterPlayingCheckbox;

    /// <summary>
    /// The delay group: an on/off checkbox, the delay time, its variance, and whether the video
    /// deactivates during the delay. Each widget maps to its own ContentEditingManager setter.
    /// </summary>
    public DrasavoCheckbox videoDelay;
    public DrasavoSlider videoDelayTime;
    public DrasavoSlider videoVariance;
    public DrasavoCheckbox videoDeactivateOnDelay;

    /// <summary>
    /// Fills the widgets, then registers for selection updates. OnDisable removes that handler, so
    /// a hidden panel does not refresh.
    /// </summary>
    private void OnEnable()
    {
        SetCorrectValues();

        SelectedContentManager.OnContentSelectionListUpdated += SetCorrectValues;
    }

    private void OnDisable()
    {
        SelectedContentManager.OnContentSelectionListUpdated -= SetCorrectValues;
    }

    public void SetVideoPlaying(bool value)
    {
        ContentEditingManager.SetVideoPlay(value);
    }

    /// <summary>
    /// Not attached to a widget in this class, so it only runs when called from outside.
    /// </summary>
    public void ResetVideo()
    {
        ContentEditingManager.ResetVideo();
    }

    public void SetVideoLooping(bool value)
    {
        ContentEditingManager.SetVideoLoop(value);
    }

    public void SetVideoVolume(float value)
    {
        ContentEditingManager.SetVideoVolume(value);
    }

    public void SetVideoMuted(bool value)
    {
        ContentEditingManager.SetVideoMute(value);
    }

    public void SetVideoPlaySpeed(float value)
    {
        ContentEditingManager.SetVideoPlaySpeed(value);
    }

    public void SetVideoDelay(bool value)
    {
        ContentEditingManager.SetVideoDelay(value);
    }

    public void SetVideoDelayTime(float value)
    {
        ContentEditingManager.SetVideoDelayTime(value);
    }

    public void SetVideoDelayVariance(float value)
    {
        // The variance slider is sent to SetVideoDelayTimeVariance, whose name differs from this
        // method's.
        ContentEditingManager.SetVideoDelayTimeVariance(value);
    }

    public void SetVideoDeactivateOnDelay(bool value)
    {
        ContentEditingManager.SetVideoDeactivateOnDelay(value);
    }

    public void SetVideoDestroyAfterPlaying(bool val)
    {
        ContentEditingManager.SetVideoDestroyAfterPlaying(val);
    }

    /// <summary>
    /// Assigning isOn or value can raise change events. With the listeners removed, these writes do
    /// not call the setters above and write the same values straight back.
    /// </summary>
    private void SetCorrectValues()
    {
        Unsubscribe();

        videoPlaying.isOn = ContentEditingManager.VideoPlaying;
        videoLooping.isOn = ContentEditingManager.VideoLooped;
        videoVolume.value = ContentEditingManager.VideoVolume;

        // Logs the mute state on every refresh, including each selection change.
        Debug.Log("Video muted: " + ContentEditingManager.VideoMuted);

        videoMuted.isOn = ContentEditingManager.VideoMuted;
        videoPlaybackSpeed.value = ContentEditingManager.VideoPlaySpeed;

        videoDestroyAfterPlayingCheckbox.isOn = ContentEditingManager.VideoDestroyAfterOnePlay;

        videoDelay.isOn = ContentEditingManager.VideoDelay;
        videoDelayTime.value = ContentEditingManager.VideoDelayTime;
        videoVariance.value = ContentEditingManager.VideoDelayTimeVariance;
        videoDeactivateOnDelay.isOn = ContentEditingManager.VideoDeactivateOnDelay;

        Subscribe();
    }

    /// <summary>
    /// Adds ten listeners, one for each widget field. Unsubscribe must remove the same ten, or a
    /// listener would be added again on each refresh and fire more than once.
    /// </summary>
    void Subscribe()
    {
        videoPlaying.onValueChanged.AddListener(SetVideoPlaying);
        videoLooping.onValueChanged.AddListener(SetVideoLooping);
        videoVolume.onValueChanged.AddListener(SetVideoVolume);
        videoMuted.onValueChanged.AddListener(SetVideoMuted);
        videoPlaybackSpeed.onValueChanged.AddListener(SetVideoPlaySpeed);

        videoDestroyAfterPlayingCheckbox.onValueChanged.AddListener(SetVideoDestroyAfterPlaying);

        videoDelay.onValueChanged.AddListener(SetVideoDelay);
        videoDelayTime.onValueChanged.AddListener(SetVideoDelayTime);
        videoVariance.onValueChanged.AddListener(SetVideoDelayVariance);
        videoDeactivateOnDelay.onValueChanged.AddListener(SetVideoDeactivateOnDelay);
    }

    void Unsubscribe()
    {
        videoPlaying.onValueChanged.RemoveListener(SetVideoPlaying);
        videoLooping.onValueChanged.RemoveListener(SetVideoLooping);
        videoVolume.onValueChanged.RemoveListener(SetVideoVolume);
        videoMuted.onValueChanged.RemoveListener(SetVideoMuted);
        videoPlaybackSpeed.onValueChanged.RemoveListener(SetVideoPlaySpeed);

        videoDestroyAfterPlayingCheckbox.onValueChanged.RemoveListener(SetVideoDestroyAfterPlaying);

        videoDelay.onValueChanged.RemoveListener(SetVideoDelay);
        videoDelayTime.onValueChanged.RemoveListener(SetVideoDelayTime);
        videoVariance.onValueChanged.RemoveListener(SetVideoDelayVariance);
        videoDeactivateOnDelay.onValueChanged.RemoveListener(SetVideoDeactivateOnDelay);
    }

    /// <summary>
    /// Records the currently selected tiles as a MapActionPreset with MapActionManager. ToArray
    /// captures the selection as it stands at this call.
    /// </summary>
    public void SetUndoPoint()
    {
        MapAction action = new MapActionPreset(TileHolder.instance.SelectedTiles.ToArray());

        MapActionManager.AddAction(action);
    }
}
