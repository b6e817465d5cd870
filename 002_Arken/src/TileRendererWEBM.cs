/*
 * Plays a video file on a map tile and keeps the tile's material and playback in step with its
 * preset. SetImage checks that a loaded tile exists, starts the LoadVideoFile coroutine,
 * subscribes SetVideoProperties to the preset's video-change event and applies the material
 * settings. The coroutine later sizes the object, adds a collider and applies the playback
 * settings. AboveLevel, AtLevel and BelowLevel restyle the tile and show or hide it relative to
 * the viewed map level, then apply the terrain and object layer filters. OnRendererRemoved drops
 * the event subscription that SetImage made.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.Networking;
using UnityEngine.UI;
using UnityEngine.Video;
using UnityEngine.SceneManagement;
using Newtonsoft.Json;


public class TileRendererWEBM : ITileRenderer
{
    DrasavoTilePresetVideo myPreset;
    Renderer myRenderer;
    /// <summary>
    /// Records whether the no-light material is the one currently assigned, so
    /// UpdateImageProperties reloads a material only when IgnoreTimeOfDay actually changes.
    /// </summary>
    bool ignoreTOD = false;

    public Renderer MyRenderer()
    {
        return myRenderer;
    }

    public void UpdateImageProperties()
    {
        // Materials are swapped only when IgnoreTimeOfDay has changed; otherwise the current
        // material is reused.
        if (myPreset.IgnoreTimeOfDay && !ignoreTOD)
        {
            myRenderer.material = Resources.Load("Materials/SingleTileNoLight") as Material;
            ignoreTOD = true;
        }
        else if (ignoreTOD && !myPreset.IgnoreTimeOfDay)
        {
            myRenderer.material = Resources.Load("Materials/SingleTile") as Material;
            ignoreTOD = false;
        }

        myRenderer.material.SetColor("_TintColor", myPreset.Tint);
        // Hue, saturation, brightness and opacity are packed into the four channels of one colour
        // property.
        myRenderer.material.SetColor("_HueColor", new Color(myPreset.Hue, myPreset.Saturation, myPreset.Brightness, myPreset.Opacity));

        myRenderer.material.SetFloat("_ChromaKeyEnabled", myPreset.ChromaKeyEnabled ? 1 : 0);
        myRenderer.material.SetColor("_ChromaKey", myPreset.ChromaKeyColour);
        myRenderer.material.SetFloat("_ChromaKeyTolerance", myPreset.ChromaKeyTolerance);
        myRenderer.material.SetColor("_ChromaKeyReplacementColour", myPreset.ChromaKeyReplacementColour);
        myRenderer.material.SetFloat("_ChromaKeyReplacementAlpha", myPreset.ChromaKeyReplacementAlpha);
    }

    public void SetImage(DrasavoTilePresetBase preset, Renderer renderer)
    {
        // Returns after an alert when no loaded tile exists for the preset, leaving the renderer
        // and event subscription untouched.
        if (LoadedTiles.GetTileForPreset(preset) == null)
        {
            PromptManager.AlertPrompt("Error loading video: " + preset.PresetName);
            return;
        }

        // SetVideoProperties reads myPreset and myRenderer at the end of the coroutine, and both
        // are assigned just after the coroutine is started.
        RunCoroutine.instance.Begin(LoadVideoFile(preset, renderer.gameObject));
        myPreset = preset as DrasavoTilePresetVideo;
        myPreset.OnVideoValuesChanged += SetVideoProperties;
        myRenderer = renderer;
        renderer.material = Resources.Load("Materials/SingleTile") as Material;
        UpdateImageProperties();
    }

    IEnumerator LoadVideoFile(DrasavoTilePresetBase preset, GameObject obj)
    {
        DrasavoVideo vid = LoadedTiles.GetTileForPreset(preset).VideoContent;
        vid.LoadVideo();

        VideoPlayer player = obj.GetComponent<VideoPlayer>();
        player.url = "file:///" + vid.VideoPath;

        // Waits one frame at a time, first until the player is prepared and then until it is
        // playing; the video's pixel size is read only after both waits.
        while(!player.isPrepared)
        {
            yield return null;
        }

        while (!player.isPlaying)
        {
            yield return null;
        }

        // Only a preset still at the default scale of (1,1) is resized from the video. Each pixel
        // dimension is divided by 50 and treated as inches, so a 1920x1080 video becomes 38.4 by
        // 21.6 inches before conversion to Unity units.
        if (preset.Scale == new SVector2(1, 1))
        {
            float x = UnitConversion.ConvertDistanceUnit(((float)player.width / 50f), UnitConversion.DistanceUnit.inch, UnitConversion.DistanceUnit.unity);
            float y = UnitConversion.ConvertDistanceUnit(((float)player.height / 50f), UnitConversion.DistanceUnit.inch, UnitConversion.DistanceUnit.unity);
            preset.SetScale(new SVector2(x, y), true);
        }

        Debug.Log("PLayer values: " + player.width.ToString() + " -- " + player.height.ToString());

        player.isLooping = ((DrasavoTilePresetVideo)preset).Loop;
        obj.transform.localScale = preset.ScaleAsVector3;
        vid.DeleteVideo();

        // The collider is added unless the preset is super-locked; admin users get it either way.
        if (!preset.SuperLocked || AccountManager.AdminUser)
        {
            obj.AddComponent<BoxCollider2D>();
        }
        
        SetVideoProperties();
    }

    /// <summary>
    /// Applies the preset's sound, loop and playing settings to the VideoPlayer. It runs once when
    /// loading finishes and again on each OnVideoValuesChanged event, and it skips Play when the
    /// video is already playing.
    /// </summary>
    void SetVideoProperties()
    {
        VideoPlayer player = myRenderer.GetComponent<VideoPlayer>();
        player.SetDirectAudioVolume(0, myPreset.SoundEnabled ? myPreset.Volume : 0);
        player.isLooping = myPreset.Loop;
        if (!myPreset.VideoPlaying)
            player.Stop();
        else
        {
            if (!player.isPlaying) player.Play();
        }
    }

    public void AboveLevel()
    {
        // The tile is shown only when it sits exactly one level above the viewed level and
        // upper-level transparency is on, and then at a fixed alpha of 0.33. When viewing level 2,
        // a level-3 tile is shown, while a level-4 tile is hidden and paused.
        if (myPreset.MapLevel == MapOptions.mapLevel + 1 && MapOptions.upperLevelTransparency)
        {
            myRenderer.enabled = true;
            myRenderer.material.SetColor("_HueColor", new Color(myPreset.Hue, myPreset.Saturation, myPreset.Brightness, 0.33f));
            myRenderer.material.SetFloat("_ChromaKeyEnabled", myPreset.ChromaKeyEnabled ? 1 : 0);
            myRenderer.material.SetColor("_ChromaKey", myPreset.ChromaKeyColour);
            myRenderer.material.SetFloat("_ChromaKeyTolerance", myPreset.ChromaKeyTolerance);

            if (!myRenderer.GetComponent<VideoPlayer>().isPlaying && myPreset.VideoPlaying)
            {
                myRenderer.GetComponent<VideoPlayer>().Play();
            }
        }
        else
        {
            myRenderer.enabled = false;
            myRenderer.GetComponent<VideoPlayer>().Pause();
        }

        // The layer filters run only while the tile is still enabled, so they can hide it but
        // never re-show it. Terrain-layer tiles follow onlyShowObjectLayer, and all other tiles
        // follow onlyShowTerrain.
        if (!myPreset.OnTerrainLayer && myRenderer.enabled)
        {
            myRenderer.enabled = !MapOptions.onlyShowTerrain;
        }
        else if (myPreset.OnTerrainLayer && myRenderer.enabled)
        {
            myRenderer.enabled = !MapOptions.onlyShowObjectLayer;
        }
    }

    public void AtLevel()
    {
        myRenderer.enabled = true;
        myRenderer.material.SetColor("_HueColor", new Color(myPreset.Hue, myPreset.Saturation, myPreset.Brightness, myPreset.Opacity));

        myRenderer.material.SetFloat("_ChromaKeyEnabled", myPreset.ChromaKeyEnabled ? 1 : 0);
        myRenderer.material.SetColor("_ChromaKey", myPreset.ChromaKeyColour);
        myRenderer.material.SetFloat("_ChromaKeyTolerance", myPreset.ChromaKeyTolerance);

        if (!myRenderer.GetComponent<VideoPlayer>().isPlaying && myPreset.VideoPlaying)
        {
            myRenderer.GetComponent<VideoPlayer>().Play();
        }

        if (!myPreset.OnTerrainLayer)
        {
            myRenderer.enabled = !MapOptions.onlyShowTerrain;
        }
        else
        {
            myRenderer.enabled = !MapOptions.onlyShowObjectLayer;
        }
    }

    public void BelowLevel()
    {
        if (MapOptions.hideLowerLevel)
        {
            myRenderer.enabled = false;
            myRenderer.GetComponent<VideoPlayer>().Stop();
            return;
        }
        else
        {
            myRenderer.enabled = true;
            if (myPreset.VideoPlaying)
                myRenderer.GetComponent<VideoPlayer>().Play();
            // Darkening lowers brightness by 0.033, so 0.5 becomes 0.467; opacity stays at the
            // preset's value.
            myRenderer.material.SetColor("_HueColor", new Color(myPreset.Hue, myPreset.Saturation, myPreset.Brightness - (MapOptions.darkenLowerLevel ? 0.033f : 0), myPreset.Opacity));

            myRenderer.material.SetFloat("_ChromaKeyEnabled", myPreset.ChromaKeyEnabled ? 1 : 0);
            myRenderer.material.SetColor("_ChromaKey", myPreset.ChromaKeyColour);
            myRenderer.material.SetFloat("_ChromaKeyTolerance", myPreset.ChromaKeyTolerance);
        }

        if (!myPreset.OnTerrainLayer)
        {
            myRenderer.enabled = !MapOptions.onlyShowTerrain;
        }
        else
        {
            myRenderer.enabled = !MapOptions.onlyShowObjectLayer;
        }
    }

    public void OnRendererRemoved()
    {
        // Removes the handler added in SetImage so that preset changes no longer reach this
        // renderer.
        myPreset.OnVideoValuesChanged -= SetVideoProperties;
    }

    public void ClearRenderer()
    {
        myRenderer.GetComponent<VideoPlayer>().Stop();
    }

    public void HiddenUpdate(bool update)
    {
        // Guards against calls made before SetImage has assigned a renderer, and sets enabled only
        // when the value differs.
        if (myRenderer == null)
        {
            return;
        }
        
        if (myRenderer.enabled != update)
            myRenderer.enabled = update;
    }

    public void UpdateCollider()
    {
    }
}
