/*
 * Loads the audio clips of one ambience track and plays randomly chosen clips on spawned one-off
 * sound objects, with volume fades and timing variance. Initialize must run first: it finds the
 * track's audio file, starts CallWhenClipReady to load the clips one after another, and subscribes
 * to the track, preset and player events that later start, stop or retune playback. AmbientTimer
 * repeatedly picks tracks, spawns a sound object for each and waits between batches, while FadeIn
 * and FadeOut animate maxVolume. The coroutines and ManualUpdate share the fields stopped, fading,
 * maxVolume, sources and loadingTrack. When ManualUpdate is called from outside, it caps source
 * volumes during fades and reports playing state and channel levels.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Networking;

public class AmbientSound : MonoBehaviour
{
    /// <summary>
    /// Starts true so CallWhenClipReady loads its first track at once; it is cleared before each
    /// load and set again by ClipFullyLoaded. OnSetToPlayChanged ignores play or stop requests
    /// while it is false.
    /// </summary>
    private bool clipReady = true;
    private DrasavoAudio sfxFile;
    private ContentItem myAmbTrack;
    private ContentItem myAmbPreset;
    public List<AudioSource> sources;
    /// <summary>
    /// Index of the track to load next; ClipReady and ClipFullyLoaded advance it, AmbientTimer
    /// points it at a track it needs, and InstantStopAmbience rewinds it to 0.
    /// </summary>
    private int loadingTrack;
    private int lastPlayedEffect;
    private float prevTiming;
    private bool stopped;
    /// <summary>
    /// Volume ceiling that ManualUpdate applies to every source while fading is set; FadeIn and
    /// FadeOut animate it, and Remove waits for it to reach 0.
    /// </summary>
    private float maxVolume;
    /// <summary>
    /// True while FadeIn or FadeOut runs; ManualUpdate writes source volumes only then.
    /// </summary>
    private bool fading;
    private bool prevPlaying;
    private bool directPlay;
    private bool loadComplete;
    public UnityEngine.Audio.AudioMixerGroup mixer;

    private Coroutine FadeInCR;
    private Coroutine FadeOutCR;
    private Coroutine AmbientTimerCR;
    private Coroutine PlayAmbientWithDelayCR;

    /// <summary>
    /// Number of frames CallWhenClipReady waits before its first load.
    /// </summary>
    private int loadDelay;
    private float prevVolume;
    private float prevPitch;
    private float prevPanning;
    /// <summary>
    /// Counts ManualUpdate calls while volume data is generated, so levels are sent on every fifth
    /// call.
    /// </summary>
    private int sendTiming;
    /// <summary>
    /// Highest sample-to-volume ratio per channel seen since the last send; ManualUpdate resets
    /// both after sending.
    /// </summary>
    private float highestVolumeL;
    private float highestVolumeR;

    public event VoidEvent OnLoaded;
    public event VoidEvent OnAmbientRemoved;

    /// <summary>
    /// Returns false, with nothing loaded or subscribed, when no audio file can be found for the
    /// track. The file is looked up by swapping the track's extension to .rwfile and, failing that,
    /// by searching metadata by creator, pack and name.
    /// </summary>
    public bool Initialize(ContentItem baseAmb, ContentItem ambPreset)
    {
        this.maxVolume = 0f;
        this.sources = new List<AudioSource>();
        this.myAmbTrack = baseAmb;
        this.myAmbPreset = ambPreset;
        this.sfxFile = null;
        if (DrasavoLibraryUpgrade.GetContentForFilepath(Utilities.ReplaceExtension(baseAmb.FullFilePath, ".rwfile")) != null)
        {
            // A failed cast leaves sfxFile null, which sends the lookup on to the metadata search
            // below.
            try
            {
                this.sfxFile = DrasavoLibraryUpgrade.GetContentForFilepath(Utilities.ReplaceExtension(baseAmb.FullFilePath, ".rwfile")).As<DrasavoAudio>();
            } catch { }
        }

        if (this.sfxFile == null)
        {
            AmbienceTrack art = this.myAmbTrack.As<AmbienceTrack>();
            Debug.Log("Track details: " + art.Name + " - " + art.Creator + " - " + art.Pack);
            ContentItem foundItem = DrasavoLibraryUpgrade.FindMissingMeta(art.Creator, art.Pack, art.Name, "arkenaudiometa");
            if (foundItem != null)
            {
                Debug.Log("Met amissing!");
                // The track is pointed at the found file before ambPreset is saved.
                baseAmb.SetFullFilePath(foundItem.FullFilePath);
                this.sfxFile = DrasavoLibraryUpgrade.GetContentForFilepath(Utilities.ReplaceExtension(foundItem.FullFilePath,".rwfile")).As<DrasavoAudio>();

                FilesManager.SaveFile(ambPreset);
            }
            if (this.sfxFile == null)
            {
                Debug.Log("SFX File is null");
                return false;
            }
        }

        this.loadComplete = false;
        this.loadingTrack = 0;

        // Loading runs in the background; playback started below can load a missing clip itself
        // inside AmbientTimer.
        StartCoroutine(CallWhenClipReady());

        if (((AmbienceTrack)this.myAmbTrack.Content).IsSetToPlay == true)
        {
            this.PlayAmbience();
        }

        // Kept so OptionsChanged can tell when Timing has really changed.
        this.prevTiming = Timing;

        ((AmbienceTrack)this.myAmbTrack.Content).OnOptionChanged += this.OptionsChanged;
        ((AmbienceTrack)this.myAmbTrack.Content).OnIsSetToPlayChanged += this.OnSetToPlayChanged;
        ((AmbiencePreset)ambPreset.Content).OnVolumeChanged += this.OptionsChanged;
        ((AmbienceTrack)this.myAmbTrack.Content).OnPlayDirectly += this.PlayDirectly;
        AmbiencePlayer.OnHardStopAllAmbience += this.InstantStopAmbience;
        return true;
    }

    /// <summary>
    /// Returns loadComplete, so it is true only after CallWhenClipReady has finished.
    /// </summary>
    public bool Loading
    {
        get
        {
            return this.loadComplete;
        }
    }

    public ContentItem MyTrack
    {
        get
        {
            return myAmbTrack;
        }
    }

    /// <summary>
    /// The track's timing converted into seconds using its own TimeUnit.
    /// </summary>
    public float Timing
    {
        get
        {
            return UnitConversion.ConvertTimeUnit(((AmbienceTrack)this.myAmbTrack.Content).Timing, ((AmbienceTrack)this.myAmbTrack.Content).TimeUnit, UnitConversion.TimeUnit.second);
        }
    }
    public float TimingVariance
    {
        get
        {
            return ((AmbienceTrack)this.myAmbTrack.Content).GetValueForOption("Timing Variance", 0f);
        }
    }
    public float NoOfTimesToPlay
    {
        get
        {
            return ((AmbienceTrack)this.myAmbTrack.Content).NoOfTimes;
        }
    }
    public float Volume
    {
        get
        {
            return ((AmbienceTrack)this.myAmbTrack.Content).GetValueForOption("Volume", 1f);
        }
    }

    /// <summary>
    /// stopped is updated even while a clip is loading, so a running AmbientTimer idles or resumes
    /// at once; only the start or stop call waits for clipReady.
    /// </summary>
    private void OnSetToPlayChanged(bool value)
    {
        Debug.Log("Set to play event called! " + value.ToString());
        this.stopped = !value;
        if (!clipReady)
        {
            Debug.Log("Clip not ready");
            return;
        }
        if (this.stopped)
        {
            this.InstantStopAmbience();
        }
        else
        {
            this.PlayAmbience();
        }
    }
    /// <summary>
    /// Volume is reapplied to every source, then the other settings without variance. Scheduling
    /// restarts only when Timing differs from prevTiming while the track plays and no clip is
    /// loading.
    /// </summary>
    private void OptionsChanged()
    {
        this.AdjustGlobalVolume();

        foreach (AudioSource src in this.sources)
        {
            this.SetAudioSourceVariables(src, false);
        }
        if (this.Timing != prevTiming && !stopped && clipReady && myAmbTrack.As<AmbienceTrack>().IsSetToPlay)
        {
            // When the old timing was 0, every current source is destroyed first;
            // InstantStopAmbience sets stopped, which PlayAmbience below clears again.
            if (prevTiming == 0)
            {
                InstantStopAmbience();
            }
            prevTiming = Timing;
            // The fade-in, any pending delayed start and the timer end, so the timer handle is
            // cleared and started fresh; a clip still loading finishes.
            if (this.FadeInCR != null)
            {
                this.StopCoroutine(this.FadeInCR);
            }
            if (this.PlayAmbientWithDelayCR != null)
            {
                this.StopCoroutine(this.PlayAmbientWithDelayCR);
            }
            if (this.AmbientTimerCR != null)
            {
                this.StopCoroutine(this.AmbientTimerCR);
            }
            this.AmbientTimerCR = null;
            this.PlayAmbience();
        }
    }

    /// <summary>
    /// Loads tracks strictly one at a time: each pass waits for clipReady, clears it, and loads
    /// loadingTrack until that index reaches NoOfTracks. With three tracks, indices 0, 1 and 2 load
    /// and the loop ends at 3. OnLoaded fires before loadComplete is set, so Loading still returns
    /// false inside its handlers.
    /// </summary>
    private IEnumerator CallWhenClipReady()
    {
        for (int i = 0; i < this.loadDelay; i++)
        {
            yield return null;
        }
        while (true)
        {
            if (!clipReady)
            {
                yield return null;
                continue;
            }
            if (loadingTrack >= this.sfxFile.NoOfTracks)
            {
                break;
            }
            this.clipReady = false;
            yield return LoadEffect();
            yield return null;
        }

        if (this.OnLoaded != null)
        {
            this.OnLoaded();
        }
        this.loadComplete = true;
    }
    /// <summary>
    /// Stores a clip on the current track and advances the index, without setting clipReady.
    /// </summary>
    private void ClipReady(string s, AudioClip newClip)
    {
        this.sfxFile.GetTrackForNumber(loadingTrack).SetAudioClip(newClip);
        this.loadingTrack++;
    }
    /// <summary>
    /// The single completion point for a load, used both after LoadTrack and for a track that
    /// already has a clip; it lets CallWhenClipReady continue.
    /// </summary>
    private void ClipFullyLoaded(string s)
    {
        this.clipReady = true;
        this.loadingTrack++;
    }

    /// <summary>
    /// A track that already has a clip is not loaded again; it counts as loaded, so the loader moves on.
    /// </summary>
    private IEnumerator LoadEffect()
    {
        if (loadingTrack >= this.sfxFile.NoOfTracks)
        {
            yield break;
        }
        AudioTrack track = this.sfxFile.GetTrackForNumber(this.loadingTrack);
        if (track.Clip == null)
        {
            // Waits until LoadTrack ends; LoadTrack calls ClipFullyLoaded itself, so no completion
            // call follows here.
            yield return StartCoroutine(this.LoadTrack(track));
        }
        else
        {
            this.ClipFullyLoaded("");
        }
    }

    /// <summary>
    /// Does nothing unless the track is set to play. It cancels a running fade-out, then starts a
    /// fade-in and a delayed start of the timer; any exception is swallowed.
    /// </summary>
    public void PlayAmbience()
    {
        Debug.Log("Playing ambience");
        try
        {
            if (!this.myAmbTrack.As<AmbienceTrack>().IsSetToPlay)
            {
                Debug.Log("Not set to play");
                return;
            }

            this.stopped = false;
            if (this.FadeOutCR != null)
            {
                this.StopCoroutine(this.FadeOutCR);
            }
            Debug.Log("Playing");
            this.FadeInCR = StartCoroutine(FadeIn());

            this.PlayAmbientWithDelayCR = StartCoroutine(PlayAmbientWithDelay());
        }
        catch { }
    }

    /// <summary>
    /// Starts the timer at once at full volume, without the initial delay or a fade. When the track
    /// is not set to play, it stops everything instead.
    /// </summary>
    public void PlayDirectly()
    {
        Debug.Log("Playing directly");

        if (!this.myAmbTrack.As<AmbienceTrack>().IsSetToPlay)
        {
            Debug.Log("Instant stop!");
            this.InstantStopAmbience();
            return;
        }
        this.stopped = false;
        this.directPlay = true;

        if (this.FadeOutCR != null)
        {
            this.StopCoroutine(this.FadeOutCR);
        }
        if(this.FadeInCR != null)
        {
            this.StopCoroutine(this.FadeInCR);
        }

        Debug.Log("Coroutines stopped");
        // maxVolume jumps straight to the track's volume because no fade-in runs.
        this.maxVolume = this.Volume;
        // Only the running timer stops, so a clip still loading finishes; a pending
        // PlayAmbientWithDelay finds the new timer and starts no second one.
        if (this.AmbientTimerCR != null)
        {
            this.StopCoroutine(this.AmbientTimerCR);
        }
        this.AmbientTimerCR = null;
        this.AmbientTimerCR = StartCoroutine(AmbientTimer());
    }
    /// <summary>
    /// Reports zero level on both channels, sets stopped so AmbientTimer idles, and fades out. The
    /// sources and the timer remain; Remove or InstantStopAmbience deals with them.
    /// </summary>
    public void StopAmbience()
    {
        try
        {
            ((AmbienceTrack)this.myAmbTrack.Content).SendVolumeData(0f, 0);
            ((AmbienceTrack)this.myAmbTrack.Content).SendVolumeData(0f, 1);
            this.stopped = true;
            if (this.FadeInCR != null)
            {
                this.StopCoroutine(this.FadeInCR);
            }
            this.FadeOutCR = StartCoroutine(FadeOut());
        }
        catch { }
    }

    /// <summary>
    /// Destroys every source at once and rewinds loadingTrack to 0. The fades and the timer stop; a
    /// clip still loading finishes.
    /// </summary>
    public void InstantStopAmbience()
    {
        try
        {
            if (this.gameObject == null)
            {
                return;
            }
            this.stopped = true;
            if (this.FadeInCR != null)
            {
                this.StopCoroutine(this.FadeInCR);
            }
            if (this.FadeOutCR != null)
            {
                this.StopCoroutine(this.FadeOutCR);
            }
            if (this.AmbientTimerCR != null)
            {
                this.StopCoroutine(this.AmbientTimerCR);
            }
            this.AmbientTimerCR = null;
            foreach (AudioSource src in this.sources)
            {
                if (src != null)
                {
                    src.Stop();
                    Destroy(src.gameObject);
                }
            }
            this.sources = new List<AudioSource>();
            ((AmbienceTrack)this.myAmbTrack.Content).SendVolumeData(0f, 0);
            ((AmbienceTrack)this.myAmbTrack.Content).SendVolumeData(0f, 1);
            this.loadingTrack = 0;
        }
        catch (System.Exception e)
        {
            Debug.Log("Stop ambience error!");
            Debug.Log("Message: " + e.Message);
            Debug.Log("This object: " + this.gameObject);
            Debug.Log("Audio sources:\n--\n");
            foreach (var src in this.sources)
            {
                Debug.Log("Source: " + src);
                Debug.Log("--");
            }
            Debug.Log("Stack trace: " + e.StackTrace);
        }
    }

    /// <summary>
    /// With Timing 10 s and TimingVariance 0.2, the first start waits between 8 and 12 s. When
    /// Timing or NoOfTimesToPlay is 0, the timer starts without waiting.
    /// </summary>
    private IEnumerator PlayAmbientWithDelay()
    {
        float timeToWait = this.Timing;
        float timingVariance = this.TimingVariance;
        if(timeToWait != 0 && NoOfTimesToPlay != 0)
        {
            timeToWait = timeToWait + Random.Range(-timeToWait * timingVariance, timeToWait * timingVariance);
            yield return new WaitForSeconds(timeToWait);
        }
        // A timer started in the meantime, for example by PlayDirectly, is kept and no second one
        // starts.
        if (this.AmbientTimerCR == null)
        {
            this.AmbientTimerCR = StartCoroutine(AmbientTimer());
        }
    }
    /// <summary>
    /// Ends by itself only when sources or sfxFile is null. While stopped, or when NoOfTimesToPlay
    /// is 0, it polls every 0.1 s. Otherwise it plays one batch of clips, spaced 0.2 to 0.3 s
    /// apart, and then waits. Stopping it from outside skips the last two lines, so callers clear
    /// AmbientTimerCR themselves.
    /// </summary>
    private IEnumerator AmbientTimer()
    {
        Debug.Log("Ambient timer started");

        while (true)
        {
            if(this.sources == null)
            {
                Debug.Log("No sources");
                break;
            }
            if(this.sfxFile == null)
            {
                Debug.Log("No SFX File");
                break;
            }
            if (NoOfTimesToPlay == 0 || this.stopped == true)
            {
                Debug.Log("Stopped: " + NoOfTimesToPlay.ToString() + " - " + stopped.ToString());
                yield return new WaitForSeconds(0.1f);
                continue;
            }

            AudioClip clip = null;
            // Read before the batch plays, so the wait after the batch uses the timing in force
            // when the batch began.
            float timeToWait = this.Timing;

            // NoOfTimesToPlay is a float, so 2.5 plays three clips (i = 0, 1, 2).
            for (int i = 0; i < NoOfTimesToPlay; i++)
            {
                int nextTrack = this.SelectNextTrack();

                clip = this.sfxFile.GetClipAudio(nextTrack);
                if (clip == null)
                {
                    yield return null;
                    // Points the loader at the chosen track; after the load, loadingTrack is
                    // nextTrack + 1.
                    this.loadingTrack = nextTrack;
                    yield return LoadEffect();
                    clip = this.sfxFile.GetClipAudio(nextTrack);
                    if (clip == null)
                    {
                        // The failed pick is not counted; the same iteration repeats with a new
                        // random track.
                        i--;
                        continue;
                    }
                }
                this.CreateAudioSourceAndPlayClip(clip, nextTrack);
                yield return new WaitForSeconds(Random.Range(0.2f, 0.3f));
            }

            // A Timing of 0 plays batches back to back, waiting only for the length of the last
            // clip.
            if (this.Timing == 0)
            {
                if (clip != null)
                {
                    // With one track and zero timing, the timer plays no further clips and holds
                    // here until it is stopped from outside.
                    if (this.sfxFile.NoOfTracks == 1)
                    {
                        while (true)
                        {
                            yield return null;
                        }
                    }
                    yield return new WaitForSeconds(clip.length);
                }
            }
            else
            {
                // TimingVariance is read again here, so with 5 s and 0.1 the pause lies between
                // 4.5 and 5.5 s.
                timeToWait = timeToWait + Random.Range(-timeToWait * this.TimingVariance, timeToWait * this.TimingVariance);
                yield return new WaitForSeconds(timeToWait);
            }
            clip = null;
        }
        this.directPlay = false;
        this.AmbientTimerCR = null;
    }

    /// <summary>
    /// Writes the track's raw bytes to a temp file, decodes it as a local audio clip with the type
    /// detected from the data, and deletes the file. It then stores the clip on the track, null on
    /// failure, and always calls ClipFullyLoaded so loading moves on.
    /// </summary>
    private IEnumerator LoadTrack(AudioTrack track)
    {
        AudioClip clip = track.Clip;

        if (clip == null)
        {
            byte[] fileData = track.ClipRAW;
            string temppath = FilePathLocation.tempPath + Utilities.LoadNo.ToString() + Utilities.AllowableFilenameString(track.OriginalFile);
            // The path is built again while a file already exists there, so an existing temp file
            // is never overwritten.
            while (System.IO.File.Exists(temppath))
            {
                temppath = FilePathLocation.tempPath + Utilities.LoadNo.ToString() + Utilities.AllowableFilenameString(track.OriginalFile);
            }

            System.IO.FileStream fs = new System.IO.FileStream(temppath, System.IO.FileMode.Create);
            fs.Write(fileData, 0, fileData.Length);
            fs.Close();

            using (UnityWebRequest www = UnityWebRequestMultimedia.GetAudioClip("file:///" + temppath, AudioType.UNKNOWN))
            {
                ((DownloadHandlerAudioClip)www.downloadHandler).streamAudio = false;
                yield return www.SendWebRequest();
                try
                {
                    if (www.isNetworkError)
                    {
                        Debug.Log(www.error);
                    }
                    else
                    {
                        clip = DownloadHandlerAudioClip.GetContent(www);
                    }
                }
                catch (System.OutOfMemoryException e)
                {
                    PromptManager.AlertPrompt("Not enough memory to open this audio track!");
                    clip = null;
                }
            }
            System.IO.File.Delete(temppath);

            track.SetAudioClip(clip);
        }
        this.ClipFullyLoaded("");
    }

    /// <summary>
    /// Reads 128 output samples per channel (0 left, 1 right) from each playing source and divides
    /// them by the source volume. A sample of 0.3 at volume 0.5 counts as 0.6. Only the maximum
    /// since the last reset is kept.
    /// </summary>
    private void CalculateVolumeData()
    {
        foreach (AudioSource src in this.sources)
        {
            if (src == null || !src.isPlaying)
            {
                continue;
            }
            float[] spectrumL = new float[128];
            src.GetOutputData(spectrumL, 0);
            foreach (float val in spectrumL)
            {
                if ((val / src.volume) > highestVolumeL)
                {
                    highestVolumeL = (val / src.volume);
                }
            }
            float[] spectrumR = new float[128];
            src.GetOutputData(spectrumR, 1);
            foreach (float val in spectrumR)
            {
                if ((val / src.volume) > highestVolumeR)
                {
                    highestVolumeR = (val / src.volume);
                }
            }
        }
    }

    /// <summary>
    /// Removes exactly the handlers Initialize added and frees the file's clips.
    /// </summary>
    private void OnDestroy()
    {
        this.StopAllCoroutines();
        ((AmbienceTrack)this.myAmbTrack.Content).OnOptionChanged -= this.OptionsChanged;
        ((AmbienceTrack)this.myAmbTrack.Content).OnIsSetToPlayChanged -= this.OnSetToPlayChanged;
        ((AmbiencePreset)this.myAmbPreset.Content).OnVolumeChanged -= this.OptionsChanged;
        ((AmbienceTrack)this.myAmbTrack.Content).OnPlayDirectly -= this.PlayDirectly;
        AmbiencePlayer.OnHardStopAllAmbience -= this.InstantStopAmbience;
        if(this.sfxFile != null)
        {
            this.sfxFile.RemoveAudioClips();
        }
    }

    public void ManualUpdate2()
    {
        this.ManualUpdate();
    }
    /// <summary>
    /// Caps source volumes during fades and fires the playing event when the sources list changes
    /// between empty and non-empty. When volume data is enabled, it gathers peaks on each call and
    /// sends them on every fifth call (sendTiming 0, 5, 10...), but only while sources exist and
    /// playback is not stopped.
    /// </summary>
    public void ManualUpdate()
    {
        if (myAmbTrack == null)
        {
            return;
        }
        if(myAmbTrack.Content == null)
        {
            return;
        }
        if (sources == null)
        {
            return;
        }
        try
        {
            for (int i = sources.Count - 1; i >= 0; i--)
            {
                if (sources[i] == null)
                {
                    continue;
                }
                if (this.fading)
                {
                    // With maxVolume 0.3 mid-fade, Volume 0.8 and preset volume 0.5, the cap is
                    // min(0.3, 0.4) = 0.3.
                    this.sources[i].volume = Mathf.Min(this.maxVolume, this.Volume * this.myAmbPreset.As<AmbiencePreset>().Volume);
                }
            }
            if (this.prevPlaying != this.sources.Count > 0)
            {
                ((AmbienceTrack)this.myAmbTrack.Content).FirePlayingEvent(this.sources.Count > 0);
                this.prevPlaying = this.sources.Count > 0;
            }
            if (this.myAmbTrack.As<AmbienceTrack>().GenerateVolumeData)
            {
                this.CalculateVolumeData();
                if (this.sources.Count > 0 && !stopped && this.sendTiming % 5 == 0)
                {
                    ((AmbienceTrack)this.myAmbTrack.Content).SendVolumeData(highestVolumeL * 2f, 0);
                    ((AmbienceTrack)this.myAmbTrack.Content).SendVolumeData(highestVolumeR * 2f, 1);
                    this.highestVolumeL = 0f;
                    this.highestVolumeR = 0f;
                }
                this.sendTiming++;
            }
        }
        catch (System.Exception e)
        {
            //Something's gone wrong, debug time!
            Debug.Log("Ambience crash!");
            Debug.Log("Do I exist? " + this.gameObject);
            Debug.Log("My sources: " + this.sources);
            Debug.Log("No. of sources: " + this.sources.Count);
            Debug.Log("Each source:");
            for (int i = sources.Count - 1; i >= 0; i--)
            {
                Debug.Log("Source: " + this.sources[i]);
            }
            Debug.Log("My track (ContentItem): " + this.myAmbTrack);
            Debug.Log("My track (AmbienceTrack): " + this.myAmbTrack.As<AmbienceTrack>());
            Debug.Log("My preset (ContentItem): " + this.myAmbPreset);
            Debug.Log("My preset (AmbiencePreset): " + this.myAmbPreset.As<AmbiencePreset>());
            Debug.Log("All done!");
            // After logging the object state, the exception is passed on to the caller.
            throw e;
        }
    }

    /// <summary>
    /// Stops every coroutine, including loading, before raising OnAmbientRemoved. An instant
    /// removal destroys everything at once; otherwise StopAmbience starts a fade-out after the
    /// stop, so the fade survives, and Remove destroys the object when the fade ends.
    /// </summary>
    public void RemoveAmbience(bool instant = false)
    {
        // Unity's bool conversion is false for an object that is already destroyed.
        if(!this.gameObject)
        {
            return;
        }
        this.StopAllCoroutines();
        if (this.OnAmbientRemoved != null)
        {
            this.OnAmbientRemoved();
        }
        if (instant)
        {
            this.InstantStopAmbience();
            Destroy(this.gameObject);
            return;
        }
        this.StopAmbience();
        StartCoroutine(Remove());
    }

    /// <summary>
    /// Reads six options, falling back to AmbiencePlayer.DefaultVarianceSettings, and changes
    /// volume, panning or pitch only when that option's base value differs from the last call. The
    /// prev values are shared by all sources, so in a loop over several sources only the first one
    /// sees the change.
    /// </summary>
    private void SetAudioSourceVariables(AudioSource src, bool variance = true)
    {
        if (this.myAmbTrack == null)
        {
            return;
        }
        if (this.myAmbTrack.Content == null)
        {
            return;
        }
        if (src == null)
        {
            return;
        }
        AmbienceTrack track = ((AmbienceTrack)this.myAmbTrack.Content);
        float volume = track.GetValueForOption("Volume", AmbiencePlayer.DefaultVarianceSettings["Volume"]);
        float volumeVariance = track.GetValueForOption("Volume Variance", AmbiencePlayer.DefaultVarianceSettings["Volume Variance"]);
        float panning = track.GetValueForOption("Panning", AmbiencePlayer.DefaultVarianceSettings["Panning"]);
        float panningVariance = track.GetValueForOption("Panning Variance", AmbiencePlayer.DefaultVarianceSettings["Panning Variance"]);
        float pitch = track.GetValueForOption("Pitch", AmbiencePlayer.DefaultVarianceSettings["Pitch"]);
        float pitchVariance = track.GetValueForOption("Pitch Variance", AmbiencePlayer.DefaultVarianceSettings["Pitch Variance"]);

        if (volume != this.prevVolume)
        {
            // Volume 0.6, variance 0.1 and preset 0.5 give between 0.25 and 0.35; without variance
            // the result is 0.3.
            src.volume = (volume + ((!variance) ? 0 : (Random.Range(-volumeVariance, volumeVariance)))) * ((AmbiencePreset)this.myAmbPreset.Content).Volume;
            if (this.fading)
            {
                this.maxVolume = src.volume;
            }
        }
        if (panning != this.prevPanning)
        {
            src.panStereo = panning + ((!variance) ? 0 : (Random.Range(-panningVariance, panningVariance)));
        }
        if (pitch != this.prevPitch)
        {
            src.pitch = pitch + ((!variance) ? 0 : (Random.Range(-pitchVariance, pitchVariance)));
        }

        this.prevVolume = volume;
        this.prevPanning = panning;
        this.prevPitch = pitch;
        this.maxVolume = this.Volume;
    }

    /// <summary>
    /// Unlike SetAudioSourceVariables, this sets every source to option volume × preset volume with
    /// no variance and no change check. For example, 0.8 × 0.5 gives 0.4.
    /// </summary>
    private void AdjustGlobalVolume()
    {
        if (this.myAmbTrack == null)
        {
            return;
        }

        if (sources == null)
        {
            return;
        }

        AmbienceTrack track = (AmbienceTrack)this.myAmbTrack.Content;

        foreach (AudioSource src in this.sources)
        {
            if (src == null)
            {
                continue;
            }
            src.volume = track.GetValueForOption("Volume", AmbiencePlayer.DefaultVarianceSettings["Volume"]) * ((AmbiencePreset)this.myAmbPreset.Content).Volume;
        }
    }

    /// <summary>
    /// The clip is not passed on; the spawned object receives the track, the preset and the chosen
    /// index. Its AudioSource joins sources, and its destroy event takes it out again.
    /// </summary>
    private void CreateAudioSourceAndPlayClip(AudioClip clip, int randomVal)
    {
        GameObject newSource = Instantiate(GameObjectReference.instance.oneOffAmbienceObject);

        newSource.GetComponent<OnceOffSFXPlay>().Initialize(this.MyTrack, this.myAmbPreset, randomVal);
        this.sources.Add(newSource.GetComponent<AudioSource>());
        newSource.GetComponent<OnceOffSFXPlay>().OnObjDestroyed += this.SFXObjRemoved;
    }

    /// <summary>
    /// Keeps sources limited to live objects, which ManualUpdate's playing event depends on.
    /// </summary>
    private void SFXObjRemoved(GameObject obj)
    {
        this.sources.Remove(obj.GetComponent<AudioSource>());
    }

    /// <summary>
    /// Raises maxVolume from 0 to Volume along a quadratic curve over CrossfadeTime, one step per
    /// frame; halfway through it is 0.25 × Volume. fading stays set for one more frame so
    /// ManualUpdate applies the final value.
    /// </summary>
    private IEnumerator FadeIn()
    {
        this.fading = true;
        for (float i = 0; i <= AmbiencePlayer.CrossfadeTime; i += Time.deltaTime)
        {
            this.maxVolume = Mathf.Lerp(0, Volume, Mathf.Pow(i / AmbiencePlayer.CrossfadeTime, 2));
            yield return null;
        }
        this.maxVolume = Volume;
        yield return null;
        this.fading = false;
    }
    /// <summary>
    /// Starts from the lowest of maxVolume, the preset volume and the track volume (default 0.5),
    /// and descends quadratically, reaching 0.75 of that value halfway. Ending at 0 releases
    /// Remove's wait.
    /// </summary>
    private IEnumerator FadeOut()
    {
        this.fading = true;
        float tempVolume = Mathf.Min(this.maxVolume, ((AmbiencePreset)this.myAmbPreset.Content).Volume, ((AmbienceTrack)this.myAmbTrack.Content).GetValueForOption("Volume", 0.5f));
        for (float i = 0; i <= AmbiencePlayer.CrossfadeTime; i += Time.deltaTime)
        {
            this.maxVolume = Mathf.Lerp(tempVolume, 0, Mathf.Pow(i / AmbiencePlayer.CrossfadeTime, 2));
            yield return new WaitForSeconds(Time.deltaTime);
        }
        this.maxVolume = 0;
        yield return new WaitForEndOfFrame();
        this.fading = false;
    }

    /// <summary>
    /// Picks from 0 to NoOfTracks − 1 and draws again while the pick matches the last one, so
    /// consecutive plays differ whenever more than one track exists. With one track it is always 0.
    /// </summary>
    private int SelectNextTrack()
    {
        int returnVal = Random.Range(0, sfxFile.NoOfTracks);
        if (sfxFile.NoOfTracks > 1)
        {
            while (returnVal == this.lastPlayedEffect)
            {
                returnVal = Random.Range(0, sfxFile.NoOfTracks);
            }
        }
        this.lastPlayedEffect = returnVal;
        return returnVal;
    }

    /// <summary>
    /// Waits for FadeOut to bring maxVolume to 0, then destroys every remaining source object and
    /// this object. With no sources list it destroys this object at once.
    /// </summary>
    private IEnumerator Remove()
    {
        if (!this)
        {
            yield break;
        }
        if (this.sources == null)
        {
            Destroy(this.gameObject);
            yield break;
        }
        while (this.maxVolume > 0)
        {
            yield return null;
        }
        foreach (AudioSource src in this.sources)
        {
            if (src == null)
            {
                continue;
            }
            Destroy(src.gameObject);
        }
        Destroy(this.gameObject);
    }
}
