/*
 * Lists SFX palettes as buttons and opens the chosen one, either in the embedded SFXPalettePanel
 * or in its own window. LoadContent rebuilds the list in a fixed order: a root hierarchy button,
 * an optional Community Pack folder, one button per subfolder, and then one button per palette
 * file, added one frame at a time by LoadAllFiles. Creating, deleting and importing each run
 * through a prompt or file-browser callback, so the pending path or palette is kept in a field
 * until the answer comes back. Context-menu commands arrive through the static
 * RightClickButton2.OnButtonPressed event, which is subscribed only while this menu is enabled.
 */
using Crosstales.FB;
using Library.Drasavo;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace Library.Drasavo { }

public class SFXPaletteMenu : FolderBasePanel
{
    /// <summary>
    /// Set in Awake, so it refers to whichever menu woke last.
    /// </summary>
    public static SFXPaletteMenu instance;
    /// <summary>
    /// The palette shown in the embedded panel. The import path and AddSFX both add to it, so they
    /// need a palette to have been opened first.
    /// </summary>
    public ContentItem selectedSFXPalette = null;

    public static int noOfAssingedSFX = 12;

    public SFXPalettePanel playlistPanel;
    public GameObject introPanel;
    public GameObject playlistPanelObj;
    /// <summary>
    /// Path waiting for a yes/no answer in ConfirmPlaylistDelete. The prompt callback only receives
    /// a bool, so the path has to be kept here.
    /// </summary>
    private string playlistToDelete;

    /// <summary>
    /// Target path and palette kept between ConfirmSFXPalette and the overwrite prompt. ConfirmSave
    /// and a declined overwrite both clear them.
    /// </summary>
    private string proposedPath;
    private SFXPalette proposedPalette;
    /// <summary>
    /// True from the start of a file load until LoadAllFiles finishes. If the load is cut short,
    /// the flag stays true and the next OnEnable rebuilds the list.
    /// </summary>
    private bool filesLoading;

    private void Awake()
    {
        instance = this;
        selectedSFXPalette = null;
        SetBaseFolder(FilePathLocation.ReturnSFXPaletteBasePath());
    }

    protected override void OnEnable()
    {
        base.OnEnable();
        RightClickButton2.OnButtonPressed += RightClickMenuPressed;
        FilesManager.OnFileRenamed += FileRenamed;
        selectedFolder = FilePathLocation.ReturnSFXPaletteBasePath();
        // Content is built on the first enable or when a file load was interrupted; later enables
        // reuse the existing buttons until a rename or an explicit reload.
        if (folderArea.childCount == 0 || filesLoading)
        {
            LoadContent();
        }
    }

    protected override void OnDisable()
    {
        base.OnDisable();
        FilesManager.OnFileRenamed -= FileRenamed;
        RightClickButton2.OnButtonPressed -= RightClickMenuPressed;
    }

    /// <summary>
    /// Reloads the whole list when a renamed file's old path lies under the palette base folder.
    /// Renames elsewhere are ignored.
    /// </summary>
    void FileRenamed (string from, string to)
    {
        if (from.StartsWith(FilePathLocation.ReturnSFXPaletteBasePath()))
        {
            LoadContent();
        }
    }


