/*
 * Plays a video on a map tile and keeps its look and playback in line with the tile's preset and
 * the map's options. SetImage chooses a playback path from the source file's extension: for .webm
 * files a Unity VideoPlayer is added to the tile object, and for any other file the AVPro
 * MediaPlayer found on it is used. It then starts the matching loading coroutine through
 * RunCoroutine. Each loader waits for playback, sizes the tile from the video's pixels when the
 * preset scale is still (1, 1), calls DeleteVideo, optionally adds a collider, and applies sound,
 * speed, loop and play state. Preset, ambience and volume-slider events re-run those setters, and
 * a WEBM error or a 2.5-second prepare timeout moves every subscription over to the MediaPlayer
 * path. Visibility and tint follow the preset's map level compared with the current map level.
 */
using UnityEngine;
using System.Collections;
using RenderHeads.Media.AVProVideo;
using UnityEngine.Video;

public class TileRendererVideo : ITileRenderer
{
    /// <summary>
    /// When SetImage receives a preset that is not a video preset, this holds a new
    /// ArkenTilePresetVideo built from it. All event subscriptions and setters then use that
    /// wrapper rather than the caller's object.
    /// </summary>
    ArkenTilePresetVideo myPreset;
    Renderer myRenderer;

    /// <summary>
    /// Records which of the two materials is loaded, so UpdateImageProperties replaces the material
    /// only when the preset's IgnoreTimeOfDay flag differs from it.
    /// </summary>
    bool ignoreTOD = false;

    /// <summary>
    /// Handle of the most recent delayed-restart coroutine. The property setters stop it, so a
    /// pending restart cannot override a newly chosen play state.
    /// </summary>
    Coroutine loopRoutine = null;

    public Renderer MyRenderer()
    {
        return myRenderer;
    }

    public void UpdateImageProperties()
    {
        // Returns early until SetImage has stored a renderer, and for good if SetImage aborted
        // because no loaded tile was found.
        if (myRenderer == null)
            return;

        if (myPreset.IgnoreTimeOfDay == true && ignoreTOD == false)
        {
            myRenderer.material = Resources.Load("Materials/SingleTileNoLight") as Material;
            ignoreTOD = true;
        }
        else if (ignoreTOD == true && myPreset.IgnoreTimeOfDay == false)
        {
            myRenderer.material = Resources.Load("Materials/SingleTile") as Material;
            ignoreTOD = false;
        }

        // These shader values go onto whichever material the swap above left in place.
        myRenderer.material.SetColor("_TintColor", myPreset.Tint);
        // Alpha is 0.25 for hidden presets only when hidden content is shown transparent;
        // otherwise it is the preset opacity. For example, Hidden with the option on gives 0.25
        // even if Opacity is 0.8.
        myRenderer.material.SetColor("_HueColor", new Color(myPreset.Hue, myPreset.Saturation, myPreset.Brightness, (MapOptions.hiddenContentTransparent) ? ((myPreset.Hidden) ? 0.25f : myPreset.Opacity) : myPreset.Opacity));
        myRenderer.material.SetFloat("_ChromaKeyEnabled", (myPreset.ChromaKeyEnabled) ? 1 : 0);
        myRenderer.material.SetColor("_ChromaKey", myPreset.ChromaKeyColour);
        myRenderer.material.SetFloat("_ChromaKeyTolerance", myPreset.ChromaKeyTolerance);
        myRenderer.material.SetColor("_ChromaKeyReplacementColour", myPreset.ChromaKeyReplacementColour);
        myRenderer.material.SetFloat("_ChromaKeyReplacementAlpha", myPreset.ChromaKeyReplacementAlpha);
    }

