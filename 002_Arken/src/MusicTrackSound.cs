/*
 * Plays one track of a music preset on its own AudioSource. Initialize reads the stored volume,
 * starts LoadTrack, and subscribes to play and stop commands, hotkeys and the preset's
 * volume-change event; OnDestroy removes all four handlers and, when the track is not marked
 * playing, destroys its clips. Play, stop, pause and unpause run through fade coroutines held in
 * fadeRoutine, and each of them calls StopFade first so a new fade never overlaps an old one.
 * Preview tracks skip both the fade-in and the fade-out.
 */
using UnityEngine;
using System.Collections;
using SmartLocalization;
using UnityEngine.Networking;
using System.IO;

public class MusicTrackSound : MonoBehaviour
{
    public event VoidEvent OnLoadComplete;

    AudioTrack myTrack;    
    ContentItem myPreset;
    bool inPreset;
    public AudioSource src;    
	float volume;
    bool trackLoaded;
    float seekValue;
    bool instantLoad;
    bool instantStop;
    Coroutine fadeRoutine;
    

    /// <summary>
    /// previewTrack sets both instantLoad and instantStop, and status is kept as InPreset. On the
    /// true path the static handlers added here stay attached until OnDestroy removes them.
    /// </summary>
    public bool Initialize(ContentItem content, bool status, AudioTrack track, bool previewTrack)
    {
        myPreset = content;
        instantLoad = previewTrack;
        instantStop = previewTrack;

        var musicTrackInfo = myPreset.Content as MusicTrackInfo;

        if (DrasavoLibraryUpgrade.LoadContent(content.FullFilePath) is DrasavoAudioMeta && DrasavoLibraryUpgrade.LoadContent(content.FullFilePath) as DrasavoAudioMeta == null)
        {
            return false;
        }
        myTrack = track;
        inPreset = status;
        
        // Volume is stored per track name in the preset, so the source starts at the saved level
        // even before the clip has finished loading.
        volume = musicTrackInfo.GetTrackVolume(track.Name);
        src.volume = volume;

        StartCoroutine(LoadTrack(track));        
        MusicCommand.OnPlayMusic += PlayTrack;
        MusicCommand.OnStopMusic += StopTrack;
        InputManager.OnHotkeyPressed += ProcessHotkey;
        musicTrackInfo.OnTrackVolumeChanged += TrackVolumeChanged;

        this.name = "Music Track: " + musicTrackInfo.Name + " - " + track.Name;

        return true;
    }

    void ProcessHotkey(string function)
    {
        switch (function)
        {
            case "Play Music":
                PlayTrack();
                break;
            case "Stop Music":
                StopTrack();
                break;
        }
    }

    public AudioTrack Track
    {
        get { return myTrack; }
    }
    public ContentItem Preset
    {
        get { return myPreset; }
    }

    public bool InPreset
    {
        get { return inPreset; }
    }

    public float Volume
    {
        get { return volume; }
        // Writing Volume changes the live source and also stores the value back in the preset
        // under this track's name.
        set { volume = value;
            src.volume = value;
            ((MusicTrackInfo)myPreset.Content).SetTrackVolume(myTrack.Name, volume);
        }
    }

    public float Seek
    {
        get { return seekValue; }
        set
        {
            seekValue = value;
            // Seeking a stopped source also starts it, at the current src.volume and with no fade.
            src.time = value;
            if (!src.isPlaying)
            {
                src.Play();
            }
        }
    }

    public bool Loaded
    {
        get { return trackLoaded; }
    }

    public bool Playing
    {
        get
        {
            if (src == null)
                return false;
            return src.isPlaying;
        }
    }

    void TrackVolumeChanged(string track)
    {
        // Only a stored value that differs is applied, so a change this instance already made
        // through Volume is not applied a second time.
        if (track == myTrack.Name && Volume != ((MusicTrackInfo)myPreset.Content).GetTrackVolume(track))
        {
            Volume = ((MusicTrackInfo)myPreset.Content).GetTrackVolume(track);
        }
    }
    #region functions

    
    public void PlayTrack()
    {
        StopFade();
        Track.SetPlaying(true);
        // With no crossfade, or in preview mode, the source restarts at once at the stored volume;
        // otherwise FadeIn restarts it from silence.
        if (!instantLoad && MusicPlayer.CrossfadeTime > 0)
        {
            fadeRoutine = StartCoroutine(FadeIn(true));
        }
        else
        {
            src.volume = volume;
            src.Stop();
            src.Play();
        }
        

    }

    public void RemoveTrack()
    {
        myTrack.SetPlaying(false);
        // StopTrack brings src.volume to 0, either at once or by FadeOut, which is the condition
        // Remove waits for.
        StopTrack();
        StartCoroutine(Remove());
        UpdateSongTime2 sliderComponent = GetComponent<UpdateSongTime2>();
        if(sliderComponent != null)
        {
            UnityEngine.Object.Destroy(sliderComponent);
        }
    }

    public event VoidEvent OnDelete;
    IEnumerator Remove()
    {
        if(OnDelete != null)
        {
            OnDelete();
        }
        // The GameObject is destroyed only once the volume reaches 0, so a fade-out in progress is
        // heard to the end.
        while(src.volume > 0)
        {
            yield return null;
        }
        Destroy(this.gameObject);
    }

    IEnumerator FadeIn(bool fromStop)
    {
        if (fromStop)
        {
            src.Stop();
            src.Play();
        }
        else
        {
            src.UnPause();
        }

        // Quadratic ease-in: with CrossfadeTime 2 s, at i = 1 s the volume is volume × 0.5² = a
        // quarter of the target. The assignment after the loop sets the exact target the loop may
        // stop short of.
        for (float i = 0; i <= MusicPlayer.CrossfadeTime; i += Time.deltaTime)
        {
            src.volume = Mathf.Lerp(0f, volume, Mathf.Pow(i / MusicPlayer.CrossfadeTime, 2));
            yield return new WaitForSeconds(Time.deltaTime);
        }
        src.volume = volume;
    }