    public override void LoadContent()
    {
        // Stops a LoadAllFiles run that is still going, so an old loader cannot keep adding
        // buttons to the area that is about to be cleared.
        StopAllCoroutines();

        //Load Files
        UIUtilities.ClearButtons(folderArea);
        string filepath = FilePathLocation.ReturnSFXPaletteBasePath();

        GameObject recentlyAdded = Instantiate(GameObjectReference.instance.packFolderHierarchyBase, folderArea.transform);
        recentlyAdded.AddComponent<MultiMenuHighlight>().SetButtonGroup("SFXPaletteMenu");
        recentlyAdded.GetComponent<MultiMenuHighlight>().staysToggledOnMultiClick = true;
        DrasavoPackFolderHierarchyBase button = recentlyAdded.GetComponent<DrasavoPackFolderHierarchyBase>();
        // Empty first argument: the root button stands for the base folder itself and lists only
        // .rwmeta entries typed as DrasavoSFXPaletteMeta.
        button.Initialize("", new List<string>() { ".rwmeta" }, new List<System.Type>() { typeof(DrasavoSFXPaletteMeta)}, "SFXFiles", FileSelected);

        // The Community Pack folder appears only when that creator is known and its combined
        // SFXPalettes folders hold at least one .rwmeta file.
        if (DrasavoLibraryUpgrade.AllCreators.Contains("Community Pack") && FilesManager.NoOfFilesInCombinedCreatorFolders("SFXPalettes", "Community Pack", ".rwmeta") > 0)
        {
            GameObject creatorFolder = Instantiate(GameObjectReference.instance.creatorFolderButton, folderArea.transform);
            creatorFolder.AddComponent<MultiMenuHighlight>().SetButtonGroup("SFXPaletteMenu");
            creatorFolder.GetComponent<MultiMenuHighlight>().staysToggledOnMultiClick = true;
            creatorFolder.GetComponent<DrasavoCreatorFolderHierarchyButton>().OnFolderSelected += FolderSelected;
            creatorFolder.transform.Find("FolderIcon").GetComponent<DrasavoUIImage>().sprite = SpriteReference.instance.communityFolderIconSprite;
            ((TextMeshProUGUI)creatorFolder.GetComponent<DrasavoCreatorFolderHierarchyButton>().targetGraphic).fontStyle = FontStyles.Bold;
            creatorFolder.GetComponent<DrasavoCreatorFolderHierarchyButton>().SetSingleClickAction(FileSelected);
            creatorFolder.GetComponent<DrasavoCreatorFolderHierarchyButton>().Initialize("Community Pack", "", "Community Packs", new List<string>() { ".rwmeta" }, new List<System.Type>() { typeof(DrasavoSFXPaletteMeta) }, "SFXFiles");
        }

        // Only the direct subfolders of the base path get buttons here. Each folder button handles
        // its own contents from the base path it is given.
        foreach (string dirName in Directory.GetDirectories(filepath))
        {
                
            GameObject folder = Instantiate(GameObjectReference.instance.folderButton, folderArea.transform);
            folder.AddComponent<MultiMenuHighlight>().SetButtonGroup("AudioSFXPaletteMenu");
            folder.GetComponent<MultiMenuHighlight>().staysToggledOnMultiClick = true;
            folder.GetComponent<DrasavoFolderHierarchyButton>().SetSingleClickAction(FileSelected);
            folder.GetComponent<DrasavoFolderHierarchyButton>().OnFolderSelected += FolderSelected;
            folder.GetComponent<DrasavoFolderHierarchyButton>().SetMiddleClickAction(FileSelectedByMiddleClick);
            // Backslashes become forward slashes so that folder paths match the style used by the
            // rest of the path strings.
            folder.GetComponent<DrasavoFolderHierarchyButton>().Initialize(dirName.Replace('\\', '/'), new List<string>() { ".rwmeta" }, new List<System.Type>() { typeof(DrasavoSFXPaletteMeta) }, filepath, "", "SFXFiles", true, true);
        }

        string loadPath = FilesManager.GetBasePathForType("", "", typeof(DrasavoSFXPaletteMeta));
        filesLoading = true;
        // File buttons come last. The coroutine adds them after the folder buttons, so they always
        // sit below the folders.
        StartCoroutine(LoadAllFiles(loadPath, new List<string>() { ".rwmeta" }, new List<System.Type>() { typeof(DrasavoSFXPaletteMeta) }));
    }

    private void FileSelected(string path)
    {
        // The list shows .rwmeta files, and the extension swap points the lookup at the palette
        // file with the same name, e.g. Palettes/Battle.rwmeta becomes Palettes/Battle.rwsfx.
        path = Utilities.ReplaceExtension(path, ".rwsfx");

        selectedSFXPalette = DrasavoLibraryUpgrade.GetContentForFilepath(path);

        introPanel.SetActive(false);
        playlistPanelObj.SetActive(true);

        playlistPanel.Initialize(selectedSFXPalette);
    }

    private void FileSelectedByMiddleClick(string path)
    {
        path = Utilities.ReplaceExtension(path, ".rwsfx");

        ContentItem sfxPalette = DrasavoLibraryUpgrade.GetContentForFilepath(path);

        // The window key includes the palette path, which gives each palette path its own key.
        string key = $"StandaloneSFXPalette|{path}";
        WindowData data = WindowManager.OpenWindow(key, "sfx palette");
        StandaloneSFXPanel panel = WindowManager.WindowObjectForName(data.WindowName, "sfx palette").GetComponent<StandaloneSFXPanel>();

        panel.Initialize(sfxPalette);
    }

    private void DeleteFile(string path)
    {
        playlistToDelete = path;
        PromptManager.YesNoPrompt("Are you sure you want to delete this sfx palette?", ConfirmPlaylistDelete);
    }

