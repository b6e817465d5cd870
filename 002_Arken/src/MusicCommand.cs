/*
 * Relays music transport commands as static events. The instance methods serve UI buttons, and the
 * static External methods let code without an instance raise the play and stop events.
 */
using UnityEngine;

public class MusicCommand : MonoBehaviour
{
    public static event VoidEvent OnPlayMusic;
    public static event VoidEvent OnStopMusic;
    public static event VoidEvent OnNextSong;
    public static event VoidEvent OnPrevSong;
    public static event VoidEvent OnFastForwardStart;
    public static event VoidEvent OnFastForwardEnd;
    public static event VoidEvent OnRewindStart;
    public static event VoidEvent OnRewindEnd;
    public static event VoidEvent OnShuffle;
    public static event VoidEvent OnRepeat;

    public void Play()
    {
        OnPlayMusic?.Invoke();
    }

    public void Stop()
    {
        // The stop style is flagged on MusicPlayer before the event is raised, so listeners see
        // it; ExternalStop raises the event without setting any flag.
        if (MusicPlayer.StopButtonFadesOut)
        {
            MusicPlayer.FlagSetSongDirectly();
        }
        else
        {
            MusicPlayer.FlagInstantStop();
        }
        OnStopMusic?.Invoke();
    }

    public void NextSong()
    {
        OnNextSong?.Invoke();
    }

    public void PrevSong()
    {
        OnPrevSong?.Invoke();
    }

    public void Shuffle()
    {
        OnShuffle?.Invoke();
    }

    public void Repeat()
    {
        OnRepeat?.Invoke();
    }

    public static void ExternalStop()
    {
        OnStopMusic?.Invoke();
    }

    public static void ExternalPlay()
    {
        OnPlayMusic?.Invoke();
    }
}