    public void SetImage(ArkenTilePresetBase preset, Renderer renderer)
    {
        // A missing loaded tile aborts before any field is set, so the renderer stays unset.
        if (LoadedTiles.GetTileForPreset(preset) == null)
        {
            PromptManager.AlertPrompt("Error loading video: " + preset.PresetName);
            return;
        }

        if (!(preset is ArkenTilePresetVideo))
        {
            myPreset = new ArkenTilePresetVideo(preset, false);
        }
        else
        {
            myPreset = preset as ArkenTilePresetVideo;
        }

        Debug.Log("Preset type: " + preset.GetType());

        Debug.Log("Preset info: " + preset.PresetName + " -- " + preset.TilePath + " -- " + preset);

        myRenderer = renderer as Renderer;
        // ResetVideo is subscribed for both paths because it picks the player by which component
        // is present.
        myPreset.OnVideoReset += ResetVideo;

        // The extension test is case-insensitive through ToLower, so "Clip.WEBM" also takes the
        // Unity VideoPlayer path.
        if (LoadedTiles.GetTileForPreset(preset).VideoContent.OriginalPath.ToLower().EndsWith(".webm"))
        {
            // The coroutine runs on the shared RunCoroutine instance, since this class only
            // implements ITileRenderer and cannot host coroutines itself.
            RunCoroutine.instance.Begin(LoadWEBMFile(preset, renderer.gameObject));

            myPreset.OnVideoValuesChanged += SetWEBMProperties;
            MapOptions.OnMapAmbienceVolumeChanged += SetWEBMProperties;
            MusicMasterSlider.OnVolumeGroupChanged += VolumeSliderChangedWebM;
        }
        else
        {
            RunCoroutine.instance.Begin(LoadVideoFile(preset, renderer.gameObject));

            myPreset.OnVideoValuesChanged += SetVideoProperties;
            MapOptions.OnMapAmbienceVolumeChanged += SetVideoProperties;
            MusicMasterSlider.OnVolumeGroupChanged += VolumeSliderChangedVid;
        }
        // ignoreTOD is still false on a first call, so the UpdateImageProperties call below swaps
        // in the no-light material when the preset ignores time of day.
        renderer.material = Resources.Load("Materials/SingleTile") as Material;

        UpdateImageProperties();
    }

    IEnumerator LoadWEBMFile(ArkenTilePresetBase preset, GameObject obj)
    {
        // Clears the flag so that a failure from an earlier load does not abort this one.
        webmLoadFailed = false;

        Debug.Log("Loading WEBM");

        ArkenVideo vid = LoadedTiles.GetTileForPreset(preset).VideoContent;
        vid.LoadVideo();

        VideoPlayer player = obj.AddComponent<VideoPlayer>();
        // The error handler is attached before preparing, so a failure during Prepare starts the
        // MediaPlayer fallback.
        player.errorReceived += WEBMPlayerError;
        yield return null;

        player.playOnAwake = true;
        player.url = "file:///" + vid.VideoPath;
        player.Prepare();

        Debug.Log("sec 1");

        // If the error handler has already run, it has started the fallback load, so this
        // coroutine just ends.
        if (webmLoadFailed)
            yield break;

            // Frame deltas add up while preparing. After 2.5 seconds (about 150 frames at 60 fps)
            // the load counts as failed and as timed out.
            float videoLoadingTime = 0;
        bool timedOut = false;
        while (!player.isPrepared)
        {
            yield return null;

            videoLoadingTime += Time.deltaTime;

            if (videoLoadingTime >= 2.5f && !webmLoadFailed)
            {
                webmLoadFailed = true;
                timedOut = true;
            }

            if (webmLoadFailed)
                break;
        }

        if (webmLoadFailed)
        {
            // Only a timeout calls the error handler here, with an empty message, to run the same
            // fallback. An error event has already run it.
            if (timedOut)
                WEBMPlayerError(player, "");
            yield break;
        }

        player.Play();

        // The size is read only after the player reports isPlaying.
        while (!player.isPlaying)
        {
            yield return null;
        }

        // An untouched scale of (1, 1) is replaced by the video's size at 50 pixels per inch. For
        // example, 1000 x 500 pixels gives 20 x 10 inches, converted to Unity units.
        if (preset.Scale == new SVector2(1, 1))
        {
            float width = UnitConversion.ConvertDistanceUnit(player.width / 50f, UnitConversion.DistanceUnit.inch, UnitConversion.DistanceUnit.unity);
            float height = UnitConversion.ConvertDistanceUnit(player.height / 50f, UnitConversion.DistanceUnit.inch, UnitConversion.DistanceUnit.unity);
            preset.SetScale(new SVector2(width, height), true);
        }

        Debug.Log("PLayer values: " + player.width + " -- " + player.height);

        player.isLooping = myPreset.Loop;

        // The object takes the preset scale whether or not it was just recalculated.
        obj.transform.localScale = preset.ScaleAsVector3;

        vid.DeleteVideo();

        // A collider is added unless the preset is super-locked; admin users always get one.
        if (!preset.SuperLocked || AccountManager.AdminUser)
        {
            obj.AddComponent<BoxCollider2D>();
        }

        // SetImage has already added this handler, so it is removed first to keep a single
        // subscription to the same event.
        myPreset.OnVideoValuesChanged -= SetWEBMProperties;
        myPreset.OnVideoValuesChanged += SetWEBMProperties;

        // Applies sound, loop, speed and play state once playback has started.
        SetWEBMProperties();
    }