    /// <summary>
    /// Does nothing if no delete is pending. After either answer the pending path is cleared, so a
    /// later stray callback is ignored.
    /// </summary>
    private void ConfirmPlaylistDelete(bool confirm)
    {
        if (playlistToDelete == null)
        {
            return;
        }

        if (confirm)
        {
            FilesManager.DeleteFile(playlistToDelete);
            // The list is rebuilt after the delete so that the removed file's button goes away.
            LoadContent();
        }

        playlistToDelete = null;
    }

    public void AddNewSFXButtonPressed()
    {
        RightClickMenu2 menu = UIUtilities.RightClickMenu("Add SFX");
        menu.SetCustomButton("From Content Library", new RightClickProperty("sfx from content library"));
        menu.SetCustomButton("From File Import", new RightClickProperty("sfx from import"));
        menu.SetCustomButton("From Search", new RightClickProperty("sfx from search"));
        menu.OnMenuClosed += RCMenuClosed;
        // Subscribes only for as long as this menu is open; RCMenuClosed removes the handler. None
        // of the three commands is a case in RightClickMenuPressed, so that handler ignores them.
        RightClickButton2.OnButtonPressed += ProcessAddNewSFX;
    }

    private void RCMenuClosed()
    {
        RightClickButton2.OnButtonPressed -= ProcessAddNewSFX;
    }

    private void ProcessAddNewSFX(RightClickProperty p)
    {
        if (p.Command == "sfx from content library")
        {
            OpenContentLibrary();
            return;
        }

        if (p.Command == "sfx from import")
        {
            ExtensionFilter audioFilter = new ExtensionFilter("Audio", new string[] { "ogg", "wav", "mp3" });
            // The browser opens at Application.dataPath and lists only ogg, wav and mp3 files.
            // ConfirmFileImport receives the chosen paths.
            FilesManager.OpenMultiFileBrowser(ConfirmFileImport, "Select audio files", Application.dataPath, new ExtensionFilter[] { audioFilter });
            return;
        }

        if (p.Command == "sfx from search")
        {
            TaskbarSearch.instance.SelectSearchBar("sfx", null);
        }
    }

    private void ConfirmFileImport(string[] files)
    {
        // The work is queued through ThreadDispatcher. A null array (cancelled), an empty array,
        // or a first path without a dot ends the task without importing.
        ThreadDispatcher.AddTask(() =>
        {
            if (files == null)
            {
                return;
            }

            if (files.Length == 0)
            {
                return;
            }

            if (files[0].IndexOf('.') == -1)
            {
                return;
            }

            List<FileImporter.FileImport> imports = new List<FileImporter.FileImport>();
            // selectedSFXPalette is read when the task runs, not when the browser returned. A
            // palette must be selected at that point.
            ContentItem palette = selectedSFXPalette;
            foreach (string file in files)
            {
                // Every file goes to a folder named after the palette, e.g. palette "Battle" gives
                // <new SFX path>Quick Import/Battle/. The source directory is passed with forward
                // slashes.
                FileImporter.FileImport import = new FileImporter.FileImport(file, Path.GetDirectoryName(file).Replace('\\', '/'), palette,
                    FilePathLocation.ReturnNewSFXPath("", "") + "Quick Import/" + selectedSFXPalette.As<SFXPalette>().Name + "/", false);
                imports.Add(import);
            }
            FileImporter.instance.ImportContent(imports);
        });
    }

    public void OpenContentLibrary()
    {
        // AddSFX receives the chosen items, and the browser is limited to DrasavoAudioMeta
        // content.
        ContentLibraryFileBrowser.PrepareFileSelectionAction("Select a one or more files for sfx palette", false, AddSFX, new List<System.Type>() { typeof(DrasavoAudioMeta) }, "sfx");
        WindowManager.OpenWindow("Content Library", "content library");
    }

    void AddSFX (List<ContentItem> content)
    {
        foreach (ContentItem c in content)
        {
            // An item is added only if it is audio metadata and its path lies under the new-SFX
            // folder for its own creator and pack. Any other item is skipped without notice.
            if (c.Content is DrasavoAudioMeta && c.FullFilePath.Contains(FilePathLocation.ReturnNewSFXPath(FilesManager.GetContentCreator(c.Content), FilesManager.GetContentPack(c.Content))))
            {
                selectedSFXPalette.As<SFXPalette>().AddTrack(c);
            }
        }
    }

    public void CreateSFXPalette()
    {
        // Shows the target folder relative to the data path by cutting off the first
        // dataPath.Length characters, so selectedFolder must begin with dataPath.
        PromptManager.InputPrompt("Creating new SFX Palette\n" + selectedFolder.Substring(FilePathLocation.dataPath.Length)
            + "\n\nEnter a name for your new SFX palette", ConfirmSFXPalette, "");
    }

