/*
 * Builds thumbnails for video tiles by opening each queued video in an AVPro Video media player
 * and waiting until it reports a size and stops buffering. One frame is then extracted, saved as
 * PNG into both the tile and its .rwmeta file, and the player is closed. Tiles are queued by
 * LoadTileThumbnail and picked up by ManualUpdate, which runs on the EverythingManager update
 * event. A video that raises a player error is closed and its video data deleted, and an alert
 * follows once the queue empties. ToolkitQuitting nulls the queue, which ManualUpdate treats as
 * the signal to stop.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using SimpleFileBrowser;
using UnityEngine;
using UnityEngine.Video;
using Object = UnityEngine.Object;

/// <summary>
/// Turns queued video tiles into thumbnails one at a time. thumbnailLoaded is the gate: it is false
/// while a frame is being processed and becomes true again when SetVideoThumbnail finishes or the
/// video fails to open.
/// </summary>
public class VideoThumbnailGenerator : MonoBehaviour
{
    /// <summary>
    /// Holds the instance that ran Awake last.
    /// </summary>
    public static VideoThumbnailGenerator instance;

    public RenderHeads.Media.AVProVideo.MediaPlayer mp;
    private bool thumbnailLoaded = true;
    private ContentItem currentTile;
    private bool errorOccurred;
    public Texture2D frame;

    /// <summary>
    /// Created in Start, so tiles can only be queued after Start has run.
    /// </summary>
    private Queue<ContentItem> queuedTiles;
    
    void Awake()
    {
        instance = this;
        EverythingManager.OnUpdate += ManualUpdate;
    }

    public void Start()
    {
        queuedTiles = new Queue<ContentItem>();
    }

    public void ToolkitQuitting()
    {
        StopAllCoroutines();
        queuedTiles = null;
    }

    void ManualUpdate()
    {
        // After quitting the queue is null, so this return keeps Count from being read.
        if (Quit.quitting && queuedTiles == null)
        {
            return;
        }

        // Only one ProcessFrame runs at a time, and each update starts at most one.
        if (!thumbnailLoaded || queuedTiles.Count <= 0)
        {
            return;
        }

        // Cleared for each video, so the alert appears only when the video that empties the queue
        // fails.
        errorOccurred = false;

        Debug.Log("Starting thumbnail load");
        
        thumbnailLoaded = false;
        StartCoroutine(ProcessFrame());
    }

    IEnumerator ProcessFrame()
    {
        Debug.Log("Processing frame");
        
        currentTile = queuedTiles.Dequeue();
        currentTile.As<DrasavoTileUpgrade>().VideoContent.LoadVideo();
        mp.OpenVideoFromFile(RenderHeads.Media.AVProVideo.MediaPlayer.FileLocation.AbsolutePathOrURL, currentTile.As<DrasavoTileUpgrade>().VideoContent.VideoPath, true);
        Debug.Log("Video opened");
        mp.Play();
        Debug.Log("Video playing");
        // Width 0 means the video has not opened yet; each frame checks for quitting and for a
        // player error.
        while (mp.Info.GetVideoWidth() == 0)
        {
            yield return null;

            if (Quit.quitting || mp == null)
            {
                yield break;
            }

            // On error the player is closed, the tile's video data is deleted and the gate
            // reopens, so the next queued tile can start.
            if (mp.Control.GetLastError() != RenderHeads.Media.AVProVideo.ErrorCode.None)
            {
                errorOccurred = true;
                mp.Stop();
                mp.CloseVideo();
                currentTile.As<DrasavoTileUpgrade>().VideoContent.DeleteVideo();
                currentTile.As<DrasavoTileUpgrade>().VideoContent.DeleteVideoRAW();
                currentTile = null;
                thumbnailLoaded = true;
                ErrorTest();
                yield break;
            }
        }
        
        while (mp.Control.IsBuffering())
        {
            yield return null;

            if (Quit.quitting || mp == null)
            {
                yield break;
            }
        }
        
        Debug.Log("Video width set and buffered");
        mp.Player.Render();
        Debug.Log("Video rendered");
        yield return null;

        if (Quit.quitting || mp == null)
        {
            yield break;
        }

        // The texture matches the video's own width and height, in ARGB32 without mipmaps.
        frame = new Texture2D(mp.Info.GetVideoWidth(), mp.Info.GetVideoHeight(), TextureFormat.ARGB32, false);
        yield return new WaitForSeconds(0.1f);
        
        if (Quit.quitting || mp == null)
        {
           yield break;
        }
        
        Debug.Log("Frame created");
        frame = mp.ExtractFrame(frame, -1f, true, 1000, 100);
        Debug.Log("Frame extracted");
        yield return null;
        
        if (Quit.quitting || mp == null)
        {
            yield break;
        }

        SetVideoThumbnail(frame);
        
        mp.Stop();

        yield return new WaitForSeconds(0.1f);
        
        GC.Collect();
        Resources.UnloadUnusedAssets();
    }
    
    void ErrorTest()
    {
        // Alerts only when the queue is empty and the latest video failed; an open import panel is
        // refreshed as well.
        if(queuedTiles.Count == 0 && errorOccurred)
        {
            PromptManager.AlertPrompt("One or more of your files failed to import.\nThis is likely due to an unsupported codec.\n\nThese files have been removed from your import queue");

            if (ImportPanel.instance != null)
            {
                ImportPanel.instance.Refresh();
            }
        }
    }

    public void LoadTileThumbnail(ContentItem tile)
    {
        Debug.Log("Beginning thumbnail set: " + tile);
        queuedTiles.Enqueue(tile);
    }

    void SetVideoThumbnail(Texture2D frame)
    {
        Debug.Log("Setting video thumbnail!");
        DrasavoImage thumb = new DrasavoImage();
        Debug.Log(frame);
        // The frame is stored as PNG bytes.
        thumb.SetTexRAW(frame.EncodeToPNG(), -1, -1, frame.format);
        
        currentTile.As<DrasavoTileUpgrade>().SetThumbnail(thumb);

        // The tile's metadata sits beside it under the .rwmeta extension; e.g. "a/clip.ext"
        // becomes "a/clip.rwmeta".
        ContentItem target = DrasavoLibraryUpgrade.GetContentForFilepath(Utilities.ReplaceExtension(currentTile.FullFilePath, ".rwmeta"));
        // Without metadata only the tile keeps the thumbnail; the player closes and the gate
        // reopens without saving or calling ErrorTest.
        if (target == null)
        {
            mp.Stop();
            mp.CloseVideo();
            currentTile.As<DrasavoTileUpgrade>().VideoContent.DeleteVideo();
            currentTile.As<DrasavoTileUpgrade>().VideoContent.DeleteVideoRAW();
            GC.Collect();
            Resources.UnloadUnusedAssets();
            currentTile = null;
            thumbnailLoaded = true;
            return;
        }

        DrasavoTileMeta tileMeta = target.As<DrasavoTileMeta>();
        
        tileMeta.SetThumbnail(thumb);
        tileMeta.SetThumbnailScale(currentTile.As<DrasavoTileUpgrade>().ThumbnailScale);
        // Both the tile and its meta are saved, the meta under the .rwmeta path.
        FilesManager.SaveFile(currentTile);
        FilesManager.SaveFile(tileMeta, Utilities.ReplaceExtension(currentTile.FullFilePath, ".rwmeta"));
        
        mp.Stop();
        mp.CloseVideo();
        tileMeta.CallUIRefresh();
        currentTile.As<DrasavoTileUpgrade>().VideoContent.DeleteVideo();
        currentTile.As<DrasavoTileUpgrade>().VideoContent.DeleteVideoRAW();
        GC.Collect();
        Resources.UnloadUnusedAssets();
        // ClearFile runs before currentTile is nulled because it needs the tile's path.
        DrasavoLibraryUpgrade.ClearFile(currentTile.FullFilePath);
        currentTile = null;
        thumbnailLoaded = true;
        
        ErrorTest();
    }
}
