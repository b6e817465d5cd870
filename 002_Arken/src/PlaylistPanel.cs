/*
 * Shows one playlist: its name, an about line with creator, song count and total length, and one
 * button per song. Initialize moves the panel to a new playlist, moving the OnSongsChanged
 * handlers to it, so any change to the song list rebuilds the buttons and the about line. Buttons
 * are made a frame at a time, and the add-content button is hidden until the last one exists.
 * PlayPlaylist and PlayPlaylistShuffled pass the current playlist to MusicPlayer.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class PlaylistPanel : MonoBehaviour
{
    public static PlaylistPanel instance;
    public Transform holder;
    public Transform addContentButton;

    private ContentItem playlist;

    public DrasavoText playlistNameText;
    public DrasavoText playlistAboutText;

    public GameObject playbar;

    void Start()
    {
        instance = this;
    }

    /// <summary>
    /// Song buttons keyed by their position in the playlist; rebuilt from empty on each
    /// LoadContent.
    /// </summary>
    Dictionary<int, DrasavoButton> content;

    public void Initialize(ContentItem p)
    {
        // Unsubscribes from the previous playlist, so its changes no longer redraw this panel.
        if (playlist != null)
        {
            playlist.As<DrasavoPlaylist>().OnSongsChanged -= LoadContent;
            playlist.As<DrasavoPlaylist>().OnSongsChanged -= SetAboutText;
        }
        playlist = p;
        DrasavoPlaylist playlistTemp = p.Content as DrasavoPlaylist;

        playlistNameText.Text = playlistTemp.Name;
        playlistNameText.ignoreUIColours = true;
        playlistNameText.color = (Color)UISettings.UISelectedColor;

        SetAboutText();

        playlistTemp.OnSongsChanged += LoadContent;
        playlistTemp.OnSongsChanged += SetAboutText;

        FilesManager.OnFileUpdated += FileUpdated;

        LoadContent();
    }

    private void OnEnable()
    {
        if (MusicPlayer.SongIsPlaying)
            playbar.SetActive(true);
    }

    private void OnDestroy()
    {
        if(playlist != null)
        {
            playlist.As<DrasavoPlaylist>().OnSongsChanged -= LoadContent;
            playlist.As<DrasavoPlaylist>().OnSongsChanged -= SetAboutText;
        }

        FilesManager.OnFileUpdated -= FileUpdated;
    }

    public void PlayPlaylist()
    {
        // Shuffle is set before the playlist is passed in, so the player starts with the chosen
        // mode.
        MusicPlayer.SetShuffle(false);
        MusicPlayer.SetPlaylist(playlist);
    }

    public void PlayPlaylistShuffled()
    {
        MusicPlayer.SetShuffle(true);
        MusicPlayer.SetPlaylist(playlist);
    }
    
    void FileUpdated(string filePath)
    {
    }

    /// <summary>
    /// For example "Created by Sam, 3 songs, " then the total duration formatted by
    /// GetTimeStringHrMinForSeconds.
    /// </summary>
    void SetAboutText()
    {
        playlistAboutText.Text = string.Format("Created by {0}, {1} songs, {2}", playlist.As<DrasavoPlaylist>().Creator, playlist.As<DrasavoPlaylist>().SongCount, Utilities.GetTimeStringHrMinForSeconds(GetPlaylistDuration(), false));
    }

    public ContentItem CurrentPlaylist
    {
        get { return playlist; }
    }

    /// <summary>
    /// Sums the Duration of each song's metadata. A song that throws while loading is reported in a
    /// prompt and adds nothing to the total.
    /// </summary>
    float GetPlaylistDuration()
    {
        float totalDuration = 0;

        foreach (KVPOrderedList<ContentItem>.KVPEntry<ContentItem> contentEntry in (playlist.Content as DrasavoPlaylist).OrderedSongs.Ordered)
        {
            try
            {
                DrasavoLibraryUpgrade.GetContentForFilepath(contentEntry.Value.FullFilePath);

                DrasavoAudioMeta audioMeta = DrasavoLibraryUpgrade.LoadContent(contentEntry.Value.FullFilePath) as DrasavoAudioMeta;
                totalDuration += audioMeta.Duration;
            }

            catch (System.Exception e)
            {
                Debug.Log("An error occurred! " + e.Message);
                PromptManager.TempPrompt("song missing: " + contentEntry.Value.FullFilePath);
            }
        }

        return totalDuration;
    }

    void LoadContent()
    {
        content = new Dictionary<int, DrasavoButton>();

        StopAllCoroutines();
        // Removes every child of holder except the one named "AddContentButton", which is reused.
        UIUtilities.ClearButtons(holder, "AddContentButton");

        StartCoroutine(LoadContentOverTime());
    }

    IEnumerator LoadContentOverTime()
    {
        addContentButton.gameObject.SetActive(false);

        foreach (KVPOrderedList<ContentItem>.KVPEntry<ContentItem> entry in ((DrasavoPlaylist)playlist.Content).OrderedSongs.Ordered)
        {
            // Entries whose position is already in content are skipped, so only one button is made
            // for each position.
            if (!content.ContainsKey(entry.Order))
            {
                GameObject newMusicTrack = Instantiate(Resources.Load("Prefabs/UI/Files/Music/MusicTrackInfoButton"), holder) as GameObject;
                newMusicTrack.GetComponent<PlaylistSongButton>().Initialize(entry.Value, entry.Order);
                content.Add(entry.Order, newMusicTrack.GetComponent<DrasavoButton>());
                yield return null;
            }
        }

        // Shown again and moved to the end, below the song buttons, only once the loop finishes.
        addContentButton.gameObject.SetActive(true);
        addContentButton.SetAsLastSibling();
    }
}