    private void ConfirmSFXPalette(string name)
    {
        // A null name means the prompt was cancelled, so the method returns silently. An empty
        // name brings up an alert instead.
        if (name == null)
        {
            return;
        }
            
        if (string.IsNullOrEmpty(name))
        {
            PromptManager.AlertPrompt("You must enter a name for your SFX palette!");
            return;
        }

        SFXPalette newSFXPalette = new SFXPalette(name);

        // The file name is the cleaned palette name plus .rwsfx in the selected folder. The same
        // name is checked for an existing file before saving.
        proposedPath = SelectedFolder + Utilities.AllowableFilenameString(newSFXPalette.Name) + ".rwsfx";
        proposedPalette = newSFXPalette;
        if (FilesManager.FileExists(proposedPath))
        {
            PromptManager.YesNoPrompt("A SFX Palette with this name already exists\nWould you like to overwrite it?", ConfirmOverwrite);
            return;
        }
        ConfirmSave();
    }

    private void ConfirmOverwrite(bool confirm)
    {
        if (confirm)
        {
            ConfirmSave();
            return;
        }

        proposedPath = "";
        proposedPalette = null;
    }

    /// <summary>
    /// Writes the palette and then a .rwmeta beside it. The meta has to exist before LoadContent,
    /// because the list only shows .rwmeta files.
    /// </summary>
    private void ConfirmSave()
    {
        FilesManager.SaveFile(proposedPalette, proposedPath);
        FilesManager.SaveFile(new DrasavoSFXPaletteMeta(proposedPalette), Utilities.ReplaceExtension(proposedPath, ".rwmeta"));
        FileSelected(proposedPath);
        LoadContent();

        proposedPath = "";
        proposedPalette = null;

    }

    /// <summary>
    /// Looks only at files directly in fullFolderPath, with no recursion. The extension match is
    /// exact and case-sensitive against the list, e.g. ".rwmeta".
    /// </summary>
    private IEnumerator LoadAllFiles(string fullFolderPath, List<string> allowableExtensions, List<System.Type> allowableTypes)
    {
        Debug.Log("Loading files: " + allowableExtensions[0]);
        foreach (string filePath in Directory.GetFiles(fullFolderPath))
        {
            Debug.Log("Loading file: " + filePath);
            if (allowableExtensions.Contains(Path.GetExtension(filePath)))
            {
                Debug.Log("Allowable extension");
                // Each matching file gets one button. The layout is rebuilt before the coroutine
                // yields, so each new button is laid out before the next frame.
                GameObject button = Instantiate(GameObjectReference.instance.fileButton, folderArea.transform);
                button.GetComponent<DrasavoFileButton>().Initialize(filePath, allowableTypes, true);
                if (button != null)
                {
                    button.GetComponent<MultiMenuHighlight>().SetButtonGroup("AudioSFXPaletteMenu");
                    button.GetComponent<MultiMenuHighlight>().staysToggledOnMultiClick = true;
                    button.GetComponent<DrasavoFileButton>().SetSingleClickFunction(FileSelected);
                    button.GetComponent<MultiSelectable>().Initialize("SFXFiles");
                    SetRightClickOptions(button, filePath);
                }

                LayoutRebuilder.ForceRebuildLayoutImmediate(folderArea as RectTransform);
                // Only matching files cost a frame. Files with other extensions are skipped
                // without waiting.
                yield return null;
            }            
        }
        // Reached only if the loop runs to the end; see the filesLoading field.
        filesLoading = false;
    }