    /// <summary>
    /// Shared between the loading coroutine and WEBMPlayerError. It is set either by an error event
    /// or by the timeout.
    /// </summary>
    bool webmLoadFailed = false;
    /// <summary>
    /// Falls back to the MediaPlayer path. It removes every WEBM subscription, subscribes the
    /// MediaPlayer setters instead, destroys the VideoPlayer component, and starts LoadVideoFile on
    /// the same object using myPreset.
    /// </summary>
    void WEBMPlayerError(VideoPlayer source, string message)
    {
        Debug.Log("Webm ERROR!");

        webmLoadFailed = true;

        source.errorReceived -= WEBMPlayerError;
        myPreset.OnVideoValuesChanged -= SetWEBMProperties;
        MapOptions.OnMapAmbienceVolumeChanged -= SetWEBMProperties;
        MusicMasterSlider.OnVolumeGroupChanged -= VolumeSliderChangedWebM;

        myPreset.OnVideoValuesChanged += SetVideoProperties;
        MapOptions.OnMapAmbienceVolumeChanged += SetVideoProperties;
        MusicMasterSlider.OnVolumeGroupChanged += VolumeSliderChangedVid;

        Object.Destroy(source);
        RunCoroutine.instance.Begin(LoadVideoFile(myPreset, myRenderer.gameObject));
    }

    /// <summary>
    /// Waits in three stages: buffering, playing, then a nonzero video width. Each stage re-checks
    /// every frame whether the MediaPlayer has been destroyed (Unity's null check) and quits if so.
    /// </summary>
    IEnumerator LoadVideoFile(ArkenTilePresetBase preset, GameObject obj)
    {
        if (preset == null || obj == null)
            yield break;

        Debug.Log("Loading video preset: " + preset + " --- " + obj);

        ArkenVideo vid = LoadedTiles.GetTileForPreset(preset).VideoContent;
        vid.LoadVideo();

        var player = obj.GetComponent<MediaPlayer>();
        // The listener handles a load failure by removing the whole tile.
        player.Events.AddListener(MediaPlayerEventThrown);

        // The last argument asks AVPro to start playing once the file opens.
        player.OpenVideoFromFile(MediaPlayer.FileLocation.AbsolutePathOrURL, vid.VideoPath, true);

        while (player.Control.IsBuffering())
        {
            yield return null;

            if (player == null)
                yield break;
        }
        while (!player.Control.IsPlaying())
        {
            yield return null;

            if (player == null)
                yield break;
        }
        // Scaling below needs a nonzero width, so this waits until the player reports one.
        while (player.Info.GetVideoWidth() == 0)
        {
            yield return null;

            if (player == null)
                yield break;
        }

        player.Control.SetLooping(myPreset.Loop);

        if (preset.Scale == new SVector2(1, 1))
        {
            // Scale.x and Scale.y are 1 in this branch, so the factor leaves the size unchanged.
            // For example, 1920 x 1080 pixels gives 38.4 x 21.6 inches before conversion.
            float width = UnitConversion.ConvertDistanceUnit(player.Info.GetVideoWidth() / 50f * preset.Scale.x, UnitConversion.DistanceUnit.inch, UnitConversion.DistanceUnit.unity);
            float height = UnitConversion.ConvertDistanceUnit(player.Info.GetVideoHeight() / 50f * preset.Scale.y, UnitConversion.DistanceUnit.inch, UnitConversion.DistanceUnit.unity);
            preset.SetScale(new SVector2(width, height), true);
        }

        while (!player.Control.IsPlaying())
        {
            yield return null;

            if (player == null)
                yield break;
        }

        obj.transform.localScale = preset.ScaleAsVector3;

        vid.DeleteVideo();

        if (!preset.SuperLocked || AccountManager.AdminUser)
        {
            obj.AddComponent<BoxCollider2D>();
        }

        SetVideoProperties();
    }

