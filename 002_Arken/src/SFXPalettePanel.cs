/*
 * Shows the unassigned tracks of one SFX palette and keeps that view in step with the palette.
 * Initialize moves the handlers for the palette's OnUnassignedTracksChanged event from the old
 * palette to the new one. Each change then saves the palette, refreshes its name and track count,
 * and rebuilds the track buttons. The buttons are built by a coroutine, one per frame, and a new
 * build stops the previous one.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Debug = UnityEngine.Debug;
using Text = TMPro.TextMeshProUGUI;

public class SFXPalettePanel : MonoBehaviour
{
    /// <summary>
    /// Assigned in Start, so it stays null until this panel's first frame.
    /// </summary>
    public static SFXPalettePanel instance;
    public Transform unassignedHolder;

    public Transform addContentButton;

    /// <summary>
    /// The palette passed to the last Initialize call, or null before the first call.
    /// UpdateInfoText saves this item.
    /// </summary>
    private ContentItem sfxPalette;

    public DrasavoText playlistNameText;
    public DrasavoText playlistAboutText;

    private Coroutine unassignedCoroutine;


    void Start()
    {
        instance = this;
    }

    public void Initialize(ContentItem p)
    {
        // Handlers are removed from the previous palette first, so that palette's changes no
        // longer rebuild or save this view.
        if (sfxPalette != null)
        {
            sfxPalette.As<SFXPalette>().OnUnassignedTracksChanged -= LoadUnassignedContent;
            sfxPalette.As<SFXPalette>().OnUnassignedTracksChanged -= UpdateInfoText;
        }

        sfxPalette = p;
        SFXPalette playlist = p.Content as SFXPalette;

        playlist.OnUnassignedTracksChanged += LoadUnassignedContent;
        playlist.OnUnassignedTracksChanged += UpdateInfoText;

        // Calling UpdateInfoText also saves the palette file, so opening a palette writes it once.
        UpdateInfoText();
        LoadAllContent();
    }

    private void OnDisable()
    {
        if (sfxPalette != null)
        {
            sfxPalette.As<SFXPalette>().OnUnassignedTracksChanged -= LoadUnassignedContent;
            sfxPalette.As<SFXPalette>().OnUnassignedTracksChanged -= UpdateInfoText;
        }
    }

    private void UpdateInfoText()
    {
        if (sfxPalette != null)
        {
            // The save happens here, so any change to the unassigned tracks is written to disk
            // straight away.
            FilesManager.SaveFile(sfxPalette);
        }

        if (playlistNameText != null)
        {
            playlistNameText.Text = sfxPalette.As<SFXPalette>().Name;
            playlistNameText.ignoreUIColours = true;
            playlistNameText.color = UISettings.UISelectedColor;
        }

        if (playlistAboutText != null)
        {
            playlistAboutText.Text = $"Created by {sfxPalette.As<SFXPalette>().Creator}, {sfxPalette.As<SFXPalette>().NoOfTracks} SFX";
        }
    }

    public ContentItem CurrentSFXPalette
    {
        get
        {
            return sfxPalette;
        }
    }

    private void LoadAllContent()
    {
        LoadUnassignedContent();
    }



    private void LoadUnassignedContent()
    {
        // Stops a build already in progress, so buttons from two builds cannot interleave in the
        // holder.
        if (unassignedCoroutine != null)
        {
            StopCoroutine(unassignedCoroutine);
        }
        UIUtilities.ClearButtons(unassignedHolder, "AddContentButton");
        unassignedCoroutine = StartCoroutine(LoadUnassignedContentOverTime());
    }


    private void ExternalTrackAdded(SFXPalette preset, ContentItem trackHolder)
    {
        if (trackHolder.Content == null)
        {

        }
    }

    private void TrackRemoved(SFXPalette preset, ContentItem trackHolder)
    {
        if (preset == (SFXPalette)sfxPalette.Content)
        {
            UIUtilities.RefreshLayout(unassignedHolder as RectTransform);
        }
    }

    /// <summary>
    /// The add-content button stays hidden while the buttons are built. Afterwards it is shown
    /// again and moved to the end of the holder.
    /// </summary>
    private IEnumerator LoadUnassignedContentOverTime()
    {
        if (addContentButton != null)
        {
            addContentButton.gameObject.SetActive(false);
        }

        foreach (KVPOrderedList<ContentItem>.KVPEntry<ContentItem> entry in (sfxPalette.Content as SFXPalette).AllUnassignedTracksOrdered)
        {
            if (entry.Value != null)
            {
                // The first pass only reads and discards each non-null entry's Content. Whatever
                // that getter does therefore runs before the first button is built or the first
                // frame is yielded.
                _ = entry.Value.Content;
            }
        }

        foreach (KVPOrderedList<ContentItem>.KVPEntry<ContentItem> entry in (sfxPalette.Content as SFXPalette).AllUnassignedTracksOrdered)
        {
            GameObject playlistContent = Instantiate(Resources.Load("Prefabs/UI/Files/SFX/UnassignedSFXButton") as GameObject, unassignedHolder);
            // Each button receives the entry's Order and its value along with the palette. A
            // divider follows each button, one frame later.
            playlistContent.GetComponent<UnassignedSFXButton>().Initialize(entry.Order, entry.Value, sfxPalette);
            
            yield return null;
            Instantiate(GameObjectReference.instance.t3Divider, unassignedHolder);
        }

        if (addContentButton != null)
        {
            addContentButton.gameObject.SetActive(true);
            addContentButton.SetAsLastSibling();
        }
    }
}