    IEnumerator FadeOut(bool stop)
    {
        Debug.Log("Fading out!");

        // Starts from the current source volume, so a fade-out that interrupts a fade-in falls
        // from wherever that reached. At half the time it has dropped by a quarter of
        // currentVolume.
        float currentVolume = src.volume;
        float crossfadeTime = MusicPlayer.CrossfadeTime;
        for (float i = 0; i <= crossfadeTime; i += Time.deltaTime)
        {
            src.volume = Mathf.Lerp(currentVolume, 0f, Mathf.Pow(i / crossfadeTime, 2));
            yield return null;
        }
        src.volume = 0;
        // A stop rewinds to 0 so the next play starts fresh; a pause keeps the position for
        // UnpauseTrack's FadeIn(false).
        if (stop)
        {
            src.Stop();
            src.time = 0;
        }
        else
        {
            src.Pause();
        }
    }

    public void StopTrack()
    {
        try
        {
            StopFade();
            // Instant stop silences and rewinds in one step, with no coroutine.
            if (instantStop)
            {
                Debug.Log("Calling instant stop");
                src.volume = 0f;
                src.Stop();
                src.time = 0;
            }
            else
            {
                fadeRoutine = StartCoroutine(FadeOut(true));
            }
        }
        catch (System.Exception e)
        {
            // Unity is being a jabroni
        }
    }

    public void PauseTrack()
    {
        try
        {
            StopFade();
            fadeRoutine = StartCoroutine(FadeOut(false));
        }
        catch (System.Exception e)
        {
            // Unity is being a jabroni
        }
    }

    public void UnpauseTrack()
    {
        try
        {
            StopFade();
            
            fadeRoutine = StartCoroutine(FadeIn(false));
        }
        catch (System.Exception e)
        {

            // Unity is being a jabroni
        }
    }

    public void FlagInstantStop()
    {
        // Lets a track made without preview mode stop immediately on later StopTrack calls.
        instantStop = true;
    }

    private void StopFade()
    {
        if (fadeRoutine != null)
        {
            StopCoroutine(fadeRoutine);
            fadeRoutine = null;
        }
    }
        
    #endregion

    void OnDestroy()
    {
        StopAllCoroutines();
        // While the track is still marked playing its clip is left alone. Otherwise both clips are
        // destroyed and the track's reference cleared, so a later LoadTrack takes the raw-bytes
        // path.
        if(!myTrack.IsPlaying)
        {
            if(src.clip != null)
                Destroy(src.clip);
            if (myTrack.Clip != null)
            {
                Destroy(myTrack.Clip);
                myTrack.SetAudioClip(null);
            }
        }

        MusicCommand.OnPlayMusic -= PlayTrack;
        MusicCommand.OnStopMusic -= StopTrack;
        InputManager.OnHotkeyPressed -= ProcessHotkey;
        myPreset.As<MusicTrackInfo>().OnTrackVolumeChanged -= TrackVolumeChanged;
    }

    IEnumerator LoadTrack(AudioTrack track)
    {
        // A clip cached on the AudioTrack is reused directly. Otherwise the raw bytes are written
        // to a temp file, decoded through UnityWebRequest, and cached on the track with
        // SetAudioClip.
        AudioClip clip = track.Clip;
        if (clip != null)
        {
            src.clip = clip;
            if (OnLoadComplete != null)
            {
                OnLoadComplete();
            }
        }
        else
        {
            byte[] bytes;
            bytes = track.ClipRAW;

            string tempFilePath = FilePathLocation.tempPath + Utilities.LoadNo.ToString() + Utilities.AllowableFilenameString(track.OriginalFile);
            // FileMode.CreateNew throws if the file exists, so the path must be unused before
            // writing.
            while (System.IO.File.Exists(tempFilePath))
            {
                tempFilePath = FilePathLocation.tempPath + Utilities.LoadNo.ToString() + Utilities.AllowableFilenameString(track.OriginalFile);
            }
            try
            {
                Stream fs = new FileStream(tempFilePath, FileMode.CreateNew);
                fs.Write(bytes, 0, bytes.Length);
                fs.Close();
            }
            catch(IOException e)
            {
                //Potentially out of disk space. Tell the user
                if(e.Message.Contains("112"))
                {
                    PromptManager.TempPrompt("Your hard drive is full! Could not play song", 0f);
                }
                
            }
            
            yield return new WaitForSeconds(1f);
            using (var www = UnityWebRequestMultimedia.GetAudioClip("file:///" + tempFilePath, AudioType.UNKNOWN))
            {
                ((DownloadHandlerAudioClip)www.downloadHandler).streamAudio = true;
                yield return www.SendWebRequest();
                if (www.isNetworkError)
                {
                    Debug.Log(www.error);
                }
                else if (www.isHttpError)
                {
                    Debug.Log(www.error);
                }
                else
                {
                    clip = DownloadHandlerAudioClip.GetContent(www);
                }
            }
            // The temp file is deleted only after the request has finished building the clip from
            // it.
            File.Delete(tempFilePath);
            yield return null;

            // After a request error clip is still null here, so the track and source receive null
            // and OnLoadComplete still fires.
            track.SetAudioClip(clip);
            src.clip = clip;
            if (OnLoadComplete != null)
            {
                OnLoadComplete();
            }
        }
    }

    

}
