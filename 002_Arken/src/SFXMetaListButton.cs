/*
 * Shows one sound effect's audio metadata as a row in a list, plays it, and builds its right-click
 * menu. Initialize fills the labels and subscribes to static playback and file events. Those
 * handlers keep the play button in step with OnceOffSFXPlay, destroy the row when its file is
 * deleted, and re-run Initialize with the same number when its file is renamed. ToggleTracks
 * inserts a sibling list of SFXMetaListTrackBtn rows directly below this row, and each of those
 * calls back into PlaySpecificTrack. OnDestroy removes the subscriptions and that list.
 */
using System.Collections.Generic;
using UnityEngine;
using TMPro;
using UnityEngine.Events;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class SFXMetaListButton : MonoBehaviour, IPointerClickHandler, IDragHandler
{
    public TextMeshProUGUI sfxNameText;

    public DrasavoText sfxCategoryText;
    public DrasavoText orderText;
    public GameObject playButton;
    public GameObject numberIndicator;
    public Transform arrow;

    /// <summary>
    /// The expanded track list, placed under the same parent as this row. It is null while
    /// collapsed, and ToggleTracks uses that to decide whether to open or close.
    /// </summary>
    GameObject nest;

    ContentItem content;

    /// <summary>
    /// Kept so that a rename can re-run Initialize with the same displayed number.
    /// </summary>
    int order;

    /// <summary>
    /// Static and shared by every row. It is raised with the played item after PlaySFX or
    /// PlaySpecificTrack spawns a player.
    /// </summary>
    public static ContentItemEvent OnSFXPlayed;

    /// <summary>
    /// Expects c.Content to be a DrasavoAudioMeta; with any other type, meta is null and meta.Name
    /// throws. Each call adds another subscription to the four static events, so a second call
    /// without unsubscribing makes every handler run twice.
    /// </summary>
    public void Initialize(ContentItem c, int number)
    {
        content = c;
        DrasavoAudioMeta meta = c.Content as DrasavoAudioMeta;
        GetComponent<DrasavoTextImageButton>().Text = meta.Name;

        sfxCategoryText.Text = meta.Category;
        orderText.Text  = number.ToString();
        order = number;
        // Both playback events use the same handler, which re-reads whether this item is playing
        // rather than relying on which event fired.
        OnceOffSFXPlay.OnTrackEnded += SetPlayButtonState;
        OnceOffSFXPlay.OnTrackStarted += SetPlayButtonState;
        FilesManager.OnFileDeleted += RemoveFile;
        FilesManager.OnFileRenamed += RenameFile;
    }

    void RemoveFile(string file)
    {
        // The comparison is by full path, so each row reacts only to its own file.
        if (file == content.FullFilePath)
        {
            Destroy(gameObject);
        }
    }

    void RenameFile(string old, string newFile)
    {
        if (content.FullFilePath == old)
        {
            // Unsubscribes first because Initialize subscribes again; without this, every handler
            // would stay attached twice after a rename.
            OnceOffSFXPlay.OnTrackEnded -= SetPlayButtonState;
            OnceOffSFXPlay.OnTrackStarted -= SetPlayButtonState;
            FilesManager.OnFileDeleted -= RemoveFile;
            FilesManager.OnFileRenamed -= RenameFile;

            // Fetches the content for the new path from the library, so the row shows the renamed
            // file's metadata but keeps its number.
            Initialize(DrasavoLibraryUpgrade.GetContentForFilepath(newFile), order);
        }
    }

    public ContentItem Content {
        get { return content; }
        private set { }
    }

    void SetPlayButtonState()
    {
        // toggledOn is true only while OnceOffSFXPlay reports this content as playing;
        // RefreshButton then redraws the button.
        playButton.GetComponent<DrasavoButton>().toggledOn = OnceOffSFXPlay.TrackIsPlaying(content);
        playButton.GetComponent<DrasavoButton>().RefreshButton();
    }

    void SongChanged(ContentItem item)
    {
    }

    /// <summary>
    /// Clears the file selection, then spawns a fresh one-off player for this item with -1 as the
    /// track argument, where PlaySpecificTrack passes a chosen index.
    /// </summary>
    public void PlaySFX()
    {
        FileSelection.DeselectAll();

		GameObject s = Instantiate(GameObjectReference.instance.oneOffSFXObject);
        s.GetComponent<OnceOffSFXPlay>().Initialize(content, -1, true);

        if (OnSFXPlayed != null)
        {
            OnSFXPlayed.Invoke(content);
        }
    }

    public void Stop()
    {
        // Does nothing until Initialize has set content.
        if (content != null)
        {
            OnceOffSFXPlay.StopSFXIfNotAmbience(content);
        }
    }

    /// <summary>
    /// Works as a toggle: if this item is already the playing preview, the call only stops it.
    /// Otherwise any current preview is stopped first, and a new player is spawned for track val.
    /// </summary>
    public void PlaySpecificTrack(int val)
    {
        if (OnceOffSFXPlay.TrackIsPlaying(content) && OnceOffSFXPlay.PreviewTrack == content)
        {
            OnceOffSFXPlay.StopPreviewSFX();
            return;
        }
        else
        {
            OnceOffSFXPlay.StopPreviewSFX();
        }

		GameObject s = Instantiate(GameObjectReference.instance.oneOffSFXObject);
        s.GetComponent<OnceOffSFXPlay>().Initialize(content, val, true);


        if (OnSFXPlayed != null)
        {
            OnSFXPlayed.Invoke(content);
        }
    }

    /// <summary>
    /// Opens the track list when nest is null and closes it otherwise. The arrow turns to 90
    /// degrees when open and to 270 when closed.
    /// </summary>
    public void ToggleTracks()
    {
        if (nest == null)
        {
            nest = Instantiate(GameObjectReference.instance.musicTrackNest, transform.parent);
            nest.transform.GetChild(0).GetComponent<DrasavoGridLayout>().SetStartSizes(new Vector2(350, 100), new Vector2(47.5f, 12));
            // Moves the list right after this row among its siblings, so the tracks appear
            // directly beneath it.
            nest.transform.SetSiblingIndex(transform.GetSiblingIndex() + 1);

            // The track count comes from the library content at this item's path with its
            // extension replaced by .rwfile, read as a DrasavoAudio, not from the metadata item
            // itself.
            DrasavoAudio audio = DrasavoLibraryUpgrade.GetContentForFilepath(Utilities.ReplaceExtension(content.FullFilePath, ".rwfile")).As<DrasavoAudio>();
            for (int i = 0; i < audio.NoOfTracks; i++)
            {
                GameObject track = Instantiate(Resources.Load("Prefabs/UI/Files/SFXMetaTrackButton"), nest.transform.GetChild(0)) as GameObject;
                // Each button gets its zero-based index i, which it later passes back to
                // PlaySpecificTrack.
                track.GetComponent<SFXMetaListTrackBtn>().Initialize(this, i);
            }

            UIUtilities.RefreshLayout(nest.transform as RectTransform);

            arrow.eulerAngles = new Vector3(0, 0, 90);
        }
        else
        {
            // Uses DestroyImmediate because Destroy is deferred to the end of the frame, and the
            // layout rebuild that follows would still include the nest.
            DestroyImmediate(nest);
            nest = null;
            LayoutRebuilder.ForceRebuildLayoutImmediate(transform.parent as RectTransform);
            arrow.eulerAngles = new Vector3(0, 0, 270);
        }
    }

    public void OnPointerClick(PointerEventData eventData)
    {
        // A left click plays only when InputManager reports a double click; a single left click
        // does nothing here.
        if (eventData.button == PointerEventData.InputButton.Left)
        {
            if (InputManager.doubleLeftClicked)
            {
                PlaySFX();
            }
        }
        else if (eventData.button == PointerEventData.InputButton.Right)
        {
            RightClickMenu2 options = UIUtilities.RightClickMenu("SFX options");
            DrasavoAudioMeta audio = content.Content as DrasavoAudioMeta;

            // 'Go to Pack' button
            if (FileSelection.SelectedContent.Count == 1)
            {
                DrasavoAudioMeta meta = content.Content as DrasavoAudioMeta;

                if (!string.IsNullOrEmpty(meta.Pack))
                {
                    // The target is a ContentItem with an empty path that wraps the pack metadata,
                    // looked up by pack and creator.
                    options.SetCustomButton("Go to Pack", new RightClickProperty("go to pack", new ContentItem("", DrasavoLibraryUpgrade.GetPackMeta(meta.Pack, meta.Creator), false), $"Pack: {meta.Pack} by {meta.Creator}"));
                    options.AddDivider();
                }
            }
            // The label and action of the star entry follow the current Starred flag.
            if (audio.Starred)
            {
                options.SetCustomButton("Un-star SFX", new RightClickProperty("unstar"));
            }
            else
            {
                options.SetCustomButton("Star SFX", new RightClickProperty("star"));
            }
            options.AddDivider();

            RightClickOptionsBaseMeta.RightClickOptions(options);

            // Ambience
            options.SetCustomButton($"Add to Ambience", new RightClickProperty(""));
            // Gathers every folder level that holds an ambience preset as a '|'-joined key; each
            // level gets its own entry with an empty action after the loop.
            List<string> ambienceFolders = new List<string>();
            foreach (ContentItem ambience in DrasavoLibraryUpgrade.GetContentForType("AmbiencePreset"))
            {
                // path becomes the preset's location relative to its pack's base folder. Example:
                // for creator C, pack P and relative path Forest/Night/Rain, path becomes
                // Forest/Night/, splits into Forest, Night and an empty part, and adds |C, |C|P,
                // |C|P|Forest and |C|P|Forest|Night.
                string path = ambience.FullFilePath.Substring(FilePathLocation.ReturnAmbiencePresetBasePath(ambience.As<AmbiencePreset>().Pack, ambience.As<AmbiencePreset>().Creator).Length);
                if (path.LastIndexOf('/') >= 0)
                {
                    path = path.Substring(0, path.LastIndexOf('/')) + '/';
                }
                else
                {
                    // A preset directly in the base folder has no subfolders, so only the creator
                    // and pack levels are added.
                    path = "";
                }
                string[] subfolders = path.Split('/');
                string currentPath = "|" + ambience.As<AmbiencePreset>().Creator + "|" + ambience.As<AmbiencePreset>().Pack;

                // The Contains checks keep each folder key once, even when several presets share
                // it.
                if (!ambienceFolders.Contains($"|{ambience.As<AmbiencePreset>().Creator}"))
                {
                    ambienceFolders.Add($"|{ambience.As<AmbiencePreset>().Creator}");
                }

                if (!ambienceFolders.Contains($"|{ambience.As<AmbiencePreset>().Creator}|{ambience.As<AmbiencePreset>().Pack}"))
                {
                    ambienceFolders.Add($"|{ambience.As<AmbiencePreset>().Creator}|{ambience.As<AmbiencePreset>().Pack}");
                }

                for (int i = 0; i < subfolders.Length; i++)
                {
                    // Skips the empty last part that the trailing '/' leaves after Split.
                    if (subfolders[i].Length > 0)
                    {
                        currentPath += $"|{subfolders[i]}";
                        if (!ambienceFolders.Contains(currentPath))
                        {
                            ambienceFolders.Add(currentPath);
                        }
                    }
                }

                
                // The preset's own entry. In the example the label is Add to
                // Ambience|C|P|Forest|Night| plus the preset's Name; an empty path gives Add to
                // Ambience|C|P| plus the Name. The preset itself is the action target.
                options.SetCustomButton("Add to Ambience" + $"|{ambience.As<AmbiencePreset>().Creator}|{ambience.As<AmbiencePreset>().Pack}" + "|" + path.Replace('/', '|') + ambience.As<AmbiencePreset>().Name, new RightClickProperty("add to ambience", ambience));
            }

            // Folder entries have an empty action and are added after all preset entries.
            foreach (string folder in ambienceFolders)
            {
                Debug.Log("Ambience path added: " + folder);
                options.SetCustomButton("Add to Ambience" + folder, new RightClickProperty(""));
            }

            // SFX Palette
            options.SetCustomButton($"Add to SFX Palette", new RightClickProperty(""));
            // Reuses the same list variable for the SFX palettes, with the same folder building
            // against the palette base path.
            ambienceFolders = new List<string>();
            foreach (ContentItem ambience in DrasavoLibraryUpgrade.GetContentForType("SFXPalette"))
            {
                string path = ambience.FullFilePath.Substring(FilePathLocation.ReturnSFXPaletteBasePath(ambience.As<SFXPalette>().Pack, ambience.As<SFXPalette>().Creator).Length);
                if (path.LastIndexOf('/') >= 0)
                {
                    path = path.Substring(0, path.LastIndexOf('/')) + '/';
                }
                else
                {
                    path = "";
                }
                string[] subfolders = path.Split('/');
                string currentPath = "|" + ambience.As<SFXPalette>().Creator + "|" + ambience.As<SFXPalette>().Pack;

                if (!ambienceFolders.Contains($"|{ambience.As<SFXPalette>().Creator}"))
                {
                    ambienceFolders.Add($"|{ambience.As<SFXPalette>().Creator}");
                }

                if (!ambienceFolders.Contains($"|{ambience.As<SFXPalette>().Creator}|{ambience.As<SFXPalette>().Pack}"))
                {
                    ambienceFolders.Add($"|{ambience.As<SFXPalette>().Creator}|{ambience.As<SFXPalette>().Pack}");
                }

                for (int i = 0; i < subfolders.Length; i++)
                {
                    if (subfolders[i].Length > 0)
                    {
                        currentPath += $"|{subfolders[i]}";
                        if (!ambienceFolders.Contains(currentPath))
                        {
                            ambienceFolders.Add(currentPath);
                        }
                    }
                }

                
                options.SetCustomButton("Add to SFX Palette" + $"|{ambience.As<SFXPalette>().Creator}|{ambience.As<SFXPalette>().Pack}" + "|" + path.Replace('/', '|') + ambience.As<SFXPalette>().Name, new RightClickProperty("add to sfxpalette", ambience));
            }

            foreach (string folder in ambienceFolders)
            {
                options.SetCustomButton("Add to SFX Palette" + folder, new RightClickProperty(""));
            }


            options.AddDivider();
            options.SetCustomButton("Copy", new RightClickProperty("copyfiles"));
            options.SetCustomButton("Cut", new RightClickProperty("cutfiles"));

            if (CopyPasteManager.FileType == CopyPasteManager.CopyFileType.File)
            {
                // The paste target is the folder that holds this file: the full path cut at its
                // last '/'.
                options.SetCustomButton("Paste", new RightClickProperty("pastefiles", new ContentItem("", Content.FullFilePath.Substring(0, content.FullFilePath.LastIndexOf('/'))), null));

            }
            options.AddDivider();


            if (FileSelection.SelectedContent.Count == 1)
            {
                options.SetCustomButton("Rename", new RightClickProperty("rename", content, "Rename this file"));
            }

            // Delete acts on the whole selection, not only on this row.
            options.SetCustomButton("Delete", new RightClickProperty("deleteselected", "Delete the selected content"));

            options.AddDivider();
            options.SetCustomButton("Assign Hotkey", new RightClickProperty("Assign Hotkey", content, "Assign this SFX to a hotkey"));
            options.SetCustomButton("Copy URI string", new RightClickProperty("Get URI", content));
        }
    }


    public void OnDrag(PointerEventData pointer)
    {
        // Only a drag with the left button creates a draggable.
        if (pointer.button != PointerEventData.InputButton.Left)
        {
            return;
        }

        UIUtilities.CreateDraggable();
    }

    /// <summary>
    /// Detaches from the static events so they no longer call into a destroyed row. The nest lives
    /// under the parent rather than under this row, so it would not be destroyed together with the
    /// row.
    /// </summary>
    void OnDestroy()
    {
        OnceOffSFXPlay.OnTrackEnded -= SetPlayButtonState;
        OnceOffSFXPlay.OnTrackStarted -= SetPlayButtonState;
        FilesManager.OnFileDeleted -= RemoveFile;
        FilesManager.OnFileRenamed -= RenameFile;

        if (nest != null)
        {
            DestroyImmediate(nest);
        }
    }
}
