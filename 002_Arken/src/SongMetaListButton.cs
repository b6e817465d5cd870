/*
 * Shows one audio file in a library list and keeps its highlight in step with the player.
 * Initialize fills the texts from the metadata, sets the playing state and subscribes to song
 * change, preview change, file deletion and rename. Double-click plays the file through the
 * player's preview rather than the playlist. Right-click builds a menu of navigation, starring,
 * playlist, file and hotkey actions, with nested "Add to Playlist" entries grouped by creator,
 * pack and folder. A rename re-runs Initialize for the new path, and a deletion destroys the row.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using UnityEngine.EventSystems;
using System.IO;
using System.Linq;
using System;

public class SongMetaListButton : MonoBehaviour, IPointerEnterHandler, IPointerExitHandler, IPointerClickHandler, IDragHandler
{
    public TextMeshProUGUI songNameText;
    public TextMeshProUGUI songArtistText;
    public TextMeshProUGUI songDurationText;
    public TextMeshProUGUI orderText;

    public GameObject playButton;

    public GameObject numberIndicator;

    private ContentItem content;

    private bool songPlaying;

    private bool mouseOver;

    /// <summary>
    /// Shown as given (no + 1) and kept so that a rename re-initializes the row with the same
    /// number.
    /// </summary>
    private int order;

    /// <summary>
    /// A static field, raised by PlaySong before the preview starts.
    /// </summary>
    public static ContentItemEvent OnSongPlayed;

    /// <summary>
    /// Content must hold DrasavoAudioMeta, since the fields below are read from the cast result
    /// without a null check.
    /// </summary>
    public void Initialize(ContentItem c, int number)
    {
        content = c;
        DrasavoAudioMeta meta = c.Content as DrasavoAudioMeta;

        GetComponent<DrasavoTextImageButton>().Text = meta.Name;
        songArtistText.text = meta.ArtistString;
        songDurationText.text = Utilities.GetTimeStringForSeconds(meta.Duration);
        orderText.text = number.ToString();

        order = number;

        // The initial state compares ContentItem references; later updates from SongChanged
        // compare full file paths.
        SetSongPlaying(MusicPlayer.GetSongPlaying() == content);

        MusicPlayer.OnSongChanged += SongChanged;
        MusicPlayer.OnPreviewSongChanged += SongChanged;

        FilesManager.OnFileDeleted += RemoveFile;
        FilesManager.OnFileRenamed += RenameFile;
    }

    private void RemoveFile(string file)
    {
        if(file == content.FullFilePath)
        {
            Destroy(this.gameObject);
        }
    }

    /// <summary>
    /// All four handlers are removed first because Initialize subscribes them again; without this a
    /// renamed row would run each handler twice.
    /// </summary>
    private void RenameFile(string oldFile, string newFile)
    {
        if(oldFile == content.FullFilePath)
        {
            MusicPlayer.OnSongChanged -= SongChanged;
            MusicPlayer.OnPreviewSongChanged -= SongChanged;
            FilesManager.OnFileDeleted -= RemoveFile;
            FilesManager.OnFileRenamed -= RenameFile;

            this.Initialize(DrasavoLibraryUpgrade.GetContentForFilepath(newFile), order);
        }
    }

    public ContentItem Content
    {
        get { return content; }
        private set { }
    }

    /// <summary>
    /// Matches by full path, so any ContentItem for the same file highlights this row; null items
    /// or content leave the state unchanged.
    /// </summary>
    private void SongChanged(ContentItem item)
    {
        if(item == null)
        {
            return;
        }

        if(this.content == null)
        {
            return;
        }

        SetSongPlaying(item.FullFilePath == this.content.FullFilePath);
    }

    /// <summary>
    /// Adapts the two-argument song-change event; the playlist position is ignored.
    /// </summary>
    private void SongChanged(ContentItem item, int order)
    {
        SongChanged(item);
    }

    public void PlaySong()
    {
        FileSelection.DeselectAll();
        if(OnSongPlayed != null)
        {
            OnSongPlayed(this.content);
        }
        
        DrasavoAudioMeta meta = (DrasavoAudioMeta)content.Content;

        // Builds a new MusicTrackInfo from the metadata and this file's path and plays it as the
        // preview song.
        MusicPlayer.SetPreviewSong(new ContentItem(content.FullFilePath, new MusicTrackInfo(meta.Name, content.FilePath, meta.ArtistString, meta.Pack, meta.Creator)));
    }

    public void StopSong()
    {
        FileSelection.DeselectAll();
        // Returns when no preview is playing, leaving the highlight as it is.
        if(MusicPlayer.PreviewSong == null)
        {
            return;
        }

        DrasavoAudioMeta meta = (DrasavoAudioMeta)content.Content;
        // The preview is matched to this row by track name, not by path.
        if (MusicPlayer.PreviewSong.As<MusicTrackInfo>().Name == meta.Name)
        {
            MusicPlayer.StopPreviewSong();
            SetSongPlaying(false);
        }
    }

    public void SetSongPlaying(bool val)
    {
        songPlaying = val;

        playButton.GetComponent<DrasavoButton>().toggledOn = val;
        playButton.GetComponent<DrasavoButton>().RefreshButton();

        this.GetComponent<DrasavoTextImageButton>().toggledOn = val;
        this.GetComponent<DrasavoTextImageButton>().RefreshButton();
    }

    public void OnPointerEnter(PointerEventData eventData)
    {
        mouseOver = true;
    }

    public void OnPointerExit(PointerEventData eventData)
    {
        mouseOver = false;
    }

    public void OnPointerClick(PointerEventData eventData)
    {
        if (eventData.button == PointerEventData.InputButton.Left)
        {
            if (InputManager.doubleLeftClicked)
            {
                PlaySong();
            }
        }

        if(eventData.button == PointerEventData.InputButton.Right)
        {
            RightClickMenu2 menu = UIUtilities.RightClickMenu("Song options");

            menu.SetCustomButton("Add to queue", new RightClickProperty("add to queue"));
            menu.AddDivider();

            DrasavoAudioMeta meta = (DrasavoAudioMeta)content.Content;

            if(FileSelection.SelectedContent.Count == 1)
            {
                if(meta.Artists.Count > 0)
                {
                    menu.SetCustomButton("Go to Artist", new RightClickProperty("go to artist", new ContentItem("", meta.Artists[0], false), "Artist: " + meta.Artists[0]));
                }

                if (!string.IsNullOrEmpty(meta.Name))
                {
                    menu.SetCustomButton("Go to Pack", new RightClickProperty("go to pack", new ContentItem("", DrasavoLibraryUpgrade.GetPackMeta(meta.Pack, meta.Creator), false), string.Format("Pack: {0} by {1}", meta.Pack, meta.Creator)));
                }

                menu.AddDivider();
            }

            // Star and Un-star are offered according to the starred flag stored in the metadata.
            if(((DrasavoAudioMeta)content.Content).Starred)
            {
                menu.SetCustomButton("Un-star song", new RightClickProperty("unstar"));
            }
            else
            {
                menu.SetCustomButton("Star song", new RightClickProperty("star"));
            }

            menu.AddDivider();
            menu.SetCustomButton("Set Artist", new RightClickProperty("changeartistselected", "Change the artist of selected files"));

            RightClickOptionsBaseMeta.RightClickOptions(menu);

            menu.SetCustomButton("Add to Playlist", new RightClickProperty(""));

            // Unlike the playlist row menu, every path here starts with creator and pack, so those
            // levels are cached before the folder levels.
            List<string> cache = new List<string>();

            foreach(ContentItem item in DrasavoLibraryUpgrade.GetContentForType("DrasavoPlaylist"))
            {
                string pathString = item.FullFilePath.Substring(FilePathLocation.ReturnPlaylistBasePath(((DrasavoPlaylist)item.Content).Pack,((DrasavoPlaylist)item.Content).Creator).Length);

                if (pathString.LastIndexOf('/') >= 0)
                {
                    pathString = pathString.Substring(0, pathString.LastIndexOf('/')) + "/";
                }
                else
                {
                    pathString = "";
                }

                string[] breaks = pathString.Split('/');

                // Example: creator "C", pack "P" and remainder "Ambient/Rain.x" give cache entries
                // "|C", "|C|P" and "|C|P|Ambient". The label becomes "Add to
                // Playlist|C|P|Ambient|" plus the playlist name.
                string buildString = "|" + ((DrasavoPlaylist)item.Content).Creator + "|" + ((DrasavoPlaylist)item.Content).Pack;

                if (!cache.Contains("|" + ((DrasavoPlaylist)item.Content).Creator))
                {
                    cache.Add("|" + ((DrasavoPlaylist)item.Content).Creator);
                }

                if (!cache.Contains("|" + ((DrasavoPlaylist)item.Content).Creator + "|" + ((DrasavoPlaylist)item.Content).Pack))
                {
                    cache.Add("|" + ((DrasavoPlaylist)item.Content).Creator + "|" + ((DrasavoPlaylist)item.Content).Pack);
                }

                for (int i = 0; i < breaks.Length; i++)
                {
                    if (breaks[i].Length > 0)
                    {
                        buildString += "|" + breaks[i];

                        if (!cache.Contains(buildString))
                        {
                            cache.Add(buildString);
                        }
                    }
                }

                menu.SetCustomButton($"Add to Playlist|{item.As<DrasavoPlaylist>().Creator}|{item.As<DrasavoPlaylist>().Pack}|{pathString.Replace('/', '|')}{((DrasavoPlaylist)item.Content).Name}", new RightClickProperty("add to playlist", item));
            }

            // The cached levels are added after the playlists, as buttons with an empty command.
            foreach(string s in cache)
            {
                menu.SetCustomButton($"Add to Playlist{s}", new RightClickProperty(""));
            }

            menu.AddDivider();

            // Rename acts on this row's content alone; Delete acts on the whole selection.
            if (FileSelection.SelectedContent.Count == 1)
            {
                menu.SetCustomButton("Rename", new RightClickProperty("rename", content, "Rename this file"));
            }

            menu.SetCustomButton("Delete", new RightClickProperty("deleteselected", "Delete the selected content"));

            menu.AddDivider();

            menu.SetCustomButton("Copy", new RightClickProperty("copyfiles"));
            menu.SetCustomButton("Cut", new RightClickProperty("cutfiles"));

            // Paste is offered only when files were copied; the target is this file's folder, i.e.
            // the path up to its last '/'.
            if (CopyPasteManager.FileType == CopyPasteManager.CopyFileType.File)
            {
                menu.SetCustomButton("Paste", new RightClickProperty("pastefiles", new ContentItem("", this.Content.FullFilePath.Substring(0, this.content.FullFilePath.LastIndexOf('/'))), null));
            }

            menu.AddDivider();

            menu.SetCustomButton("Assign Hotkey", new RightClickProperty("Assign Hotkey", content, "Assign this song to a hotkey"));
            menu.SetCustomButton("Copy URI string", new RightClickProperty("Get URI", content));
        }
    }

    public void OnDrag(PointerEventData eventData)
    {
        if (eventData.button != PointerEventData.InputButton.Left)
        {
            return;
        }

        // The draggable's result is not used; this row handles no drop itself.
        UIUtilities.CreateDraggable();
    }

    /// <summary>
    /// Removes all four subscriptions, so deleted or destroyed rows are not reached by later
    /// broadcasts.
    /// </summary>
    private void OnDestroy()
    {
        MusicPlayer.OnSongChanged -= SongChanged;
        MusicPlayer.OnPreviewSongChanged -= SongChanged;

        FilesManager.OnFileDeleted -= RemoveFile;
        FilesManager.OnFileRenamed -= RenameFile;
    }
}