    /// <summary>
    /// Only the LoadFailed error is handled. The user is told, the preset is marked deleted, the
    /// tile object is destroyed and the listener is detached. Other errors are ignored.
    /// </summary>
    void MediaPlayerEventThrown(MediaPlayer player, MediaPlayerEvent.EventType eventType, ErrorCode code)
    {
        if (eventType == MediaPlayerEvent.EventType.Error)
        {
            if (code == ErrorCode.LoadFailed)
            {
                PromptManager.TempPrompt("Could not load video. You may have reached the maximum amount of videos your system can support", 0);

                myPreset.Deleted();

                Object.Destroy(myRenderer.gameObject);

                player.Events.RemoveListener(MediaPlayerEventThrown);
            }
        }
    }

    /// <summary>
    /// Volume is the preset volume times the master and ambience settings, each defaulting to 1.
    /// For example, 0.5 x 0.8 x 1 gives 0.4. Looping is turned off while Delay is set, which leaves
    /// restarts to OnVideoLoopEvent.
    /// </summary>
    void SetVideoProperties()
    {
        myRenderer.GetComponent<MediaPlayer>().Control.MuteAudio(!myPreset.SoundEnabled);
        myRenderer.GetComponent<MediaPlayer>().Control.SetVolume(myPreset.Volume * ConfigFileManager.GetVariable("SoundscapeMasterVolume", 1f) * ConfigFileManager.GetVariable("MapAmbienceVolume", 1f));
        myRenderer.GetComponent<MediaPlayer>().Control.SetPlaybackRate(myPreset.PlaySpeed);
        myRenderer.GetComponent<MediaPlayer>().Control.SetLooping(myPreset.Loop && !myPreset.Delay);
        myRenderer.GetComponent<MediaPlayer>().m_AutoStart = false;

        if (!myPreset.VideoPlaying)
        {
            Debug.Log("Calling Pause");

            myRenderer.GetComponent<MediaPlayer>().Control.Pause();
        }
        else
        {
            if (!myRenderer.GetComponent<MediaPlayer>().Control.IsPlaying())
            {
                Debug.Log("Calling Play");

                myRenderer.GetComponent<MediaPlayer>().Control.Play();
            }
        }

        // Removing the listener before adding it keeps exactly one subscription across repeated
        // calls.
        myRenderer.GetComponent<MediaPlayer>().Events.RemoveListener(OnVideoLoopEvent);
        myRenderer.GetComponent<MediaPlayer>().Events.AddListener(OnVideoLoopEvent);

        // Stopping the pending restart does not clear the handle, so a later call stops the same
        // finished coroutine again.
        if (loopRoutine != null)
        {
            RunCoroutine.instance.StopCoroutine(loopRoutine);
        }

        SetVisibleStateBasedOnLevel();
    }

    /// <summary>
    /// Only the master and map-ambience mixes affect video volume; other mix names are ignored.
    /// </summary>
    void VolumeSliderChangedVid(string mix)
    {
        if (mix == "MasterVolume" || mix == "MapAmbience")
        {
            SetVideoProperties();
        }
    }
    void VolumeSliderChangedWebM(string mix)
    {
        if (mix == "MasterVolume" || mix == "MapAmbience")
        {
            SetWEBMProperties();
        }
    }

    public void ResetVideo()
    {
        // A present VideoPlayer means the WEBM path; otherwise the MediaPlayer is rewound.
        if (myRenderer.GetComponent<UnityEngine.Video.VideoPlayer>())
        {
            myRenderer.GetComponent<UnityEngine.Video.VideoPlayer>().time = 0;
        }
        else
        {
            myRenderer.GetComponent<MediaPlayer>().Control.Seek(0);
        }
    }

