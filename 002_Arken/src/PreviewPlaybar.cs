/*
 * Shows the preview song's progress, name, artist and duration, and lets the user seek. Update
 * copies MusicPlayer's time into the seek bar except while the user holds it, and on release the
 * bar's value is sent as the new song time.
 */
using UnityEngine;
using UnityEngine.UI;

public class PreviewPlaybar : MonoBehaviour
{
    public DrasavoSlider seekBar;
    public DrasavoText durationText;
    public DrasavoText currentProgressText;
    public DrasavoText songNameText;
    public DrasavoText songArtistText;

    public GameObject playButton;
    public GameObject stopButton;

    private bool songProgressBarClicked;

    public static event FloatEvent OnSongTimeChanged;

    public void Start()
    {
        songProgressBarClicked = false;
    }

    void Update()
    {
        // While the bar is held it keeps the user's position, and the progress text below follows
        // that position instead of the song.
        if (!songProgressBarClicked)
        {
            seekBar.value = (MusicPlayer.GetCurrentSongTime());
        }

        currentProgressText.Text = Utilities.GetTimeStringForSeconds(seekBar.value);
    }

    private void OnEnable()
    {
        MusicPlayer.OnPreviewSongChanged += SongChanged;
    }

    private void OnDisable()
    {
        MusicPlayer.OnPreviewSongChanged -= SongChanged;
    }


    void SongChanged(ContentItem item)
    {
        MusicTrackInfo info = item.Content as MusicTrackInfo;
        object o = DrasavoLibraryUpgrade.LoadContent(item.FullFilePath);
        if (o is DrasavoAudioMeta)
        {
            DrasavoAudioMeta meta = o as DrasavoAudioMeta;
            // Metadata is applied only when name, pack and creator all match the item's info;
            // otherwise the labels keep the previous song.
            if (meta.Name != info.Name || info.Pack!=meta.Pack || meta.Creator!=info.Creator)
                return;

            songNameText.Text = meta.Name;
            songArtistText.Text = "by " + meta.ArtistString;
            durationText.Text = Utilities.GetTimeStringForSeconds(meta.Duration);
            this.StopAllCoroutines();
            seekBar.maxValue = meta.Duration;
        }
    }

    void UpdateDurationText(float time)
    {
        durationText.Text = Utilities.GetTimeStringForSeconds(time);
    }

    public void SongProgressClicked()
    {
        songProgressBarClicked = true;
    }

    public void SongProgressReleased()
    {
        // SetSongTime acts only while the clicked flag is set, so it must run before the flag is
        // cleared.
        SetSongTime(seekBar.value);
        songProgressBarClicked = false;

    }

    public void SetSongTime(float time)
    {
        // Calls made while the bar is not held do nothing; listeners hear the new time before
        // MusicPlayer seeks.
        if (songProgressBarClicked)
        {
            if (OnSongTimeChanged != null)
                OnSongTimeChanged(time);
            MusicPlayer.SetCurrentSongTime(time, true);
        }

    }


}