    /// <summary>
    /// Per-file commands carry the palette path in a ContentItem. Tag, genre, copy and cut carry no
    /// path, and paste targets the palette base folder. Of these commands, only sfxopen and
    /// sfxopennewwindow are cases in RightClickMenuPressed.
    /// </summary>
    private void SetRightClickOptions(GameObject button, string playlistPath)
    {
        GenericRightClick rcm = button.AddComponent<GenericRightClick>();

        RightClickProperty openProperty = new RightClickProperty("sfxopen", new ContentItem(playlistPath), null);
        rcm.AddRightClickProperty("Open", openProperty);
        RightClickProperty openNewProperty = new RightClickProperty("sfxopennewwindow", new ContentItem(playlistPath), null);
        rcm.AddRightClickProperty("Open in new window", openNewProperty);
        rcm.AddRightClickProperty("DIVIDER", null);
        RightClickProperty renameProperty = new RightClickProperty("rename", new ContentItem(playlistPath), null);
        rcm.AddRightClickProperty("Rename", renameProperty);
        RightClickProperty duplicateProperty = new RightClickProperty("duplicate", new ContentItem(playlistPath), null);
        rcm.AddRightClickProperty("Duplicate", duplicateProperty);
        RightClickProperty deleteProperty = new RightClickProperty("deleteselected", new ContentItem(playlistPath), null);
        rcm.AddRightClickProperty("Delete", deleteProperty);

        rcm.AddDivider();

        RightClickProperty addTagsProperty = new RightClickProperty("changetagsselected", "Change the tags of the selected files");
        rcm.AddRightClickProperty("Set Tags", addTagsProperty);
        RightClickProperty genreProperty = new RightClickProperty("changegenreselected", "Change the genre of the selected files");
        rcm.AddRightClickProperty("Set Genre", genreProperty);
        RightClickProperty subgenreProperty = new RightClickProperty("changesubgenreselected", "Change the subgenre of the selected files");
        rcm.AddRightClickProperty("Set Subgenre", subgenreProperty);

        rcm.AddDivider();

        RightClickProperty copyProperty = new RightClickProperty("copyfiles");
        rcm.AddRightClickProperty("Copy", copyProperty);
        RightClickProperty cutProperty = new RightClickProperty("cutfiles");
        rcm.AddRightClickProperty("Cut", cutProperty);
        RightClickProperty pasteProperty = new RightClickProperty("pastefiles", new ContentItem("", FilePathLocation.ReturnSFXPaletteBasePath()), null);
        rcm.AddRightClickProperty("Paste", pasteProperty);

        rcm.AddDivider();
        RightClickProperty hotkeyProperty = new RightClickProperty("Assign Hotkey", new ContentItem(playlistPath), null);
        rcm.AddRightClickProperty("Assign Hotkey", hotkeyProperty);
        RightClickProperty getURIProperty = new RightClickProperty("Get URI", new ContentItem(playlistPath), null);
        rcm.AddRightClickProperty("Copy URI string", getURIProperty);
    }

    private void RightClickMenuPressed(RightClickProperty value)
    {
        if (value == null)
        {
            return;
        }

        // The command is lowercased before matching, so every case label below is written in
        // lowercase.
        switch (value.Command.ToLower())
        {
            case "add to sfxpalette":
                {
                    // Loads the palette named by the menu entry's path and adds a track for each
                    // selected SFXMetaListButton or AmbienceTrackButton. Then it saves the palette
                    // back to the same path.
                    ContentItem playlistContent = DrasavoLibraryUpgrade.GetContentForFilepath(value.Data.FullFilePath);
                    SFXPalette sfxPalette = playlistContent.Content as SFXPalette;

                    foreach (MultiSelectable ms in FileSelection.SelectedContent)
                    {
                        SFXMetaListButton sb = ms.GetComponent<SFXMetaListButton>();

                        if (sb != null)
                        {
                            sfxPalette.AddTrack(sb.Content);
                        }
                        else if (ms.GetComponent<AmbienceTrackButton>() != null)
                        {
                            sfxPalette.AddTrack(ms.GetComponent<AmbienceTrackButton>().MyContent);
                        }
                    }
                    FilesManager.SaveFile(new ContentItem(value.Data.FullFilePath, sfxPalette));
                    // The count shown is the size of the whole selection.
                    PromptManager.TempPrompt($"{FileSelection.SelectedContent.Count} SFX added to ambience:\n{sfxPalette.Name}", 1.0f);
                    break;
                }

            case "add effect":
                // The option string comes from value.Data.Content and is added to the track of
                // each selected AmbienceTrackButton. Selected items of other kinds are skipped.
                foreach (MultiSelectable ms in FileSelection.SelectedContent)
                {
                    AmbienceTrackButton atb = ms.GetComponent<AmbienceTrackButton>();

                    if (atb != null)
                    {
                        atb.MyContent.As<AmbienceTrack>().AddOption(value.Data.Content as string);
                    }
                }
                break;
                
            case "remove effect":
                foreach (MultiSelectable ms in FileSelection.SelectedContent)
                {
                    AmbienceTrackButton atb = ms.GetComponent<AmbienceTrackButton>();

                    if (atb != null)
                    {
                        atb.MyContent.As<AmbienceTrack>().RemoveOption(value.Data.Content as string);
                    }
                }
                break;

            case "sfxopen":
                FileSelected(value.Data.FullFilePath);
                break;

            case "sfxopennewwindow":
                FileSelectedByMiddleClick(value.Data.FullFilePath);
                break;

            case "sfxdelete":
                DeleteFile(value.Data.FullFilePath);
                break;
        }
    }
}