    /// <summary>
    /// Audio track 0 gets the same volume product as the MediaPlayer path, or 0 when sound is
    /// disabled. Unlike that path, isLooping stays on even with Delay, and restarts are driven from
    /// loopPointReached.
    /// </summary>
    void SetWEBMProperties()
    {
        isWEBM = true;

        var webmPlayer = myRenderer.GetComponent<UnityEngine.Video.VideoPlayer>();

        webmPlayer.SetDirectAudioVolume(0, ((myPreset.SoundEnabled) ? myPreset.Volume * ConfigFileManager.GetVariable("SoundscapeMasterVolume", 1f) * ConfigFileManager.GetVariable("MapAmbienceVolume", 1f) : 0));

        webmPlayer.isLooping = myPreset.Loop;
        webmPlayer.playbackSpeed = myPreset.PlaySpeed;

        if (!myPreset.VideoPlaying)
        {
            webmPlayer.Pause();
        }
        else
        {
            if (!webmPlayer.isPlaying)
            {
                webmPlayer.Play();
            }
        }

        // Removing the handler before adding it keeps a single subscription.
        webmPlayer.loopPointReached -= OnWEBMLoopPoint;
        webmPlayer.loopPointReached += OnWEBMLoopPoint;

        if (loopRoutine != null)
        {
            RunCoroutine.instance.StopCoroutine(loopRoutine);
        }

        SetVisibleStateBasedOnLevel();
    }

    /// <summary>
    /// When playback finishes with Delay set, the restart wait is drawn from [T(1-v), T(1+v)]; for
    /// example, T = 10 and v = 0.2 gives 8 to 12 seconds. The video pauses and may be hidden
    /// meanwhile. DestroyAfterOnePlay is checked independently, so both can happen.
    /// </summary>
    void OnVideoLoopEvent(MediaPlayer mp, MediaPlayerEvent.EventType e, ErrorCode code)
    {
        if (e == MediaPlayerEvent.EventType.FinishedPlaying)
        {
            if (myPreset.Delay)
            {
                float timer = Random.Range(myPreset.DelayTime - myPreset.DelayTime * myPreset.DelayVariance, myPreset.DelayTime + myPreset.DelayTime * myPreset.DelayVariance);
                // StartCoroutine is called directly so that the handle can be kept in loopRoutine.
                loopRoutine = RunCoroutine.instance.StartCoroutine(SetVideoActiveVideo(timer));

                myRenderer.GetComponent<MediaPlayer>().Pause();

                if (myPreset.DeactivateOnDelay)
                {
                    myRenderer.gameObject.GetComponent<MapObjectUpgrade>().SetVisibleState(false);
                }
            }

            if (myPreset.DestroyAfterOnePlay)
            {
                myRenderer.gameObject.SetActive(false);
                myPreset.Deleted();
                myRenderer.gameObject.GetComponent<MapObjectUpgrade>().Condemn(false);
            }
        }
    }

    /// <summary>
    /// The WEBM counterpart of OnVideoLoopEvent, raised each time the VideoPlayer reaches the end
    /// of its content.
    /// </summary>
    void OnWEBMLoopPoint(UnityEngine.Video.VideoPlayer source)
    {
        if (myPreset.Delay)
        {
            float timer = Random.Range(myPreset.DelayTime - myPreset.DelayTime * myPreset.DelayVariance, myPreset.DelayTime + myPreset.DelayTime * myPreset.DelayVariance);
            loopRoutine = RunCoroutine.instance.StartCoroutine(SetVideoActiveWEBM(timer));

            myRenderer.GetComponent<UnityEngine.Video.VideoPlayer>().Pause();

            if (myPreset.DeactivateOnDelay)
            {
                myRenderer.gameObject.GetComponent<MapObjectUpgrade>().SetVisibleState(false);
            }
        }

        if (myPreset.DestroyAfterOnePlay)
        {
            myRenderer.gameObject.SetActive(false);
            myPreset.Deleted();
            myRenderer.gameObject.GetComponent<MapObjectUpgrade>().Condemn(false);
        }
    }

    /// <summary>
    /// After the wait, level-based visibility is restored first (which may show the tile again),
    /// then the video is rewound and played.
    /// </summary>
    IEnumerator SetVideoActiveVideo(float duration)
    {
        yield return new WaitForSeconds(duration);

        SetVisibleStateBasedOnLevel();
        
        myRenderer.GetComponent<MediaPlayer>().Control.Seek(0);

        myRenderer.GetComponent<MediaPlayer>().Play();
    }

