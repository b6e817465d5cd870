/*
 * Shows one entry of a playlist and keeps it in step with the music player. Initialize resolves
 * the track info, loads its audio metadata from disk, fills the texts and subscribes to
 * song-change, stop and right-click events. It then syncs the highlight with the player's current
 * song. The row's position (myOrder) identifies it, so repeated copies of a song in one playlist
 * stay distinct for highlighting, playback and removal. A dropdown "nest" of per-track volume
 * sliders is created as a sibling directly below the row. OnDestroy unsubscribes every event and
 * destroys that nest.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using UnityEngine.EventSystems;
using System.IO;
using System.Linq;
using System;

public class PlaylistSongButton : MonoBehaviour, IPointerEnterHandler, IPointerExitHandler, IDragHandler, IPointerClickHandler
{
    public TextMeshProUGUI songNameText;
    public TextButton songArtistText;
    public DrasavoText songDurationText;
    public TextMeshProUGUI orderText;

    public GameObject playButton;

    public GameObject numberIndicator;

    /// <summary>
    /// Initialize routes each reader's mouse-down to OnPointerClick, so clicks on child elements
    /// behave like clicks on the row.
    /// </summary>
    public List<PassClickToOther> clickReaders;

    private bool songPlaying;

    private ContentItem content;

    /// <summary>
    /// Zero-based playlist position; shown as number + 1, e.g. position 0 displays "1".
    /// </summary>
    private int myOrder;

    public Transform arrow;

    /// <summary>
    /// The returns for null track info or null metadata come before the event subscriptions, so
    /// such rows never react to playback, stop or right-click broadcasts.
    /// </summary>
    public void Initialize(ContentItem c, int number)
    {
        content = c;
        MusicTrackInfo info = c.Content as MusicTrackInfo;
        myOrder = number;

        if (info == null)
        {
            Debug.Log("Track info null");
            SetMissingAsset(c);
            return;
        }
        
        // Entries with this one creator value get their pack reassigned, then the library is
        // searched by creator, pack and name. The path is repointed only when a match is found.
        if (info.Creator == "Quavobex")
        {
            //Pack has been identified as needing override
            info.SetPack("Belveto");

            ContentItem found = DrasavoLibraryUpgrade.FindMissingMeta(info.Creator, info.Pack, info.Name, "Song");

            if(found != null)
            {
                info.OverridePath(found.FilePath);
            }
        }

        if (!FilesManager.FileExists(info.FullPath))
        {
            Debug.Log($"Path doens't exist: {info.FullPath}");
            SetMissingAsset(c);
        }

        // The `as` cast yields null for anything that is not DrasavoAudioMeta, which the check
        // below treats as a missing asset.
        DrasavoAudioMeta meta = FilesManager.LoadFile(info.FullPath) as DrasavoAudioMeta;

        if (meta == null)
        {
            Debug.Log($"Meta file doens't exist");
            SetMissingAsset(c);
            return;
        }

        GetComponent<DrasavoTextImageButton>().Text = info.Name;
        // The artist column shows the pack when the metadata has one, otherwise the artist string.
        songArtistText.Text = string.IsNullOrEmpty(meta.Pack) ? meta.ArtistString : meta.Pack;
        songDurationText.Text = Utilities.GetTimeStringForSeconds(meta.Duration);
        orderText.text = (number + 1).ToString();

        songPlaying = false;

        MusicPlayer.OnSongChanged += SongChanged;
        MusicCommand.OnStopMusic += StopSong;
        RightClickButton2.OnButtonPressed += ProcessRightClick;

        // Syncs immediately, so a row built while its song is already playing starts highlighted.
        SongChanged(MusicPlayer.GetSongPlaying(), MusicPlayer.CurrentSongOrder);

        foreach (PassClickToOther cr in clickReaders)
        {
            cr.MouseDownSubscribe(OnPointerClick);
        }
    }

    private void SongChanged(ContentItem i, int order)
    {
        // Both content and position must match. Example: one song at positions 2 and 5 with
        // CurrentSongOrder 5 highlights only the row whose myOrder is 5.
        if(i == MyContent && myOrder == order)
        {
            SetSongPlaying(true);
            return;
        }

        SetSongPlaying(false);
    }

    private void SetMissingAsset(ContentItem c)
    {
        this.orderText.text = "!";
        GetComponent<DrasavoTextImageButton>().Text = "MISSING ASSET!";
        songDurationText.Text = "--:--";
        this.gameObject.AddComponent<TooltipTextObject>().highlightText = "File is missing:\n" + c.FilePath;
    }

    private void ProcessRightClick(RightClickProperty p)
    {
        // Every initialized row receives this broadcast, so choosing "Open all dropdowns" on one
        // row opens the track lists of all rows.
        if(p.Command == "OpenAllDropdownPlaylist")
        {
            OpenTracks();
        }
    }

    public void PlaySong()
    {
        FileSelection.DeselectAll();

        if(PlaylistPanel.instance != null)
        {
            //Set the playlist before triggering the song
            MusicPlayer.SetPlaylist(PlaylistPanel.instance.CurrentPlaylist);
        }
        MusicPlayer.SetSong(myOrder); //We need this to be reliable -- if multiple of the same song, we need the correct one
    }

    public ContentItem MyContent
    {
        get { return content; }
    }

    public int Order
    {
        get { return myOrder; }
    }

    public void OnPointerEnter(PointerEventData eventData)
    {
        playButton.SetActive(true);
        numberIndicator.SetActive(false);
    }

    public void OnPointerExit(PointerEventData eventData)
    {
        // fullyExited is false when the pointer only moves onto a child, so the play button is not
        // swapped back while still over the row.
        if (!eventData.fullyExited)
        {
            return;
        }

        // A playing row keeps its play button visible after the pointer leaves.
        if (!songPlaying)
        {
            playButton.SetActive(false);
            numberIndicator.SetActive(true);
        }
    }

    public void ToggleStar()
    {
        // Flips the star in the file, mirrors it into the library index, then writes the file
        // back. SetStar below only writes the file.
        DrasavoAudioMeta meta = (DrasavoAudioMeta)FilesManager.LoadFile(content.FullFilePath);
        meta.SetStarred(!meta.Starred);

        DrasavoLibraryUpgrade.SetStarred(content, meta.Starred);
        FilesManager.SaveFile(new ContentItem(content.FullFilePath, meta));
    }

    public void SetStar(bool value)
    {
        DrasavoAudioMeta meta = (DrasavoAudioMeta)FilesManager.LoadFile(content.FullFilePath);
        meta.SetStarred(value);
        FilesManager.SaveFile(new ContentItem(content.FullFilePath, meta));
    }

    /// <summary>
    /// Playing shows the play button in place of the number and toggles the row's button highlight.
    /// </summary>
    public void SetSongPlaying(bool val)
    {
        songPlaying = val;

        playButton.SetActive(songPlaying);

        this.GetComponent<DrasavoTextImageButton>().toggledOn = val;
        this.GetComponent<DrasavoTextImageButton>().RefreshButton();
        numberIndicator.SetActive(!songPlaying);
    }

    private void StopSong()
    {
        SetSongPlaying(false);
    }


    public void ToggleTracks()
    {
        if(nest == null)
        {
            // Created under the row's parent rather than the row itself and placed at the next
            // sibling index, so the layout puts it directly below the row.
            nest = Instantiate(GameObjectReference.instance.musicTrackNest, transform.parent);
            nest.transform.SetSiblingIndex(this.transform.GetSiblingIndex() + 1);

            MusicTrackInfo trackInfo = (MusicTrackInfo)MyContent.Content;

            // One volume slider per track name, all parented under the nest's first child.
            foreach (string s in trackInfo.TrackNames)
            {
                GameObject track = Instantiate(Resources.Load("Prefabs/UI/Files/Music/MusicTrackVolume"), nest.transform.GetChild(0)) as GameObject;

                MusicTrackSliderButton btn = track.GetComponent<MusicTrackSliderButton>();
                btn.Initialize(MyContent.Content as MusicTrackInfo, s);
            }

            UIUtilities.RefreshLayout(nest.transform as RectTransform);
            // The arrow points 90 degrees when the list is open and 270 when it is closed.
            arrow.eulerAngles = new Vector3(0, 0, 90);
        }
        else
        {
            // Destroyed at once and the parent layout is rebuilt right away, so rows below move up
            // in the same frame.
            DestroyImmediate(nest);
            nest = null;
            LayoutRebuilder.ForceRebuildLayoutImmediate(transform.parent as RectTransform);
            arrow.eulerAngles = new Vector3(0, 0, 270);
        }
    }

    /// <summary>
    /// Opens only; it does nothing when the nest exists, so the "open all" broadcast never closes
    /// an already open list.
    /// </summary>
    public void OpenTracks()
    {
        if (nest == null)
        {
            nest = Instantiate(GameObjectReference.instance.musicTrackNest, transform.parent);
            nest.transform.SetSiblingIndex(this.transform.GetSiblingIndex() + 1);

            MusicTrackInfo trackInfo = (MusicTrackInfo)MyContent.Content;

            foreach (string s in trackInfo.TrackNames)
            {
                GameObject track = Instantiate(Resources.Load("Prefabs/UI/Files/Music/MusicTrackVolume"), nest.transform.GetChild(0)) as GameObject;

                MusicTrackSliderButton btn = track.GetComponent<MusicTrackSliderButton>();
                btn.Initialize(MyContent.Content as MusicTrackInfo, s);
            }

            UIUtilities.RefreshLayout(nest.transform as RectTransform);
            arrow.eulerAngles = new Vector3(0, 0, 90);
        }
    }

    private GameObject nest;

    private bool dragSubscribed;

    /// <summary>
    /// Left double-click plays the song. Right-click builds the menu; when the metadata fails to
    /// load, only the remove, hotkey and URI items are offered.
    /// </summary>
    public void OnPointerClick(PointerEventData eventData)
    {
        if (eventData.button == PointerEventData.InputButton.Left)
        {
            if (InputManager.doubleLeftClicked)
            {
                PlaySong();
            }
        }

        if (eventData.button == PointerEventData.InputButton.Right)
        {
            DrasavoAudioMeta meta = FilesManager.LoadFile(content.FullFilePath) as DrasavoAudioMeta;

            RightClickMenu2 menu = UIUtilities.RightClickMenu("Song options");
            if (meta != null)
            {
                menu.SetCustomButton("Open all dropdowns", new RightClickProperty("OpenAllDropdownPlaylist"));
                menu.AddDivider();

                menu.SetCustomButton("Add to queue", new RightClickProperty("add to queue"));
                menu.AddDivider();

                // Artist and pack navigation appear only when exactly one item is selected.
                if (FileSelection.SelectedContent.Count == 1)
                {
                    if (meta.Artists.Count > 0)
                    {
                        menu.SetCustomButton("Go to Artist", new RightClickProperty("go to artist", new ContentItem("", meta.Artists[0], false), "Artist: " + meta.Artists[0]));
                    }

                    if (!string.IsNullOrEmpty(meta.Name))
                    {
                        menu.SetCustomButton("Go to Pack", new RightClickProperty("go to pack", new ContentItem("", DrasavoLibraryUpgrade.GetPackMeta(meta.Pack, meta.Creator), false), string.Format("Pack: {0} by {1}", meta.Pack, meta.Creator)));
                    }

                    menu.AddDivider();
                }

                if (meta.Starred)
                {
                    menu.SetCustomButton("Un-star song", new RightClickProperty("unstar"));
                }
                else
                {
                    menu.SetCustomButton("Star song", new RightClickProperty("star"));
                }

                menu.SetCustomButton("Add to Playlist", new RightClickProperty(""));

                // Collects every folder prefix of every playlist so each submenu level gets its
                // own entry.
                List<string> cache = new List<string>();

                foreach (ContentItem item in DrasavoLibraryUpgrade.GetContentForType("DrasavoPlaylist"))
                {
                    // Example: a remainder of "Ambient/Night/Rain.x" is cut to "Ambient/Night/"
                    // and gives cache entries "|Ambient" and "|Ambient|Night". The label becomes
                    // "Add to Playlist|Ambient|Night|" plus the playlist name. A remainder with no
                    // '/' gives an empty path.
                    string pathString = item.FullFilePath.Substring(FilePathLocation.ReturnPlaylistBasePath(((DrasavoPlaylist)item.Content).Pack, ((DrasavoPlaylist)item.Content).Creator).Length);

                    if (pathString.LastIndexOf('/') >= 0)
                    {
                        pathString = pathString.Substring(0, pathString.LastIndexOf('/')) + "/";
                    }
                    else
                    {
                        pathString = "";
                    }

                    string[] breaks = pathString.Split('/');

                    string buildString = "";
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

                    menu.SetCustomButton($"Add to Playlist|{pathString.Replace('/', '|')}{((DrasavoPlaylist)item.Content).Name}", new RightClickProperty("add to playlist", item));
                }

                // The folder entries are added after the playlist entries, as buttons with an
                // empty command.
                foreach (string s in cache)
                {
                    menu.SetCustomButton($"Add to Playlist{s}", new RightClickProperty(""));
                }

                menu.AddDivider();
            }

            menu.SetCustomButton("Remove from playlist", new RightClickProperty("remove from playlist"));

            menu.AddDivider();

            // Both items look up library content by the track's full path instead of passing this
            // row's content.
            menu.SetCustomButton("Assign Hotkey", new RightClickProperty("Assign Hotkey", DrasavoLibraryUpgrade.GetContentForFilepath(content.As<MusicTrackInfo>().FullPath), "Assign this song to a hotkey"));
            menu.SetCustomButton("Copy URI string", new RightClickProperty("Get URI", DrasavoLibraryUpgrade.GetContentForFilepath(content.As<MusicTrackInfo>().FullPath, false)));
        }
    }

    public void Drag()
    {
        OnDrag(InputManager.PointerData()); 
    }

    public void OnDrag(PointerEventData eventData)
    {
        if (eventData.button != PointerEventData.InputButton.Left)
        {
            return;
        }

        // Subscribes only when a draggable is created, giving one drop subscription per drag that
        // starts.
        if (UIUtilities.CreateDraggable())
        {
            DraggedContent.OnContentDropped += ContentDropped;
        }
    }

    private void ContentDropped(ContentItem i, int val)
    {
        Debug.Log("Content dropped: " + i + " -- " + val);
        // Unsubscribes before anything else, so the handler runs once per drag whatever is
        // dropped.
        DraggedContent.OnContentDropped -= ContentDropped;

        // Only a drop of this row's own content with value 1 removes the entry at myOrder from the
        // current playlist and destroys the row.
        if (i == MyContent && val == 1)
        {
            PlaylistPanel.instance.CurrentPlaylist.As<DrasavoPlaylist>().RemoveSongFromPosition(myOrder);
            Destroy(this.gameObject);
        }
    }

    private void OnDestroy()
    {
        MusicCommand.OnStopMusic -= StopSong;
        RightClickButton2.OnButtonPressed -= ProcessRightClick;
        DraggedContent.OnContentDropped -= ContentDropped;
        MusicPlayer.OnSongChanged -= SongChanged;

        // The nest is a sibling, not a child, so destroying the row alone would leave it behind.
        DestroyImmediate(nest);
        nest = null;
    }
}
