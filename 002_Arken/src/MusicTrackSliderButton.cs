/*
 * Binds one row of a track list to a single named track inside a MusicTrackInfo. Initialize shows
 * the track's name and sets the slider from the stored volume. Slider changes and the mute toggle
 * write the volume back through SetTrackVolume, and DragEnded saves the current playlist.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using SimpleFileBrowser;

public class MusicTrackSliderButton : MonoBehaviour
{
    public DrasavoText nameText;
    public DrasavoSlider volumeSlider;
    public DrasavoButton muteBtn;
    public Sprite muteSprite;
    public Sprite volumeSprite;

    MusicTrackInfo myTrack;
    string myTrackName;
    bool mute;
    float myVolume;
    
    public void Initialize(MusicTrackInfo track, string trackName)
    {
        myTrack = track;
        myTrackName = trackName;
        nameText.Text = myTrackName;

        volumeSlider.value = myTrack.GetTrackVolume(myTrackName);
    }

    public void SetVolume(float volume)
    {
        myVolume = volume;
        myTrack.SetTrackVolume(myTrackName, volume);
        mute = false;
        SetMuteButtonSprite();
    }

    public void ToggleMute()
    {
        mute = !mute;
        SetMuteButtonSprite();
        // Muting writes 0 but keeps myVolume, so unmuting restores the last slider value;
        // SetVolume also clears the mute flag.
        myTrack.SetTrackVolume(myTrackName, mute ? 0 : myVolume);
    }

    void SetMuteButtonSprite()
    {
        muteBtn.toggledOn = mute;
        // The mute sprite also shows when the volume is 0 but not muted.
        muteBtn.GetComponent<DrasavoUIImage>().sprite = mute || myVolume == 0 ? muteSprite : volumeSprite;
        muteBtn.RefreshButton();
    }

    public void DragEnded()
    {
        if(PlaylistPanel.instance != null)
        {
            FilesManager.SaveFile(PlaylistPanel.instance.CurrentPlaylist);
        }
    }
}