    /// <summary>
    /// Unlike the MediaPlayer version, this does not seek before playing.
    /// </summary>
    IEnumerator SetVideoActiveWEBM(float duration)
    {
        yield return new WaitForSeconds(duration);

        SetVisibleStateBasedOnLevel();

        myRenderer.GetComponent<UnityEngine.Video.VideoPlayer>().Play();
    }

    /// <summary>
    /// For example, preset level 2 on map level 1 calls AboveLevel, and preset level 0 calls
    /// BelowLevel.
    /// </summary>
    void SetVisibleStateBasedOnLevel()
    {
        if (myPreset.MapLevel == MapOptions.mapLevel)
        {
            AtLevel();
        }
        else if (myPreset.MapLevel > MapOptions.mapLevel)
        {
            AboveLevel();
        }
        else if (myPreset.MapLevel < MapOptions.mapLevel)
        {
            BelowLevel();
        }
    }

    /// <summary>
    /// Only the level directly above is drawn, at alpha 0.33, and only when upper-level
    /// transparency is on. Any other upper level is hidden and its playback stopped or paused.
    /// </summary>
    public void AboveLevel()
    {
        if (myPreset.MapLevel == MapOptions.mapLevel + 1 && MapOptions.upperLevelTransparency)
        {
            myRenderer.enabled = true;
            myRenderer.material.SetColor("_HueColor", new Color(myPreset.Hue, myPreset.Saturation, myPreset.Brightness, 0.33f));
            myRenderer.material.SetFloat("_ChromaKeyEnabled", (myPreset.ChromaKeyEnabled) ? 1 : 0);
            myRenderer.material.SetColor("_ChromaKey", myPreset.ChromaKeyColour);
            myRenderer.material.SetFloat("_ChromaKeyTolerance", myPreset.ChromaKeyTolerance);
        }
        else
        {
            myRenderer.enabled = false;
            // The MediaPlayer is checked first, and its Control may still be null before loading.
            if (myRenderer.GetComponent<MediaPlayer>() != null)
            {
                if (myRenderer.GetComponent<MediaPlayer>().Control != null)
                {
                    myRenderer.GetComponent<MediaPlayer>().Control.Stop();
                }
            }
            else if (myRenderer.GetComponent<UnityEngine.Video.VideoPlayer>() != null)
            {
                myRenderer.GetComponent<UnityEngine.Video.VideoPlayer>().Pause();
            }
        }

        // The layer filter can only turn an enabled renderer off, never turn a hidden one on.
        if (!myPreset.OnTerrainLayer && myRenderer.enabled)
            myRenderer.enabled = !MapOptions.onlyShowTerrain;
        else if (myPreset.OnTerrainLayer && myRenderer.enabled)
            myRenderer.enabled = !MapOptions.onlyShowObjectLayer;
    }

    /// <summary>
    /// Shows the tile at full preset opacity and resumes playback if the preset is marked playing.
    /// The layer filter at the end overrides the enable at the top.
    /// </summary>
    public void AtLevel()
    {
        myRenderer.enabled = true;
        myRenderer.material.SetColor("_HueColor", new Color(myPreset.Hue, myPreset.Saturation, myPreset.Brightness, myPreset.Opacity));
        myRenderer.material.SetFloat("_ChromaKeyEnabled", (myPreset.ChromaKeyEnabled) ? 1 : 0);
        myRenderer.material.SetColor("_ChromaKey", myPreset.ChromaKeyColour);
        myRenderer.material.SetFloat("_ChromaKeyTolerance", myPreset.ChromaKeyTolerance);

        if (myRenderer.GetComponent<UnityEngine.Video.VideoPlayer>() != null)
        {
            if (myPreset.VideoPlaying)
            {
                myRenderer.GetComponent<UnityEngine.Video.VideoPlayer>().Play();
            }
        }
        else if (myRenderer.GetComponent<MediaPlayer>() != null && !myRenderer.GetComponent<MediaPlayer>().Control.IsPlaying() && myPreset.VideoPlaying)
        {
            myRenderer.GetComponent<MediaPlayer>().Control.Play();
        }

        if (!myPreset.OnTerrainLayer)
            myRenderer.enabled = !MapOptions.onlyShowTerrain;
        else
            myRenderer.enabled = !MapOptions.onlyShowObjectLayer;
    }

