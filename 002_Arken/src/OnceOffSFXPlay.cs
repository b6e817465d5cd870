/*
 * Plays one sound effect or ambience track per GameObject and tracks every playing instance in
 * static tables shared by all instances. An Initialize overload sets volume, pitch, panning and
 * reverb from the item's options, registers the object under its item, then starts LoadTrack,
 * which gets or decodes the clip, starts playback and records the source. After that, a
 * single-track ambience with zero timing loops and re-rolls its options each pass, while anything
 * else waits for playback to end and then destroys its object. The static Stop methods destroy
 * objects by item, and OnDestroy takes each object back out of the tables.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using UnityEngine;
using UnityEngine.Audio;
using UnityEngine.Networking;

public class OnceOffSFXPlay : MonoBehaviour
{
    public AudioSource src;
    /// <summary>
    /// The item this object plays; it is both this object's key in playingObjects and its value in
    /// playingTracks.
    /// </summary>
    ContentItem mySFX;
    /// <summary>
    /// Set only by the ambience overload of Initialize; when it is null, StopSFXIfNotAmbience
    /// treats the object as a one-off effect and destroys it.
    /// </summary>
    ContentItem ambPreset;
    bool isPreview;
    /// <summary>
    /// True only when the ambience overload finds zero timing and a single track; it makes
    /// LoadTrack loop instead of scheduling DeleteSFX.
    /// </summary>
    bool loop;

    static ContentItem currentPreview;
    /// <summary>
    /// A source enters only after its clip has loaded and Play has run, so an item that is still
    /// loading is in playingObjects but not here.
    /// </summary>
    static Dictionary<AudioSource, ContentItem> playingTracks;
    /// <summary>
    /// Every object registered by Initialize, grouped by item; one item can map to several objects
    /// playing at once.
    /// </summary>
    static Dictionary<ContentItem,List<GameObject>> playingObjects;

    public static event VoidEvent OnTrackStarted;
    public static event VoidEvent OnTrackEnded;

    public GameObjectEvent OnObjDestroyed;

    void Start()
    {
    }

    /// <summary>
    /// Sets the source options, registers the object and starts loading, then returns the track
    /// number actually used.
    /// </summary>
    public int Initialize(ContentItem aTrack, int trackNo, bool preview=false)
    {
        loop = false;
        DictionaryCheck();
        isPreview = preview;
        if (aTrack.Content is AmbienceTrack)
        {
            AmbienceTrack ambSettings = aTrack.Content as AmbienceTrack;


            float vol = ambSettings.GetValueForOption("Volume Variance", AmbiencePlayer.DefaultVarianceSettings["Volume Variance"]);
            // The option value gets a uniform offset within plus or minus the variance, so volume
            // 0.5 with variance 0.1 lands between 0.4 and 0.6; pitch and panning follow the same
            // pattern.
            src.volume = ambSettings.GetValueForOption("Volume", 0.5f) + UnityEngine.Random.Range(-vol, vol);

            float pit = ambSettings.GetValueForOption("Pitch Variance", AmbiencePlayer.DefaultVarianceSettings["Pitch Variance"]);
            src.pitch = ambSettings.GetValueForOption("Pitch", AmbiencePlayer.DefaultVarianceSettings["Pitch"]) + UnityEngine.Random.Range(-pit, pit);

            float pan = ambSettings.GetValueForOption("Panning Variance", AmbiencePlayer.DefaultVarianceSettings["Panning Variance"]);
            src.panStereo = ambSettings.GetValueForOption("Panning", AmbiencePlayer.DefaultVarianceSettings["Panning"]) + UnityEngine.Random.Range(-pan, pan);

            if (ambSettings.Reverb != null)
            {
                var preset = ambSettings.Reverb;
                // The filter copies every field of the track's reverb preset; whether a filter
                // exists later decides whether destruction waits for a reverb tail.
                AudioReverbFilter reverbfilt = gameObject.AddComponent<AudioReverbFilter>();
                reverbfilt.dryLevel = preset._dryLevel;
                reverbfilt.room = preset._room;
                reverbfilt.roomHF = preset._roomHF;
                reverbfilt.roomLF = preset._roomLF;
                reverbfilt.decayTime = preset._decayTime;
                reverbfilt.decayHFRatio = preset._decayHFRatio;
                reverbfilt.reflectionsLevel = preset._reflectionLevel;
                reverbfilt.reflectionsDelay = preset._reflectionDelay;
                reverbfilt.reverbLevel = preset._reverbLevel;
                reverbfilt.reverbDelay = preset._reverbDelay;
                reverbfilt.hfReference = preset._hfReference;
                reverbfilt.lfReference = preset._lfReference;
                reverbfilt.diffusion = preset._diffusion;
                reverbfilt.density = preset._density;
            }
        }
        else
        {
            // Non-ambience content plays at full volume and keeps the source's current pitch and
            // panning.
            src.volume = 1;
        }




        DrasavoAudio track = FilesManager.LoadFile(Utilities.ReplaceExtension(aTrack.FullFilePath, ".rwfile"), false) as DrasavoAudio;
        
        mySFX = aTrack;
        if (!playingObjects.ContainsKey(mySFX))
        {
            playingObjects.Add(mySFX, new List<GameObject>());
        }
        playingObjects[mySFX].Add(this.gameObject);
        if (isPreview)
        {
            currentPreview = aTrack;
        }
        // The integer form of Random.Range excludes its maximum, so with 3 tracks -1 becomes 0, 1
        // or 2.
        if (trackNo == -1)
            trackNo = UnityEngine.Random.Range(0, track.NoOfTracks);
        StartCoroutine(LoadTrack(track.GetTrackForNumber(trackNo), aTrack));

        // OnDestroy removes this handler, so a destroyed object no longer receives hotkeys.
        InputManager.OnHotkeyPressed += ProcessHotkey;

        return trackNo;
    }

    /// <summary>
    /// Ambience variant: the same steps, but volume is scaled by the preset's volume and the loop
    /// flag is decided here.
    /// </summary>
    public void Initialize(ContentItem aTrack, ContentItem aPreset, int nextTrackNo)
    {
        DictionaryCheck();
        isPreview = false;
        AmbienceTrack ambSettings = aTrack.Content as AmbienceTrack;
        ambPreset = aPreset;

        float vol = ambSettings.GetValueForOption("Volume Variance", AmbiencePlayer.DefaultVarianceSettings["Volume Variance"]);
        // For example, an option volume of 0.5 with no variance and a preset volume of 0.8 gives
        // 0.4.
        src.volume = (ambSettings.GetValueForOption("Volume", 0.5f) + UnityEngine.Random.Range(-vol, vol)) * aPreset.As<AmbiencePreset>().Volume;

        float pit = ambSettings.GetValueForOption("Pitch Variance", AmbiencePlayer.DefaultVarianceSettings["Pitch Variance"]);
        src.pitch = ambSettings.GetValueForOption("Pitch", AmbiencePlayer.DefaultVarianceSettings["Pitch"]) + UnityEngine.Random.Range(-pit, pit);

        float pan = ambSettings.GetValueForOption("Panning Variance", AmbiencePlayer.DefaultVarianceSettings["Panning Variance"]);
        src.panStereo = ambSettings.GetValueForOption("Panning", AmbiencePlayer.DefaultVarianceSettings["Panning"]) + UnityEngine.Random.Range(-pan, pan);


        if (ambSettings.Reverb != null)
        {
            var preset = ambSettings.Reverb;
            AudioReverbFilter reverbfilt = gameObject.AddComponent<AudioReverbFilter>();
            reverbfilt.dryLevel = preset._dryLevel;
            reverbfilt.room = preset._room;
            reverbfilt.roomHF = preset._roomHF;
            reverbfilt.roomLF = preset._roomLF;
            reverbfilt.decayTime = preset._decayTime;
            reverbfilt.decayHFRatio = preset._decayHFRatio;
            reverbfilt.reflectionsLevel = preset._reflectionLevel;
            reverbfilt.reflectionsDelay = preset._reflectionDelay;
            reverbfilt.reverbLevel = preset._reverbLevel;
            reverbfilt.reverbDelay = preset._reverbDelay;
            reverbfilt.hfReference = preset._hfReference;
            reverbfilt.lfReference = preset._lfReference;
            reverbfilt.diffusion = preset._diffusion;
            reverbfilt.density = preset._density;
        }

        DrasavoAudio track = DrasavoLibraryUpgrade.GetContentForFilepath(Utilities.ReplaceExtension(aTrack.FullFilePath, ".rwfile"), false).As<DrasavoAudio>();


        mySFX = aTrack;
        if (!playingObjects.ContainsKey(mySFX))
        {
            playingObjects.Add(mySFX, new List<GameObject>());
        }
        playingObjects[mySFX].Add(this.gameObject);
        if (isPreview)
        {
            currentPreview = aTrack;
        }

        // LoadTrack checks the track count again on a freshly fetched file before it turns on
        // looping.
        loop = ambSettings.Timing == 0 && track.NoOfTracks == 1;

        StartCoroutine(LoadTrack(track.GetTrackForNumber(UnityEngine.Random.Range(0, track.NoOfTracks)), aTrack));

        InputManager.OnHotkeyPressed += ProcessHotkey;
    }

    /// <summary>
    /// Re-applies the ambience options between passes of a looping source, so each pass gets new
    /// random volume, pitch and panning; it reads ambPreset, which only the ambience overload sets.
    /// </summary>
    void SetOptions()
    {
        AmbienceTrack ambSettings = mySFX.As<AmbienceTrack>();
        float vol = ambSettings.GetValueForOption("Volume Variance", AmbiencePlayer.DefaultVarianceSettings["Volume Variance"]);
        src.volume = (ambSettings.GetValueForOption("Volume", 0.5f) + UnityEngine.Random.Range(-vol, vol)) * ambPreset.As<AmbiencePreset>().Volume;

        float pit = ambSettings.GetValueForOption("Pitch Variance", AmbiencePlayer.DefaultVarianceSettings["Pitch Variance"]);
        src.pitch = ambSettings.GetValueForOption("Pitch", AmbiencePlayer.DefaultVarianceSettings["Pitch"]) + UnityEngine.Random.Range(-pit, pit);

        float pan = ambSettings.GetValueForOption("Panning Variance", AmbiencePlayer.DefaultVarianceSettings["Panning Variance"]);
        src.panStereo = ambSettings.GetValueForOption("Panning", AmbiencePlayer.DefaultVarianceSettings["Panning"]) + UnityEngine.Random.Range(-pan, pan);


        if (ambSettings.Reverb != null)
        {
            var preset = ambSettings.Reverb;
            // Reuses a filter from an earlier pass rather than stacking a second one; the else
            // branch removes it once the track has no reverb.
            AudioReverbFilter reverbfilt = gameObject.GetComponent<AudioReverbFilter>();
            if (reverbfilt == null)
                reverbfilt = gameObject.AddComponent<AudioReverbFilter>();
            reverbfilt.dryLevel = preset._dryLevel;
            reverbfilt.room = preset._room;
            reverbfilt.roomHF = preset._roomHF;
            reverbfilt.roomLF = preset._roomLF;
            reverbfilt.decayTime = preset._decayTime;
            reverbfilt.decayHFRatio = preset._decayHFRatio;
            reverbfilt.reflectionsLevel = preset._reflectionLevel;
            reverbfilt.reflectionsDelay = preset._reflectionDelay;
            reverbfilt.reverbLevel = preset._reverbLevel;
            reverbfilt.reverbDelay = preset._reverbDelay;
            reverbfilt.hfReference = preset._hfReference;
            reverbfilt.lfReference = preset._lfReference;
            reverbfilt.diffusion = preset._diffusion;
            reverbfilt.density = preset._density;
        }
        else
        {
            if (this.gameObject.GetComponent<AudioReverbFilter>() != null)
                Destroy(this.gameObject.GetComponent<AudioReverbFilter>());
        }
    }

    /// <summary>
    /// Creates the shared tables on first use; the public static members call it first because they
    /// may run before any Initialize.
    /// </summary>
    private static void DictionaryCheck()
    {
        if (playingTracks == null)
            playingTracks = new Dictionary<AudioSource, ContentItem>();
        if (playingObjects == null)
            playingObjects = new Dictionary<ContentItem, List<GameObject>>();
    }

    /// <summary>
    /// Either command destroys every subscribed instance, preview or not, ambience or not.
    /// </summary>
    private void ProcessHotkey(string command)
    {
        if (command == "Stop All SFX" || command == "Clear all audio")
        {
            Destroy(this.gameObject);
        }
    }

    public static bool TrackIsPlaying(ContentItem content)
    {
        DictionaryCheck();
        return playingTracks.ContainsValue(content);
    }

    /// <summary>
    /// Unity defers Destroy to the end of the frame, so OnDestroy shrinking the list does not
    /// disturb this loop; OnTrackEnded fires even when nothing was playing the item.
    /// </summary>
    public static void StopSFX(ContentItem content)
    {
        DictionaryCheck();

        if(!playingObjects.ContainsKey(content))
        {
            if (OnTrackEnded != null)
                OnTrackEnded();
            return;
        }
        foreach (GameObject go in playingObjects[content])
        {
            Destroy(go);
        }
        if (OnTrackEnded != null)
            OnTrackEnded();
    }

    public static void StopSFXIfNotAmbience(ContentItem content)
    {
        DictionaryCheck();

        if (!playingObjects.ContainsKey(content))
        {
            if (OnTrackEnded != null)
                OnTrackEnded();
            return;
        }

        // Only objects without ambPreset are collected, so ambience objects started with a preset
        // keep playing.
        List<GameObject> toDelete = new List<GameObject>();
        foreach (GameObject go in playingObjects[content])
        {
            if (go.GetComponent<OnceOffSFXPlay>().ambPreset == null)
            {
                toDelete.Add(go);
            }
        }

        if (!playingObjects.ContainsKey(content))
        {
            if (OnTrackEnded != null)
                OnTrackEnded();
            return;
        }

        foreach (GameObject go in toDelete)
        {
            Destroy(go);
        }

        if (OnTrackEnded != null)
            OnTrackEnded();
    }

    /// <summary>
    /// Calls StopSFXIfNotAmbience once per object under each item, so OnTrackEnded can fire several
    /// times for one item; deferred Destroy leaves the tables unchanged during the loops.
    /// </summary>
    public static void StopAllSFX()
    {
        DictionaryCheck();

        foreach(ContentItem ci in playingObjects.Keys)
        {
            foreach(GameObject go in playingObjects[ci])
            {
                StopSFXIfNotAmbience(ci);
            }
        }
    }

    /// <summary>
    /// An item is added once per matching object, so an item played by two preview objects appears
    /// twice.
    /// </summary>
    public static List<ContentItem> GetAllPlayingSFX(bool preview)
    {
        DictionaryCheck();

        List<ContentItem> items = new List<ContentItem>();
        
        foreach (ContentItem ci in playingObjects.Keys)
        {
            foreach (GameObject go in playingObjects[ci])
            {
                if (go.GetComponent<OnceOffSFXPlay>().isPreview == preview)
                {
                    items.Add(ci);
                }
            }
        }

        return items;
    }

    public static bool SFXIsPlaying
    {
        get
        {
            DictionaryCheck();
            return playingTracks.Count > 0;
        }
    }

    public static ContentItem PreviewTrack
    {
        get
        {
            return currentPreview;
        }
    }

    /// <summary>
    /// If any object of an item is a preview, StopSFX destroys all objects of that item, previews
    /// or not; when no tables exist yet it returns without creating them.
    /// </summary>
    public static void StopPreviewSFX()
    {
        if (playingObjects == null)
            return;
        foreach(ContentItem ci in playingObjects.Keys)
        {
            foreach(GameObject go in playingObjects[ci])
            {
                if (go.GetComponent<OnceOffSFXPlay>().isPreview)
                {
                    StopSFX(ci);
                }
            }
        }
    }

    /// <summary>
    /// Returns the first source whose item equals currentPreview, or null if there is no preview or
    /// its clip has not finished loading.
    /// </summary>
    public static AudioSource PreviewAudioSrc
    {
        get
        {
            DictionaryCheck();
            foreach(AudioSource src in playingTracks.Keys)
            {
                if (playingTracks[src] == currentPreview)
                    return src;
            }
            return null;
        }
    }

    /// <summary>
    /// Ends a one-off playback: yields once, then polls every frame while the source plays or is
    /// muted, so a muted source keeps its object alive.
    /// </summary>
    IEnumerator DeleteSFX()
    {

        yield return null;
        while (src.isPlaying || src.mute)
            yield return null;
        
        playingTracks.Remove(src);
        // Clears the preview only if it still points at this object's item.
        if (currentPreview == mySFX)
            currentPreview = null;
        if (OnTrackEnded != null)
            OnTrackEnded();

        // With reverb, destruction waits for the tail, without it the object goes at once;
        // OnObjDestroyed fires before either Destroy.
        if(GetComponent<AudioReverbFilter>()!=null)
        {
            StartCoroutine(DestroyWithDelay());
        }
        else
        {
            OnObjDestroyed?.Invoke(this.gameObject);
            Destroy(this.gameObject);
        }
    }

    IEnumerator DestroyWithDelay()
    {
        // decayTime is in seconds, so a decay time of 2 keeps the object two more seconds and the
        // reverb tail is heard.
        float delay = GetComponent<AudioReverbFilter>().decayTime;
        yield return new WaitForSeconds(delay);
        OnObjDestroyed?.Invoke(this.gameObject);
        Destroy(this.gameObject);
    }

    /// <summary>
    /// Each pass waits the clip length divided by pitch, e.g. a 10 s clip at pitch 1.25 waits 8 s,
    /// then re-rolls the options; it stops once the source or its clip is gone.
    /// </summary>
    IEnumerator SetOptionsForLoopedContent()
    {
        while(true)
        {
            if (src == null)
                yield break;
            if (src.clip == null)
                yield break;
            yield return new WaitForSeconds((src.clip.length / src.pitch));
            SetOptions();
        }
    }

    /// <summary>
    /// Uses the track's cached clip if there is one; otherwise it writes the raw bytes to a temp
    /// file, decodes that through a file URL, deletes the file and caches the clip on the track so
    /// later plays skip this.
    /// </summary>
    IEnumerator LoadTrack(AudioTrack track, ContentItem mySFX)
    {
        AudioClip clip = track.Clip;
        if (track.Clip == null)
        {
            byte[] bytes = track.ClipRAW;

            string tempFilePath = FilePathLocation.tempPath + Utilities.LoadNo + Utilities.AllowableFilenameString(track.OriginalFile);
            // Builds the name again while a file of that name exists, so an existing temp file is
            // not overwritten.
            while (File.Exists(tempFilePath))
            {
                tempFilePath = FilePathLocation.tempPath + Utilities.LoadNo + Utilities.AllowableFilenameString(track.OriginalFile);
            }
            Stream fs = new FileStream(tempFilePath, FileMode.Create);
            fs.Write(bytes, 0, bytes.Length);
            fs.Close();
            using (UnityWebRequest www = UnityWebRequestMultimedia.GetAudioClip("file:///" + tempFilePath, AudioType.UNKNOWN))
            {
                ((DownloadHandlerAudioClip)www.downloadHandler).streamAudio = false;
                yield return www.SendWebRequest();
                // On error only the message is logged and clip stays null.
                if (www.isNetworkError)
                {
                    Debug.Log(www.error);
                }
                else
                {
                    clip = DownloadHandlerAudioClip.GetContent(www);
                }
            }
            // A temp file that cannot be deleted is ignored, so playback still starts.
            try
            {
                File.Delete(tempFilePath);
            }
            catch (System.Exception)
            {
            }
            track.SetAudioClip(clip);
        }
        src.clip = clip;

        src.Play();
        // Only from here on do TrackIsPlaying, SFXIsPlaying and PreviewAudioSrc see this object.
        playingTracks.Add(src, mySFX);
        if (OnTrackStarted != null)
            OnTrackStarted();

        var content = DrasavoLibraryUpgrade.GetContentForFilepath(Utilities.ReplaceExtension(mySFX.FullFilePath, ".rwfile"), false);
        DrasavoAudio drasavoFile = content.As<DrasavoAudio>();

        // loop can only be true after the ambience overload, so one-off effects always take the
        // DeleteSFX path.
        if (loop && drasavoFile.NoOfTracks == 1)
        {
            src.loop = true;
            StartCoroutine(SetOptionsForLoopedContent());
        }
        else
        {
            StartCoroutine(DeleteSFX());
        }
    }

    /// <summary>
    /// Only this object leaves its item's list; the item is dropped once no object plays it.
    /// An ambience object's clip is cached on the shared file, which its AmbientSound frees, so
    /// only a clip loaded from this object's own copy of the file is destroyed here.
    /// </summary>
    private void OnDestroy()
    {
        InputManager.OnHotkeyPressed -= ProcessHotkey;
        if (ambPreset == null)
            Destroy(src.clip);
        // Dictionary.Remove just returns false for a missing key, so an object destroyed before
        // its clip loaded is handled too.
        playingTracks.Remove(src);
        playingObjects[mySFX].Remove(gameObject);
        if (playingObjects[mySFX].Count == 0)
            playingObjects.Remove(mySFX);
    }
}
