/*
 * Shows the sound being previewed and lets the user seek in it. NewPreviewTrack runs on both the
 * track-started and track-ended events and reads the current preview state from OnceOffSFXPlay.
 * Update copies the playback time to the text and slider, except while the slider is held down.
 */
using UnityEngine;
using UnityEngine.UI;

public class SFXPreviewPlaybar : MonoBehaviour
{
    public DrasavoText sfxNameText;
    public DrasavoText sfxArtistText;

    public DrasavoText durationText;
    public DrasavoText currentProgressText;

    public DrasavoSlider seekbar;
    private AudioSource previewSrc;
    bool seekBarClicked;

    // Start is called before the first frame update
    void Start()
    {
        OnceOffSFXPlay.OnTrackStarted += NewPreviewTrack;
        OnceOffSFXPlay.OnTrackEnded += NewPreviewTrack;
    }

    /// <summary>
    /// If the track or the source is null, the texts are reset and previewSrc is cleared, which
    /// also stops Update from moving the slider.
    /// </summary>
    void NewPreviewTrack()
    {
        ContentItem track = OnceOffSFXPlay.PreviewTrack;
        previewSrc = OnceOffSFXPlay.PreviewAudioSrc;
        Debug.Log("Preview track: " + track + "\nPreview Source: " + previewSrc);
        if (track == null || previewSrc == null)
        {
            durationText.Text = "00:00";
            currentProgressText.Text = "00:00";
            sfxNameText.Text = "";
            sfxArtistText.Text = "";
            previewSrc = null;
            return;
        }
        durationText.Text = Utilities.GetTimeStringForSeconds(previewSrc.clip.length);
        currentProgressText.Text = Utilities.GetTimeStringForSeconds(previewSrc.time);
        sfxNameText.Text = (track.Content as DrasavoAudioMeta).Name;
        sfxArtistText.Text = (track.Content as DrasavoAudioMeta).Pack;
        // The slider runs in seconds, from 0 to the clip length, so its value can be assigned
        // straight to AudioSource.time.
        seekbar.maxValue = previewSrc.clip.length;
    }

    // Update is called once per frame
    void Update()
    {
        if (previewSrc != null && !seekBarClicked)
        {
            currentProgressText.Text = Utilities.GetTimeStringForSeconds(previewSrc.time);
            seekbar.value = (previewSrc.time);
        }
    }

    public void StopPreviewSFX()
    {
        OnceOffSFXPlay.StopPreviewSFX();
    }

    /// <summary>
    /// Holding the slider mutes the source and stops Update from overwriting the slider value.
    /// </summary>
    public void SongProgressClicked()
    {
        seekBarClicked = true;
        if (previewSrc != null)
        {
            previewSrc.mute = true;
        }
    }
    public void SongProgressReleased()
    {
        // The time must be set before the flag is cleared, because SetSongTime only acts while
        // seekBarClicked is true.
        SetSongTime(seekbar.value);
        seekBarClicked = false;
        if (previewSrc != null)
        {
            previewSrc.mute = false;
        }
    }

    public void SetSongTime(float time)
    {
        if (seekBarClicked && previewSrc != null)
        {
            previewSrc.time = time;
        }
    }

    private void OnDestroy()
    {
        OnceOffSFXPlay.OnTrackStarted -= NewPreviewTrack;
        OnceOffSFXPlay.OnTrackEnded -= NewPreviewTrack;
    }
}
