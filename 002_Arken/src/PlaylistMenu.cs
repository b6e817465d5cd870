/*
 * Drives the playlist screen: a folder list of playlist files on one side and the open playlist,
 * shown through PlaylistPanel, on the other. LoadContent fills the list with a hierarchy root, an
 * optional community-pack folder, one button per subfolder and then, a frame at a time, one button
 * per .rwmeta file. Picking a file maps it to its .rwpl playlist, saves whatever playlist was open
 * and hands the new one to the panel. Rename, move and delete events from FilesManager keep
 * selectedPlaylist pointing at a live file, and right-click commands add, remove or star songs on
 * the current selection. Several prompts keep their pending data in fields until their callback
 * runs.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Crosstales.FB;
using TMPro;
using UI = UnityEngine.UI;

/// <summary>
/// Keeps the one open playlist in selectedPlaylist; it is saved when another playlist is picked and
/// when the menu is disabled.
/// </summary>
public class PlaylistMenu : FolderBasePanel
{
    public static PlaylistMenu instance;

    public ContentItem selectedPlaylist;
    public PlaylistPanel playlistPanel;

    public GameObject introPanel;
    public GameObject playlistPanelObj;
    public GameObject playbarObj;

    public RectTransform playlistBottomAnchor;
    bool filesLoading;

    void Awake()
    {
        instance = this;
        selectedPlaylist = null; // This is set on every playlist selection
        SetBaseFolder(FilePathLocation.ReturnPlaylistBasePath());
    }
    
    protected override void OnEnable()
    {
        base.OnEnable();

        RightClickButton2.OnButtonPressed += RightClickMenuPressed;
        // Each enable starts from the base playlist folder, whatever subfolder was chosen before.
        selectedFolder = FilePathLocation.ReturnPlaylistBasePath();

        FilesManager.OnFileRenamed += FileRenamed;
        FilesManager.OnFileMoved += FileRenamed;
        FilesManager.OnFileDeleted += FileDeleted;

        // The folder list is built once, or again when a file load was interrupted; later enables
        // reuse the existing buttons instead of rebuilding them.
        if (folderArea.childCount == 0 || filesLoading)
            LoadContent();

        // Reopens the playlist the music player last used, so coming back to the menu shows what
        // is playing.
        if(MusicPlayer.LastSelectedPlaylist != null && !string.IsNullOrEmpty(MusicPlayer.LastSelectedPlaylist.FilePath))
            FileSelected(MusicPlayer.LastSelectedPlaylist.FullFilePath);

        // Collapses the playbar layout when nothing is playing, because the song events below only
        // report changes made after this point.
        if (!MusicPlayer.SongIsPlaying)
            SongStopped();

        MusicCommand.OnStopMusic += SongStopped;
        MusicPlayer.OnSongChangedEmpty += SongStarted;
    }

    /// <summary>
    /// Handles both renames and moves. Any change under the playlist base path rebuilds the list.
    /// </summary>
    void FileRenamed(string oldPath, string newPath)
    {
        if(oldPath.StartsWith(FilePathLocation.ReturnPlaylistBasePath()))
            LoadContent();
        if (selectedPlaylist == null)
            return;

        if (selectedPlaylist.FullFilePath == oldPath)
        {
            // Cleared first so FileSelected does not save the open playlist back to its old path
            // before loading it from the new one.
            selectedPlaylist = null;
            FileSelected(newPath);
        }
    }

    /// <summary>
    /// Only forgets the open playlist, so neither OnDisable nor the next FileSelected writes the
    /// deleted file back to disk. The list itself is not rebuilt here.
    /// </summary>
    void FileDeleted(string path)
    {
        if (selectedPlaylist == null)
            return;

        if (selectedPlaylist.FullFilePath == path)
            selectedPlaylist = null;
    }

    protected override void OnDisable()
    {
        base.OnDisable();

        RightClickButton2.OnButtonPressed -= RightClickMenuPressed;

        FilesManager.OnFileRenamed -= FileRenamed;
        FilesManager.OnFileMoved -= FileRenamed;
        FilesManager.OnFileDeleted -= FileDeleted;

        MusicCommand.OnStopMusic -= SongStopped;
        MusicPlayer.OnSongChangedEmpty -= SongStarted;

        // Saving on disable keeps changes made while the menu was open, such as songs added
        // through the content library.
        if (selectedPlaylist != null)
            FilesManager.SaveFile(selectedPlaylist);
    }

    public override void LoadContent() // Loads up the player's playlists
    {
        Debug.Log("Loading content");

        // Stops a LoadAllFiles run that may still be going, so it can't keep adding file buttons
        // to the area cleared on the next line.
        StopAllCoroutines();

        UIUtilities.ClearButtons(folderArea);

        string pathToSearch = FilePathLocation.ReturnPlaylistBasePath();

        GameObject files = Instantiate(GameObjectReference.instance.packFolderHierarchyBase, folderArea.transform);

        files.AddComponent<MultiMenuHighlight>().SetButtonGroup("PlaylistMenu");
        files.GetComponent<MultiMenuHighlight>().staysToggledOnMultiClick = true;

        DrasavoPackFolderHierarchyBase playlist = files.GetComponent<DrasavoPackFolderHierarchyBase>();
        playlist.Initialize("", new List<string> { ".rwmeta" }, new List<System.Type> { typeof(DrasavoPlaylistMeta) }, "PlaylistFiles", FileSelected, null, false);

        // The community-pack folder appears only when that creator exists and has at least one
        // .rwmeta playlist file.
        if (DrasavoLibraryUpgrade.AllCreators.Contains("Community Pack") && FilesManager.NoOfFilesInCombinedCreatorFolders("Playlists", "Community Pack", ".rwmeta", 0) > 0)
        {
            GameObject packFolder = Instantiate(GameObjectReference.instance.creatorFolderButton, folderArea.transform);

            packFolder.AddComponent<MultiMenuHighlight>().SetButtonGroup("PlaylistMenu");
            packFolder.GetComponent<MultiMenuHighlight>().staysToggledOnMultiClick = true;

            packFolder.GetComponent<DrasavoCreatorFolderHierarchyButton>().OnFolderSelected += FolderSelected;
            packFolder.transform.Find("FolderIcon").GetComponent<DrasavoUIImage>().sprite = SpriteReference.instance.communityFolderIconSprite;
            ((TMP_Text)packFolder.GetComponent<DrasavoCreatorFolderHierarchyButton>().targetGraphic).fontStyle = FontStyles.Bold;

            packFolder.GetComponent<DrasavoCreatorFolderHierarchyButton>().SetSingleClickAction(FileSelected);
            packFolder.GetComponent<DrasavoCreatorFolderHierarchyButton>().Initialize("Community Pack", "", "Community Packs", new List<string> { ".rwmeta" }, new List<System.Type> { typeof(DrasavoPlaylistMeta) }, "PlaylistFiles");
        }


        // Load the folders in this folder
        string[] folders = Directory.GetDirectories(pathToSearch);
        // One button per direct subfolder of the base path; subfolder contents are handled by each
        // folder button.
        foreach (var folder in folders)
        {
            GameObject newFolder = Instantiate(GameObjectReference.instance.folderButton, folderArea.transform);

            newFolder.AddComponent<MultiMenuHighlight>().SetButtonGroup("AudioMusicMenu");
            newFolder.GetComponent<MultiMenuHighlight>().staysToggledOnMultiClick = true;

            newFolder.GetComponent<DrasavoFolderHierarchyButton>().SetSingleClickAction(FileSelected);
            newFolder.GetComponent<DrasavoFolderHierarchyButton>().OnFolderSelected += FolderSelected;
            newFolder.GetComponent<DrasavoFolderHierarchyButton>().Initialize(folder.Replace('\\', '/'), new List<string> { ".rwmeta" }, new List<System.Type> { typeof(DrasavoPlaylistMeta) }, pathToSearch, "", "PlaylistFiles", true, true);
        }

        // Load the playlist files
        filesLoading = true;
        StartCoroutine(LoadAllFiles(FilePathLocation.ReturnPlaylistBasePath(), new List<string> { ".rwmeta" }, new List<System.Type> { typeof(DrasavoPlaylistMeta) }));
    }

    /// <summary>
    /// List buttons point at .rwmeta files, while the playlist lives in the .rwpl file beside it;
    /// for example "Mix.rwmeta" becomes "Mix.rwpl". The old playlist is saved before the field is
    /// replaced. If no content is found for the path, selectedPlaylist ends up null and the panels
    /// are left as they were.
    /// </summary>
    void FileSelected(string path)
    {
        Debug.Log("File selected: " + path);
        if (selectedPlaylist != null)
            FilesManager.SaveFile(selectedPlaylist);
        selectedPlaylist = DrasavoLibraryUpgrade.GetContentForFilepath(Utilities.ReplaceExtension(path, ".rwpl"));
        
        if (selectedPlaylist == null)
            return;

        introPanel.SetActive(false);
        playlistPanelObj.SetActive(true);

        playlistPanel.Initialize(selectedPlaylist);
    }

    /// <summary>
    /// Keeps the path in playlistToDelete until the yes/no prompt answers.
    /// </summary>
    void DeleteFile(string path) // Deletes a file
    {
        playlistToDelete = path;

        PromptManager.YesNoPrompt("Are you sure you want to delete this playlist?", ConfirmPlaylistDelete);
    }

    string playlistToDelete;

    void ConfirmPlaylistDelete(bool confirm)
    {
        // Returns if no delete is pending.
        if (playlistToDelete == null)
            return;

        if (confirm)
        {
            FilesManager.DeleteFile(playlistToDelete);

            LoadContent();
        }

        // Cleared on both answers, so a later callback can't delete the same path again.
        playlistToDelete = null;
    }

    /// <summary>
    /// Prefills the prompt only when every selected song button has the same artist string. The
    /// first song sets artist, and the loop stops at the first song that differs. Selections with
    /// no song buttons leave the prompt empty.
    /// </summary>
    void ChangeArtist()
    {
        string artist = "";
        bool artistIsConsistent = true;
        foreach (MultiSelectable select in FileSelection.SelectedContent)
        {
            SongMetaListButton smb = select.GetComponent<SongMetaListButton>();

            if (smb != null)
            {
                string s = (smb.Content.Content as DrasavoAudioMeta).ArtistString;

                if(s != artist && artist != "")
                {
                    artistIsConsistent = false;
                    break;
                }

                artist = s;
            }
        }

        PromptManager.InputPrompt("Enter the new artists\nSeparate each artist with a comma", ConfirmChangeArtist, artistIsConsistent ? artist : "", TMP_InputField.ContentType.Standard);
    }

    /// <summary>
    /// Empty or null input changes nothing. For each selected song both the .rwmeta and the .rwfile
    /// beside it get the new artists and are saved, so the two files stay in step.
    /// </summary>
    void ConfirmChangeArtist(string artist)
    {
        if (string.IsNullOrEmpty(artist))
            return;

        foreach (MultiSelectable select in FileSelection.SelectedContent)
        {
            SongMetaListButton smb = select.GetComponent<SongMetaListButton>();

            if (smb != null)
            {
                DrasavoAudioMeta audioMeta = smb.Content.Content as DrasavoAudioMeta;
                audioMeta.SetArtists(artist);

                DrasavoAudio audio = FilesManager.LoadFileRelativePath(Utilities.ReplaceExtension(smb.Content.FilePath, ".rwfile")) as DrasavoAudio;
                audio.SetArtists(artist);

                FilesManager.SaveFile(new ContentItem(smb.Content.FullFilePath, audioMeta, audioMeta.Official));
                FilesManager.SaveFile(new ContentItem(Utilities.ReplaceExtension(smb.Content.FullFilePath, ".rwfile"), audio, false));
            }
        }
    }

    /// <summary>
    /// The extra handler is added only while the menu is open; RCMenuClosed removes it so later
    /// right-click presses elsewhere don't reach ProcessAddNewSong.
    /// </summary>
    public void AddNewSongButtonPressed()
    {
        RightClickMenu2 m = UIUtilities.RightClickMenu("Add song");
        m.SetCustomButton("From Content Library", new RightClickProperty("song from content library"));
        m.SetCustomButton("From File Import", new RightClickProperty("song from import"));
        m.SetCustomButton("From Search (click + drag)", new RightClickProperty("song from search"));
        m.OnMenuClosed += RCMenuClosed;
        RightClickButton2.OnButtonPressed += ProcessAddNewSong;
    }

    void RCMenuClosed()
    {
        RightClickButton2.OnButtonPressed -= ProcessAddNewSong;
    }

    /// <summary>
    /// Tests the three command strings set in AddNewSongButtonPressed; any other command is
    /// ignored.
    /// </summary>
    void ProcessAddNewSong(RightClickProperty p)
    {
        if(p.Command == "song from content library")
        {
            OpenContentLibrary();
            return;
        }
        if(p.Command == "song from import")
        {
            ExtensionFilter ef = new ExtensionFilter("Audio", new string[] { "ogg", "wav", "mp3" });

            // The file browser opens in the application's data path and shows only ogg, wav and
            // mp3 files.
            FilesManager.OpenMultiFileBrowser(ConfirmFileImport, "Select audio files", Application.dataPath, new ExtensionFilter[] { ef });
            return;
        }
        if (p.Command == "song from search")
            TaskbarSearch.instance.SelectSearchBar("song");
    }

    /// <summary>
    /// Runs its checks inside a task queued on ThreadDispatcher. Nothing is imported when the
    /// browser returns null, an empty array, or a first path with no dot, or when no playlist is
    /// open.
    /// </summary>
    void ConfirmFileImport(string[] files)
    {
        ThreadDispatcher.AddTask(
            () =>
            {
                if (files == null)
                    return;

                if (files.Length == 0)
                    return;

                if (files[0].IndexOf('.') == -1)
                    return;

                if (selectedPlaylist == null)
                {
                    PromptManager.TempPrompt("No playlist active!");
                    return;
                }

                if (selectedPlaylist.Content == null)
                {
                    PromptManager.TempPrompt("No playlist active!");
                    return;
                }

                List<FileImporter.FileImport> fileImports = new List<FileImporter.FileImport>();

                // Each import carries this playlist item along with it.
                ContentItem playlistTemp = selectedPlaylist;

                foreach (string path in files)
                {
                    // Imported songs go under a "Quick Import" folder named after the playlist.
                    // For a playlist named "Road" the target is ReturnNewSongPath() + "Quick
                    // Import/Road/".
                    FileImporter.FileImport fileImport = new FileImporter.FileImport(path, Path.GetDirectoryName(path).Replace('\\', '/'), playlistTemp, FilePathLocation.ReturnNewSongPath() + "Quick Import/" + selectedPlaylist.As<DrasavoPlaylist>().Name + "/");

                    fileImports.Add(fileImport);
                }

                FileImporter.instance.ImportContent(fileImports);
            });
    }

    /// <summary>
    /// AddSongs is the callback the content library calls with the chosen items; only
    /// DrasavoAudioMeta files are offered.
    /// </summary>
    void OpenContentLibrary()
    {
        ContentLibraryFileBrowser.PrepareFileSelectionAction("Select a one or more files for playlist", false, AddSongs, new List<System.Type> { typeof(DrasavoAudioMeta) }, "song");
        WindowManager.OpenWindow("Content Library", "content library");
    }

    /// <summary>
    /// A null list returns silently. Without an open playlist the user is told, and nothing is
    /// added.
    /// </summary>
    void AddSongs(List<ContentItem> songs)
    {
        if (songs == null)
            return;

        if(selectedPlaylist == null)
        {
            PromptManager.TempPrompt("No playlist selected", 0f);
            return;
        }

        foreach(ContentItem song in songs)
        {
            // Adds only audio metadata whose full path contains the new-song path for its own
            // creator and pack; other items are skipped without a message. The playlist is saved
            // once, after the loop.
            if(song.Content is DrasavoAudioMeta && song.FullFilePath.Contains(FilePathLocation.ReturnNewSongPath(FilesManager.GetContentCreator(song.Content), FilesManager.GetContentPack(song.Content))))
                selectedPlaylist.As<DrasavoPlaylist>().AddSong(song);
        }

        FilesManager.SaveFile(selectedPlaylist);
    }

    public void CreatePlaylist()
    {
        Debug.Log("Proposed: " + SelectedFolder);
        // Shows the target folder relative to FilePathLocation.dataPath by cutting that many
        // leading characters from selectedFolder.
        PromptManager.InputPrompt("Creating new playlist\n" + selectedFolder.Substring(FilePathLocation.dataPath.Length) + "\n\nEnter a name for your new playlist", ConfirmNewPlaylist);
    }

    void ConfirmNewPlaylist(string name)
    {
        // A null name returns with no message, while an empty string shows an alert.
        if (name == null)
            return;

        if(string.IsNullOrEmpty(name))
        {
            PromptManager.AlertPrompt("You must enter a name for your playlist!");
            return;
        }

        DrasavoPlaylist newPlaylist = new DrasavoPlaylist(name, "", "");

        // The filename is the name passed through AllowableFilenameString; proposedPath and
        // proposedFile hold the pending playlist until ConfirmSave or ConfirmOverwrite uses them.
        proposedPath = SelectedFolder + Utilities.AllowableFilenameString(newPlaylist.Name) + ".rwpl";
        proposedFile = newPlaylist;

        if (FilesManager.FileExists(proposedPath))
        {
            PromptManager.YesNoPrompt("A playlist with this name already exists\nWould you like to overwrite it?", ConfirmOverwrite);
            return;
        }

        ConfirmSave();
    }

    /// <summary>
    /// Clears the pending playlist whatever the answer; ConfirmSave clears it as well on the yes
    /// path.
    /// </summary>
    void ConfirmOverwrite(bool confirm)
    {
        if (confirm)
            ConfirmSave();

        proposedPath = "";
        proposedFile = null;
    }

    string proposedPath;
    DrasavoPlaylist proposedFile;

    /// <summary>
    /// Writes the .rwpl and a .rwmeta built from it next to each other; the list only shows .rwmeta
    /// files, so without the second save the new playlist would not appear. It is then opened and
    /// the list rebuilt.
    /// </summary>
    void ConfirmSave()
    {
        FilesManager.SaveFile(proposedFile, proposedPath);
        FilesManager.SaveFile(new DrasavoPlaylistMeta(proposedFile), Utilities.ReplaceExtension(proposedPath, ".rwmeta"));

        FileSelected(proposedPath);

        LoadContent();

        proposedPath = "";
        proposedFile = null;
    }

    /// <summary>
    /// Holds the official playlist between the name prompt and its callback.
    /// </summary>
    private DrasavoPlaylist officialPlaylist;
    void CreateCustomPlaylistFromOfficial(ContentItem playlist)
    {
        officialPlaylist = playlist.As<DrasavoPlaylist>();

        PromptManager.InputPrompt("Set a name for your custom playlist", ConfirmCustomPlaylistConversion, playlist.As<DrasavoPlaylist>().Name);
    }

    /// <summary>
    /// The copy is always saved at the root of the playlist base folder, not in the selected
    /// folder, and any file already at that path is overwritten without a prompt. The new playlist
    /// is not opened.
    /// </summary>
    void ConfirmCustomPlaylistConversion(string newName)
    {
        if (string.IsNullOrEmpty(newName))
            return;

        DrasavoPlaylist newOwner = new DrasavoPlaylist(officialPlaylist);
        newOwner.Rename(newName);

        string newPath = FilePathLocation.ReturnPlaylistBasePath() + Utilities.AllowableFilenameString(newOwner.Name) + ".rwpl";
        FilesManager.SaveFile(newOwner, newPath);
        FilesManager.SaveFile(new DrasavoPlaylistMeta(newOwner), Utilities.ReplaceExtension(newPath, ".rwmeta"));

        LoadContent();
    }

    /// <summary>
    /// Hides the playbar and anchors playlistBottomAnchor to the bottom centre of its parent (y 0).
    /// The layout is rebuilt a frame later, once the change has taken effect.
    /// </summary>
    void SongStopped()
    {
        playbarObj.SetActive(false);
        playlistBottomAnchor.anchorMin = new Vector2(0.5f, 0);
        playlistBottomAnchor.anchorMax = new Vector2(0.5f, 0);
        playlistBottomAnchor.anchoredPosition = new Vector2(0, 0);
        UIUtilities.RefreshLayoutOneFrameDelay(playlistPanelObj.transform as RectTransform);
    }

    /// <summary>
    /// Mirror of SongStopped: shows the playbar and moves the anchor to the top centre (y 1) so the
    /// playlist area makes room for it.
    /// </summary>
    void SongStarted()
    {
        playbarObj.SetActive(true);
        playlistBottomAnchor.anchorMin = new Vector2(0.5f, 1);
        playlistBottomAnchor.anchorMax = new Vector2(0.5f, 1);
        playlistBottomAnchor.anchoredPosition = new Vector2(0, 0);
        UIUtilities.RefreshLayoutOneFrameDelay(playlistPanelObj.transform as RectTransform);
    }

    /// <summary>
    /// Reads only the direct files of the folder, because Directory.GetFiles without a search
    /// option does not recurse. It makes one button per allowed extension and yields a frame after
    /// each, rebuilding the layout every time. The allowableExtensions test compares
    /// Path.GetExtension, which keeps the dot, with entries such as ".rwmeta".
    /// </summary>
    IEnumerator LoadAllFiles(string fullFolderPath, List<string> allowableExtensions, List<System.Type> allowableTypes)
    {

        // Load the files in this folder
        string[] files = Directory.GetFiles(fullFolderPath);

        foreach (var file in files)
        {
            if (!allowableExtensions.Contains(Path.GetExtension(file)))
                continue;
            GameObject newFile = Instantiate(GameObjectReference.instance.fileButton, folderArea.transform);
            newFile.GetComponent<DrasavoFileButton>().Initialize(file, allowableTypes, true);
            
            if (newFile != null)
            {
                newFile.GetComponent<MultiMenuHighlight>().SetButtonGroup("AudioMusicMenu");

                SetRightClickOptions(newFile, file);
                newFile.GetComponent<DrasavoFileButton>().SetSingleClickFunction(FileSelected);
                newFile.GetComponent<MultiSelectable>().Initialize("PlaylistFiles");
            }
            UI.LayoutRebuilder.ForceRebuildLayoutImmediate(folderArea as RectTransform);
            yield return null;
        }
        filesLoading = false;
    }

    /// <summary>
    /// Each file button gets its own right-click menu. The commands that name a file carry the
    /// playlist path, while Paste targets the base folder. Of these commands only "PlaylistOpen"
    /// matches a case in RightClickMenuPressed.
    /// </summary>
    void SetRightClickOptions(GameObject button, string playlistPath)
    {
        GenericRightClick g = button.AddComponent<GenericRightClick>();

        g.AddRightClickProperty("Open", new RightClickProperty("PlaylistOpen", new ContentItem(playlistPath)));

        g.AddRightClickProperty("DIVIDER");

        g.AddRightClickProperty("Rename", new RightClickProperty("rename", new ContentItem(playlistPath)));
        g.AddRightClickProperty("Duplicate", new RightClickProperty("duplicate", new ContentItem(playlistPath)));
        g.AddRightClickProperty("Delete", new RightClickProperty("deleteselected", new ContentItem(playlistPath)));

        g.AddDivider();

        g.AddRightClickProperty("Set Tags", new RightClickProperty("changetagsselected", "Change the tags of the selected files"));
        g.AddRightClickProperty("Set Genre", new RightClickProperty("changegenreselected", "Change the genre of the selected files"));
        g.AddRightClickProperty("Set Subgenre", new RightClickProperty("changesubgenreselected", "Change the subgenre of the selected files"));

        g.AddDivider();

        g.AddRightClickProperty("Copy", new RightClickProperty("copyfiles"));
        g.AddRightClickProperty("Cut", new RightClickProperty("cutfiles"));
        g.AddRightClickProperty("Paste", new RightClickProperty("pastefiles", new ContentItem("", FilePathLocation.ReturnPlaylistBasePath())));

        g.AddDivider();

        g.AddRightClickProperty("Assign Hotkey", new RightClickProperty("Assign Hotkey", new ContentItem(playlistPath), "Assign a hotkey to this playlist"));
        g.AddRightClickProperty("Copy URI string", new RightClickProperty("Get URI", new ContentItem(playlistPath)));

    }

    /// <summary>
    /// Acts on the current FileSelection, whatever the button that raised the command.
    /// </summary>
    void RightClickMenuPressed(RightClickProperty value)
    {
        if (value == null)
            return;

        switch (value.Command)
        {
            // Song list buttons change and save the metadata file themselves; playlist song
            // buttons go through their own SetStar.
            case "star":
                foreach(MultiSelectable ms in FileSelection.SelectedContent)
                {
                    SongMetaListButton m = ms.GetComponent<SongMetaListButton>();
                    if (m != null)
                    {
                        (m.Content.Content as DrasavoAudioMeta).SetStarred(true);
                        FilesManager.SaveFile(m.Content);
                    }

                    else if (ms.GetComponent<PlaylistSongButton>() != null)
                        ms.GetComponent<PlaylistSongButton>().SetStar(true);
                }

                break;

            case "unstar":
                foreach (MultiSelectable ms in FileSelection.SelectedContent)
                {
                    SongMetaListButton m = ms.GetComponent<SongMetaListButton>();
                    if (m != null)
                    {
                        (m.Content.Content as DrasavoAudioMeta).SetStarred(false);
                        FilesManager.SaveFile(m.Content);
                    }

                    else if (ms.GetComponent<PlaylistSongButton>() != null)
                        ms.GetComponent<PlaylistSongButton>().SetStar(false);
                }
                break;

            case "add to playlist":

                // The target playlist is loaded from the path carried in the command, not from
                // selectedPlaylist. It is saved once after all songs are added. The count in the
                // message is the size of the selection.
                DrasavoPlaylist playlist = DrasavoLibraryUpgrade.GetContentForFilepath(value.Data.FullFilePath).Content as DrasavoPlaylist;
                foreach (MultiSelectable ms in FileSelection.SelectedContent)
                {
                    SongMetaListButton m = ms.GetComponent<SongMetaListButton>();

                    if (m != null)
                        playlist.AddSong(m.Content);
                    else if (ms.GetComponent<PlaylistSongButton>() != null)
                        playlist.AddSong(ms.GetComponent<PlaylistSongButton>().MyContent);
                }

                FilesManager.SaveFile(new ContentItem(value.Data.FullFilePath, playlist));

                PromptManager.TempPrompt(string.Format("{0} songs added to playlist:\n{1}", FileSelection.SelectedContent.Count, playlist.Name));
                break;

            case "remove from playlist":
                // Goes from the highest position down, so when positions close up after a removal,
                // one removal can't change a position still to be removed. The open playlist is
                // saved after the loop.
                var items = FileSelection.SelectedContent.OrderByDescending(x => x.GetComponent<PlaylistSongButton>().Order);

                foreach (MultiSelectable ms in items)
                {
                    PlaylistSongButton m = ms.GetComponent<PlaylistSongButton>();

                    if (m != null)
                        (selectedPlaylist.Content as DrasavoPlaylist).RemoveSongFromPosition(m.Order);
                }

                FilesManager.SaveFile(selectedPlaylist);

                PromptManager.TempPrompt(string.Format("{0} songs removed from playlist", FileSelection.SelectedContent.Count));
                break;

            case "PlaylistOpen":
                FileSelected(value.Data.FullFilePath);
                break;

            case "PlaylistDelete":
                DeleteFile(value.Data.FullFilePath);
                break;

            case "PlaylistCustomFromOfficial":
                CreateCustomPlaylistFromOfficial(value.Data);
                break;

            case "changeartistselected":

                ChangeArtist();
                break;
        }
    }
}
