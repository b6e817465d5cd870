/*
 * Keeps an AudioSource and the music player's song time in step: playbar seeks are written to the
 * source, and each frame the source time is reported. Initialize must run before the first Update.
 */
using UnityEngine;

public class UpdateSongTime2 : MonoBehaviour
{
    private AudioSource src;

    private bool endOfSong;

    public void Initialize()
    {
        src = GetComponent<AudioSource>();

        Playbar2.OnSongTimeChanged += SetNewTime;
        PreviewPlaybar.OnSongTimeChanged += SetNewTime;
    }

    private void SetNewTime(float time)
    {
        src.time = time;
    }

    // Update is called once per frame
    void Update()
    {
        MusicPlayer.SetCurrentSongTime(src.time, false);

        if(src.clip != null && src.clip.length - src.time <= MusicPlayer.CrossfadeTime && !endOfSong)
        {
            MusicPlayer.MoveToNextSong();
            // The flag latches, so the next song is requested once per component; nothing in this
            // class clears it.
            endOfSong = true;
        }
    }

    private void OnDestroy()
    {
        Playbar2.OnSongTimeChanged -= SetNewTime;
        PreviewPlaybar.OnSongTimeChanged -= SetNewTime;
    }
}
