/*
 * Keeps a toggle button lit while any music, ambience or sound effect is playing; every subscribed
 * player event recomputes the state from the players' current status.
 */
using UnityEngine;

public class CurrentlyPlayingBtn : MonoBehaviour
{
    public DrasavoButton myBtn;

    private void Start()
    {
        MusicPlayer.OnSongChangedEmpty += SetButtonState;
        MusicCommand.OnPlayMusic += SetButtonState;
        MusicCommand.OnStopMusic += SetButtonState;
        AmbiencePlayer.OnHardStopAllAmbience += SetButtonState;
        AmbiencePlayer.OnAmbienceAdded += SetButtonState;
        AmbiencePlayer.OnAmbienceRemoved += SetButtonState;
        
        OnceOffSFXPlay.OnTrackStarted += SetButtonState;
        OnceOffSFXPlay.OnTrackEnded += SetButtonState;
    }

    private void SetButtonState()
    {
        myBtn.toggledOn = (MusicPlayer.SongIsPlaying || AmbiencePlayer.ActiveAmbiences.Count > 0 || OnceOffSFXPlay.SFXIsPlaying);
        myBtn.RefreshButton();
    }

    /// <summary>
    /// Lets events that carry a ContentItem reuse the same recompute, ignoring the item.
    /// </summary>
    private void SetButtonState(ContentItem i)
    {
        SetButtonState();
    }
}