    /// <summary>
    /// When lower levels are hidden, the tile is disabled and playback paused or stopped. Otherwise
    /// it is shown, with brightness lowered by 0.033 when darkenLowerLevel is set.
    /// </summary>
    public void BelowLevel()
    {
        if (MapOptions.hideLowerLevel)
        {
            myRenderer.enabled = false;
            if (myRenderer.GetComponent<UnityEngine.Video.VideoPlayer>() != null)
            {
                myRenderer.GetComponent<UnityEngine.Video.VideoPlayer>().Pause();
            }
            else
            {
                myRenderer.GetComponent<MediaPlayer>().Control.Stop();
            }
        }
        else
        {
            myRenderer.enabled = true;

            if (myRenderer.GetComponent<UnityEngine.Video.VideoPlayer>() != null)
            {
                if (myPreset.VideoPlaying)
                    myRenderer.GetComponent<UnityEngine.Video.VideoPlayer>().Play();
            }
            else if (myPreset.VideoPlaying)
            {
                myRenderer.GetComponent<MediaPlayer>().Control.Play();
            }

            myRenderer.material.SetColor("_HueColor", new Color(myPreset.Hue, myPreset.Saturation, myPreset.Brightness - ((MapOptions.darkenLowerLevel)? 0.033f : 0), myPreset.Opacity));
            myRenderer.material.SetFloat("_ChromaKeyEnabled", (myPreset.ChromaKeyEnabled) ? 1 : 0);
            myRenderer.material.SetColor("_ChromaKey", myPreset.ChromaKeyColour);
            myRenderer.material.SetFloat("_ChromaKeyTolerance", myPreset.ChromaKeyTolerance);

            if (!myPreset.OnTerrainLayer)
                myRenderer.enabled = !MapOptions.onlyShowTerrain;
            else
                myRenderer.enabled = !MapOptions.onlyShowObjectLayer;
        }
    }

    /// <summary>
    /// Handlers of both paths are removed, since either set may be subscribed after a fallback.
    /// Removing a delegate that is not subscribed has no effect in C#.
    /// </summary>
    public void OnRendererRemoved()
    {
        myPreset.OnVideoValuesChanged -= SetVideoProperties;
        myPreset.OnVideoValuesChanged -= SetWEBMProperties;
        MapOptions.OnMapAmbienceVolumeChanged -= SetWEBMProperties;
        MusicMasterSlider.OnVolumeGroupChanged -= VolumeSliderChangedWebM;
        MapOptions.OnMapAmbienceVolumeChanged -= SetVideoProperties;
        MusicMasterSlider.OnVolumeGroupChanged -= VolumeSliderChangedVid;
        myPreset.OnVideoReset -= ResetVideo;
    }

    public void ClearRenderer() {
        // Closes only the MediaPlayer's video.
        myRenderer.GetComponent<MediaPlayer>().CloseVideo();
    }

    public void HiddenUpdate(bool update)
    {
        if (myRenderer == null)
            return;

        // The renderer's enabled state is written only when it differs from the requested one.
        if (myRenderer.enabled != update)
        {
            myRenderer.enabled = update;
        }
    }

    /// <summary>
    /// Set on the first SetWEBMProperties call and read by ManualUpdate.
    /// </summary>
    bool isWEBM = false;

    /// <summary>
    /// For a looping WEBM, rewinds to time 0 once the frame reaches two before the end; with 300
    /// frames that is frame 298. With frameCount below 2, the ulong subtraction wraps around and
    /// the check never passes.
    /// </summary>
    void ManualUpdate()
    {
        if (isWEBM && myPreset.Loop)
        {
            var player = myRenderer.GetComponent<UnityEngine.Video.VideoPlayer>();

            if (player != null)
            {
                Debug.Log(player.frame + " -- " + player.frameCount);

                if ((ulong)player.frame >= player.frameCount - 2)
                {
                    Debug.Log("4");
                    Debug.Log("Manual loop point");

                    player.time = 0;
                }
            }
        }
    }

    public void UpdateCollider()
    {
    }
}
