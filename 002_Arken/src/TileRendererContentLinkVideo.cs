/*
 * Loads the video linked by a content-link tile preset and plays it looping and muted on the
 * tile's renderer. It then keeps the material's colour and chroma-key values, and playback, in
 * step with the map level being viewed. SetImage must run first: it stores the preset and
 * renderer, takes the note's icon video and starts one of two coroutines through RunCoroutine,
 * Unity's VideoPlayer for .webm paths and AVPro's MediaPlayer otherwise. If the VideoPlayer
 * reports an error, WEBMPlayerError sets webmLoadFailed, which stops the webm coroutine, destroys
 * that player and restarts loading through the MediaPlayer path. AboveLevel, AtLevel and
 * BelowLevel each branch on which player component the renderer's GameObject carries.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Networking;

using TMPro;
using RenderHeads.Media.AVProVideo;
using UnityEngine.Video;
using UnityEngine.UI;
using System.IO;
// This class holds the video renderer for content link tiles

public class TileRendererContentLinkVideo : ITileRenderer
{
    /// <summary>
    /// Set by SetImage and read by every other method, so SetImage must run before any of them.
    /// </summary>
    ArkenTilePresetContentLink myPreset;

    Renderer myRenderer;
    /// <summary>
    /// Records which material is on the renderer, so UpdateImageProperties reloads a material only
    /// when the preset's IgnoreTimeOfDay actually changes.
    /// </summary>
    bool ignoreTOD = false;
    /// <summary>
    /// Stopped through RunCoroutine when the video properties are applied, if it holds a routine.
    /// </summary>
    private Coroutine loopRoutine;
    /// <summary>
    /// Kept after SetImage so WEBMPlayerError can retry the same video with MediaPlayer.
    /// </summary>
    private ArkenVideo v;
    /// <summary>
    /// Written by WEBMPlayerError and polled by LoadWEBMFile between frames; reset at the start of
    /// each webm load.
    /// </summary>
    private bool webmLoadFailed = false;
         
    //All get information to give back needed data.
    #region Getters

    /// <summary>
    /// Returns the renderer this piece is using.
    /// </summary>
    /// <returns></returns>
    public Renderer MyRenderer()
    {
        return myRenderer;
    }
    #endregion

    /// <summary>
    /// Updates the images propreties yo correctly.
    /// </summary>
    public void UpdateImageProperties()
    {
        // Loading a material replaces the old one, so the property writes below always go to
        // whichever material is now on the renderer.
        if(myPreset.IgnoreTimeOfDay && !ignoreTOD)
        {
            myRenderer.material = Resources.Load("Materials/SingleTileNoLight") as Material;
            ignoreTOD = true;
        }
        else if(ignoreTOD && !myPreset.IgnoreTimeOfDay)
        {
            myRenderer.material = Resources.Load("Materials/SingleTile") as Material;
            ignoreTOD = false;
        }
        myRenderer.material.SetColor("_TintColor", myPreset.Tint);

        // Hue, saturation and brightness are packed into the colour's RGB. Alpha is 0.25 only when
        // hiddenContentTransparent is on and the preset is Hidden, otherwise Opacity: Hidden with
        // Opacity 0.8 gives 0.25 with the option on and 0.8 with it off.
        myRenderer.material.SetColor("_HueColor", new Color(myPreset.Hue, myPreset.Saturation, myPreset.Brightness, MapOptions.hiddenContentTransparent?(myPreset.Hidden ? 0.25f : myPreset.Opacity):myPreset.Opacity));

        myRenderer.material.SetFloat("_ChromaKeyEnabled", myPreset.ChromaKeyEnabled ? 1 : 0);
        myRenderer.material.SetColor("_ChromaKey", myPreset.ChromaKeyColour);
        myRenderer.material.SetFloat("_ChromaKeyTolerance", myPreset.ChromaKeyTolerance);
        myRenderer.material.SetColor("_ChromaKeyReplacementColour", myPreset.ChromaKeyReplacementColour);
        myRenderer.material.SetFloat("_ChromaKeyReplacementAlpha", myPreset.ChromaKeyReplacementAlpha);
    } 

    /// <summary>
    /// Sets the given image based on the preset.
    /// </summary>
    /// <param name="preset"></param>
    /// <param name="renderer"></param>
    public void SetImage(ArkenTilePresetBase preset, Renderer renderer)
    {
        Debug.Log("Setting image");
        myPreset = preset as ArkenTilePresetContentLink;

        // The preset stores the .rwmeta path and the note is looked up by the same path with the
        // .rwnote extension, e.g. "Maps/a.rwmeta" becomes "Maps/a.rwnote".
        ContentItem contentItem = ArkenLibraryUpgrade.GetContentForRelativeFilePath(myPreset.ContentPath.Replace(".rwmeta", ".rwnote"));
        Debug.Log("Content path found: " + contentItem);
        Debug.Log("Content type: " + contentItem.Content.GetType());
        // Only a note supplies the video; for other content v keeps whatever value it already had.
        if (contentItem.Content is ArkenNoteUpgrade) {
            Debug.Log(contentItem.As<ArkenNoteUpgrade>().NoteIcon.IconPath);
            Debug.Log(contentItem.As<ArkenNoteUpgrade>().NoteIconVideo);
            v = contentItem.As<ArkenNoteUpgrade>().NoteIconVideo;
        }

        Debug.Log("V set: " + v);
        Debug.Log("V Path: " + v.OriginalPath);

        myRenderer = renderer;
        // The check is case-insensitive, so "clip.WEBM" also takes the VideoPlayer path.
        if(v.OriginalPath.ToLower().EndsWith(".webm"))
        {
            RunCoroutine.instance.Begin(LoadWEBMFile(v, renderer.gameObject));
        }
        else
        {
            RunCoroutine.instance.Begin(LoadVideoFile(v, renderer.gameObject));
        }
        
        // Starts from the lit material; UpdateImageProperties then swaps in the unlit one when the
        // preset ignores time of day, and writes all colour and chroma-key values.
        renderer.material = (Resources.Load("Materials/SingleTile") as Material);
        UpdateImageProperties();
    }

    /// <summary>
    /// The error handler is subscribed before Prepare, so a failure while preparing diverts loading
    /// to LoadVideoFile.
    /// </summary>
    IEnumerator LoadWEBMFile(ArkenVideo vid, GameObject obj)
    {
        webmLoadFailed = false;
        Debug.Log("Loading WEBM");
        vid.LoadVideo();
        
        VideoPlayer player = obj.AddComponent<UnityEngine.Video.VideoPlayer>();
        player.errorReceived += WEBMPlayerError;

        yield return null;
        player.playOnAwake = true;
        player.isLooping = true;
        player.url = "file:///" + vid.VideoPath;
        player.Prepare();
        Debug.Log("sec 1");
        // Checked after Prepare and on each frame of the wait; once the flag is set this coroutine
        // exits and LoadVideoFile, started by the error handler, does the rest.
        if (webmLoadFailed) { yield break; }
        Debug.Log("sec 2");
        while (!player.isPrepared)
        {
            yield return null;
            if (webmLoadFailed) { break; }
        }
        Debug.Log("sec 3");
        if (webmLoadFailed) { yield break; }

        Debug.Log("sec 4");
        player.Play();
        while (!player.isPlaying)
        {
            yield return null;
        }
        Debug.Log("sec 5");
        // Auto-sizing happens only while the scale is still (1,1), so a scale the user set is
        // kept. Example: a 1000×500 pixel video gives 20×10 inches before conversion to unity
        // units.
        if (myPreset.Scale == new SVector2(1,1))
        {
            float x = UnitConversion.ConvertDistanceUnit((float)player.width / 50, UnitConversion.DistanceUnit.inch, UnitConversion.DistanceUnit.unity);
            float y = UnitConversion.ConvertDistanceUnit((float)player.height / 50, UnitConversion.DistanceUnit.inch, UnitConversion.DistanceUnit.unity);
            myPreset.SetScale(new SVector2(x, y), true);
        }
        obj.transform.localScale = myPreset.ScaleAsVector3;

        // Paired with LoadVideo at the start, once the player is already playing.
        vid.DeleteVideo();
        // Super-locked tiles get no collider unless the current user is an admin.
        if(!myPreset.SuperLocked || AccountManager.AdminUser)
        {
            obj.AddComponent<BoxCollider2D>();
        }

        
        SetWEBMProperties();
        Debug.Log("sec 6");
    }

    /// <summary>
    /// Destroying the failed VideoPlayer lets later GetComponent&lt;VideoPlayer&gt; checks find
    /// none and use the MediaPlayer branches. Destroy takes effect at the end of the frame, and the
    /// retry reuses v on the same GameObject.
    /// </summary>
    void WEBMPlayerError(VideoPlayer source, string message)
    {
        Debug.Log("Webm ERROR!");
        webmLoadFailed = true;
        source.errorReceived -= WEBMPlayerError;
        Object.Destroy(source);
        RunCoroutine.instance.Begin(LoadVideoFile(v, myRenderer.gameObject));
    }
    /// <summary>
    /// Uses the MediaPlayer already on the GameObject rather than adding one, and opens the file
    /// with autoplay on.
    /// </summary>
    IEnumerator LoadVideoFile(ArkenVideo vid, GameObject obj)
    {
        vid.LoadVideo();
        MediaPlayer player = obj.GetComponent< MediaPlayer> ();
        player.OpenVideoFromFile(MediaPlayer.FileLocation.AbsolutePathOrURL, vid.VideoPath, true);
        player.Control.SetLooping(true);
        player.Control.MuteAudio(true);

        // Waits in stages, for buffering to end, playback to start and a nonzero width to be
        // reported, so the size read below comes from the loaded video.
        while(player.Control.IsBuffering())
        {
            yield return null;
        }
        while (!player.Control.IsPlaying())
        {
            yield return null;
        }
        while (player.Info.GetVideoWidth() == 0)
        {
            yield return null;
        }
        if (myPreset.Scale == new SVector2(1, 1))
        {
            // Scale is (1,1) in this branch, so the multiply leaves the value unchanged. Example:
            // 1920×1080 pixels gives 38.4×21.6 inches before conversion.
            float x = UnitConversion.ConvertDistanceUnit((float)player.Info.GetVideoWidth() / 50 * myPreset.Scale.x, UnitConversion.DistanceUnit.inch, UnitConversion.DistanceUnit.unity);
            float y = UnitConversion.ConvertDistanceUnit((float)player.Info.GetVideoHeight() / 50 * myPreset.Scale.y, UnitConversion.DistanceUnit.inch, UnitConversion.DistanceUnit.unity);
            myPreset.SetScale(new SVector2(x, y), true);
        }
        
        while (!player.Control.IsPlaying())
        {
            yield return null;
        }
        obj.transform.localScale = myPreset.ScaleAsVector3;
        vid.DeleteVideo();
        if (!myPreset.SuperLocked || AccountManager.AdminUser)
        {
            obj.AddComponent<BoxCollider2D>();
        }

        SetVideoProperties();
    }



    /// <summary>
    /// Turns off AutoStart, makes sure playback runs, stops any pending loop routine and shows the
    /// object.
    /// </summary>
    void SetVideoProperties()
    {
        myRenderer.GetComponent<MediaPlayer>().m_AutoStart = false;
        if (!myRenderer.GetComponent<MediaPlayer>().Control.IsPlaying())
        {
            myRenderer.GetComponent<MediaPlayer>().Control.Play();
        }
        if (loopRoutine != null)
        {
            RunCoroutine.instance.StopCoroutine(loopRoutine);
        }
        myRenderer.gameObject.GetComponent<MapObjectUpgrade>().SetVisibleState(true);
    }

    /// <summary>
    /// A VideoPlayer takes priority; otherwise the MediaPlayer is rewound.
    /// </summary>
    public void ResetVideo()
    {
        if (myRenderer.GetComponent<VideoPlayer>())
        {
            myRenderer.GetComponent<VideoPlayer>().time = 0;
        }
        else
        {
            myRenderer.GetComponent<MediaPlayer>().Control.Seek(0f);
        }
    }

    /// <summary>
    /// After the delay, re-applies level visibility and then restarts the MediaPlayer from the
    /// beginning.
    /// </summary>
    IEnumerator SetVideoActiveVideo(float duration)
    {
        yield return new WaitForSeconds(duration);
        SetVisibleStateBasedOnLevel();
        myRenderer.GetComponent<MediaPlayer>().Control.Seek(0f);
        myRenderer.GetComponent<MediaPlayer>().Play();
    }

    /// <summary>
    /// Same as the MediaPlayer version, but resumes the VideoPlayer without rewinding.
    /// </summary>
    IEnumerator SetVideoActiveWEBM(float duration)
    {
        yield return new WaitForSeconds(duration);
        SetVisibleStateBasedOnLevel();
        myRenderer.GetComponent<VideoPlayer>().Play();
    }

    /// <summary>
    /// Example with mapLevel 2: a tile on level 2 is shown, one on level 3 only with
    /// upperLevelTransparency, one on level 4 never, and one on level 1 unless hideLowerLevel is
    /// set.
    /// </summary>
    void SetVisibleStateBasedOnLevel()
    {
        if (myPreset.MapLevel == MapOptions.mapLevel)
        {
            myRenderer.gameObject.GetComponent<MapObjectUpgrade>().SetVisibleState(true);
        }
        else if (myPreset.MapLevel > MapOptions.mapLevel)
        {
            if (MapOptions.upperLevelTransparency && myPreset.MapLevel == MapOptions.mapLevel + 1)
            {
                myRenderer.gameObject.GetComponent<MapObjectUpgrade>().SetVisibleState(true);
            }
            else
            {
                myRenderer.gameObject.GetComponent<MapObjectUpgrade>().SetVisibleState(false);
            }
        }
        else if (myPreset.MapLevel < MapOptions.mapLevel)
        {
            if(MapOptions.hideLowerLevel)
            {
                myRenderer.gameObject.GetComponent<MapObjectUpgrade>().SetVisibleState(false);
            }
            else
            {
                myRenderer.gameObject.GetComponent<MapObjectUpgrade>().SetVisibleState(true);
            }
        }
    }

    /// <summary>
    /// The VideoPlayer counterpart of SetVideoProperties.
    /// </summary>
    void SetWEBMProperties()
    {
        VideoPlayer player = myRenderer.GetComponent<VideoPlayer>();
        if (!player.isPlaying)
        {
            player.Play();
        }
        if (loopRoutine != null)
        {
            RunCoroutine.instance.StopCoroutine(loopRoutine);
        }
        myRenderer.gameObject.GetComponent<MapObjectUpgrade>().SetVisibleState(true);
    }

    /// <summary>
    /// Called when the current level is above the renderers level.
    /// </summary>
    public void AboveLevel()
    {
        // Only the level directly above, with transparency on, stays visible, at a fixed alpha of
        // 0.33 and not playing; the VideoPlayer is paused while the MediaPlayer is stopped.
        if(myPreset.MapLevel == MapOptions.mapLevel + 1 && MapOptions.upperLevelTransparency)
        {
            myRenderer.enabled = true;
            myRenderer.material.SetColor("_HueColor", new Color(myPreset.Hue, myPreset.Saturation, myPreset.Brightness, 0.33f));               
            if (myRenderer.GetComponent<VideoPlayer>() != null)
            {
                myRenderer.GetComponent<VideoPlayer>().Pause();
            }
            else
            {
                myRenderer.GetComponent<MediaPlayer>().Control.Stop();
            }
            myRenderer.material.SetFloat("_ChromaKeyEnabled", myPreset.ChromaKeyEnabled ? 1 : 0);
            myRenderer.material.SetColor("_ChromaKey", myPreset.ChromaKeyColour);
            myRenderer.material.SetFloat("_ChromaKeyTolerance", myPreset.ChromaKeyTolerance);
        }
        else
        {
            myRenderer.enabled = false;

            // This branch checks for MediaPlayer first and skips the stop when its Control is
            // null.
            if (myRenderer.GetComponent<MediaPlayer>() != null)
            {
                if(myRenderer.GetComponent<MediaPlayer> ().Control != null)
                {
                    myRenderer.GetComponent<MediaPlayer>().Control.Stop();
                }
            }
            else
            {
                myRenderer.GetComponent<VideoPlayer>().Stop();
            }
        }
            // Layer filters apply last and can override the visibility set above. A renderer that
            // is already enabled and not on the terrain layer hides under onlyShowTerrain. Every
            // other enabled renderer is decided by onlyShowObjectLayer; a renderer disabled above
            // stays disabled.
            if (!myPreset.OnTerrainLayer && myRenderer.enabled)
            {
                myRenderer.enabled = !MapOptions.onlyShowTerrain;
            }
            else if (myRenderer.enabled)
            {
                myRenderer.enabled = !MapOptions.onlyShowObjectLayer;
            }
    }

    /// <summary>
    /// Updatethe renderer when current level is at the renderers level.
    /// </summary>
    public void AtLevel()
    {
        // Restores the preset's full Opacity, ignoring the hidden-content alpha, and resumes
        // whichever player exists. The enabled value set here is overwritten by the layer filter
        // at the end.
        myRenderer.enabled = true;
        myRenderer.material.SetColor("_HueColor", new Color(myPreset.Hue, myPreset.Saturation, myPreset.Brightness, myPreset.Opacity));
        myRenderer.material.SetFloat("_ChromaKeyEnabled", myPreset.ChromaKeyEnabled ? 1 : 0);
        myRenderer.material.SetColor("_ChromaKey", myPreset.ChromaKeyColour);
        myRenderer.material.SetFloat("_ChromaKeyTolerance", myPreset.ChromaKeyTolerance);
        if (myRenderer.GetComponent<VideoPlayer>() != null)
        {
            if(!myRenderer.GetComponent<VideoPlayer> ().isPlaying)
            {
                myRenderer.GetComponent<VideoPlayer>().Play();
            }
        }
        else if (myRenderer.GetComponent<MediaPlayer>() != null && !myRenderer.GetComponent<MediaPlayer>().Control.IsPlaying())
        {
            myRenderer.GetComponent<MediaPlayer>().Control.Play();
        }
        // Tiles on the terrain layer hide under onlyShowObjectLayer, and all other tiles hide
        // under onlyShowTerrain.
        if (!myPreset.OnTerrainLayer)
        {
            myRenderer.enabled = !MapOptions.onlyShowTerrain;
        }
        else
        {
            myRenderer.enabled = !MapOptions.onlyShowObjectLayer;
        }
    }

    /// <summary>
    /// Updates the renderer when current level is below thwe renderers level.
    /// </summary>
    public void BelowLevel()
    {
        // With hideLowerLevel the tile is hidden and playback halted; otherwise it plays and, with
        // darkenLowerLevel, brightness drops by 0.033, e.g. 1.0 becomes 0.967.
        if (MapOptions.hideLowerLevel)
        {
            myRenderer.enabled = false;
            if (myRenderer.GetComponent<VideoPlayer>() != null)
            {
                myRenderer.GetComponent<VideoPlayer>().Pause();
            }
            else
            {
                myRenderer.GetComponent<MediaPlayer>().Control.Stop();
            }
        }
        else
        {
            myRenderer.enabled = true;
            if (myRenderer.GetComponent<VideoPlayer>() != null)
            {
                myRenderer.GetComponent<VideoPlayer>().Play();
            }
            else
            {
                myRenderer.GetComponent<MediaPlayer>().Control.Play();
            }
            myRenderer.material.SetColor("_HueColor", new Color(myPreset.Hue, myPreset.Saturation, myPreset.Brightness-(MapOptions.darkenLowerLevel?0.033f:0), myPreset.Opacity));
            myRenderer.material.SetFloat("_ChromaKeyEnabled", myPreset.ChromaKeyEnabled ? 1 : 0);
            myRenderer.material.SetColor("_ChromaKey", myPreset.ChromaKeyColour);
            myRenderer.material.SetFloat("_ChromaKeyTolerance", myPreset.ChromaKeyTolerance);
            // On lower levels only the onlyShowTerrain filter is applied, and only to tiles not on
            // the terrain layer.
            if (!myPreset.OnTerrainLayer)
            {
                myRenderer.enabled = !MapOptions.onlyShowTerrain;
            }
        }
    }

    /// <summary>
    /// Closes the video clears it for the renderer.
    /// </summary>
    public void ClearRenderer()
    {
        myRenderer.GetComponent<MediaPlayer>().CloseVideo();
    }

    /// <summary>
    /// Updates the hiddenstate of the video player. Used to show renderers that are hidden.
    /// </summary>
    /// <param name="update"></param>
    public void HiddenUpdate(bool update)
    {
        // Does nothing before SetImage has stored a renderer, and writes enabled only when the
        // value changes.
        if (myRenderer == null)
            return;

        if (myRenderer.enabled != update)
        {
            myRenderer.enabled = update;
        }
    }

    /// <summary>
    /// Called when the tile has been removed.
    /// </summary>
    public void OnRendererRemoved()
    {
    }

    /// <summary>
    /// Updates this pieces collider.
    /// </summary>
    public void UpdateCollider()
    {
    }
}
