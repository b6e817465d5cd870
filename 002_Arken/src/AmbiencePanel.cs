/*
 * Shows and edits one ambience preset at a time. Initialize unwraps a linked item, saves the
 * previously open preset and takes it out of AmbiencePlayer, then adds the new one. It fills the
 * name, about and volume controls and subscribes to the preset's track events and to file moves
 * and renames, then rebuilds the track buttons one per frame. When the open file is moved or
 * renamed, FileMoved reinitializes from the new path without saving the old one. The open preset
 * and the savePrevious flag are the state these steps share.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using TMPro;

public class AmbiencePanel : MonoBehaviour
{
    //This is a single instance UI - maintain a singleton
    public static AmbiencePanel instance;

    public Transform holder;
    public Transform addContentButton;

    public ArkenSlider defaultVolumeSlider;

    ContentItem ambiencePreset;
    /// <summary>
    /// Cleared only by FileMoved, so the next Initialize skips saving the preset under its old
    /// path; Initialize sets it back to true afterwards.
    /// </summary>
    bool savePrevious = true;

    public ArkenText playlistNameText, playlistAboutText;

    Dictionary<int, ArkenButton> content; // Holding all the loaded buttons

    #region Public methods

    private void Awake()
    {
        // Holds whichever panel ran Awake last.
        instance = this;
    }

    public void Initialize(ContentItem p)
    {
        // A link item wraps the real preset item, so one level is unwrapped first; opening a link
        // and opening its target then reach the same check below.
        if(p.Content is ContentItem)
            p = p.Content as ContentItem;
        // Reopening the item already shown does nothing, so the buttons are not rebuilt and the
        // file is not saved.
        if (p == ambiencePreset)
            return;

        if (ambiencePreset != null)
        {
            if(savePrevious)
                FilesManager.SaveFile(ambiencePreset); // Save what was there before
            // The outgoing preset leaves the player before the new one is added, and its track
            // events are unsubscribed so they stop reaching this panel.
            AmbiencePlayer.RemoveActiveAmbience(ambiencePreset);
            Debug.Log("Ambience removed: " + ambiencePreset);

            (ambiencePreset.Content as AmbiencePreset).OnTrackAdded -= ExternalTrackAdded;
            (ambiencePreset.Content as AmbiencePreset).OnTrackRemoved -= TrackRemoved;
        }

        savePrevious = true; // Default is to save it

        ambiencePreset = p;
        AmbiencePlayer.AddActiveAmbience(p, true);
        Debug.Log("Ambience added: " + p);

        AmbiencePreset preset = p.Content as AmbiencePreset;

        playlistNameText.Text = preset.Name;
        // For a preset by "X" holding 5 tracks this reads "Created by X, 5 ambience".
        playlistAboutText.Text = string.Format("Created by {0}, {1} ambience", preset.Creator, preset.AllTracks.Count);
        defaultVolumeSlider.value = preset.DefaultVolume;

        preset.OnTrackAdded += ExternalTrackAdded;
        preset.OnTrackRemoved += TrackRemoved;
        // Removed before being added so each Initialize keeps a single subscription; OnDestroy
        // removes it.
        FilesManager.OnFileMoved -= FileMoved;
        FilesManager.OnFileRenamed -= FileMoved;
        FilesManager.OnFileMoved += FileMoved;
        FilesManager.OnFileRenamed += FileMoved;

        LoadContent();
    }

    void FileMoved(string from, string to)
    {
        Debug.Log("File moved from:\n" + from + "\nTo:\n" + to);
        // Compares full paths, so only a move or rename of the open preset matters; other files
        // are ignored.
        if(ambiencePreset.FullFilePath == from)
        {
            savePrevious = false;
            Initialize(ArkenLibraryUpgrade.GetContentForFilepath(to, false));
        }
    }

    public ContentItem CurrentAmbience
    {
        get { return ambiencePreset; }
    }

    // Destroys all the buttons (if any) and creates them again
    void LoadContent()
    {
        // Stops a load still in progress, so buttons for the previous preset are not added after
        // the holder is cleared.
        StopAllCoroutines();

        content = new Dictionary<int, ArkenButton>();
        // Every child except the AddContentButton is cleared.
        UIUtilities.ClearButtons(holder, new string[1] { "AddContentButton" });
        StartCoroutine(LoadContentOverTime());
    }

    void ExternalTrackAdded(AmbiencePreset preset, ContentItem trackHolder)
    {
        try
        {
            AmbienceTrack track = trackHolder.Content as AmbienceTrack;

            GameObject trackObj = Instantiate(GameObjectReference.instance.ambienceTrackButton, holder);
            // A track added from elsewhere starts out not set to play.
            track.SetToPlay(false);
            trackObj.GetComponent<AmbienceTrackButton>().Initialize(trackHolder, ambiencePreset);

            // The new button was placed last, so the add button is moved back behind it.
            addContentButton.SetAsLastSibling();
        }
        catch (System.Exception e)
        {
            Debug.Log("Ambience preset External Track Added crash!");
            Debug.Log("Ambience track: " + trackHolder);
            Debug.Log("Track contnet: " + trackHolder.Content);
            Debug.Log("Preset: " + preset);
            Debug.Log("Add content button: " + addContentButton);
            // Logs the objects involved and then rethrows, so the failure still propagates to the
            // caller.
            throw e;
        }
        
    }

    void TrackRemoved(AmbiencePreset preset, ContentItem trackHolder)
    {
        if(preset == (ambiencePreset.Content as AmbiencePreset)) //Looks a bit funny but the overloaded equality operator changes the way this is compared, meaning equal presets can be compared successfully
            UIUtilities.RefreshLayout(holder as RectTransform);
    }

    public void SetDefaultVolume(float volume)
    {
        // With no preset open, slider changes are ignored.
        if (ambiencePreset == null)
            return;
        (ambiencePreset.Content as AmbiencePreset).SetDefaultVolume(volume);
        (ambiencePreset.Content as AmbiencePreset).SetVolume(volume);
    }

    #endregion

    #region Private methods

    //Instantiate a button for each track in the preset - done over time to reduce impact on FPS
    IEnumerator LoadContentOverTime()
    {
        // Hidden while buttons stream in; it is shown again and moved last once every track has a
        // button.
        addContentButton.gameObject.SetActive(false);//Deal with this later
        List<ContentItem> allTracks = (ambiencePreset.Content as AmbiencePreset).AllTracks;

        foreach (ContentItem track in allTracks)
        {
            Instantiate(GameObjectReference.instance.ambienceTrackButton, holder).GetComponent<AmbienceTrackButton>().Initialize(track, ambiencePreset);
            // One button per frame: a preset with 20 tracks takes 20 frames to fill.
            yield return null;
        }
        addContentButton.gameObject.SetActive(true);
        addContentButton.SetAsLastSibling();
    }

    private void OnDestroy()
    {
        AmbiencePlayer.RemoveActiveAmbience(ambiencePreset);
        FilesManager.OnFileMoved -= FileMoved;
        FilesManager.OnFileRenamed -= FileMoved;
    }

    #endregion
}
