/*
 * Keeps the user's folder shortcuts, stored in CLShortcuts.rwfile under the misc path, and builds
 * one button per entry under holder. On enable it loads the list, subscribes to drops on the drop
 * box and to global right-click presses, and builds the buttons. On disable it unsubscribes and
 * clears them. Adding a shortcut from a dragged item, or removing one from a right-click command,
 * saves the whole list and then rebuilds every button. Selecting a button forwards its folder,
 * creator and pack to the file browser.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using System;

public class ContentLibraryShortcutPanel : MonoBehaviour
{
    public Transform holder;
    public ContentLibraryFileBrowser browser;
    public ArkenDropContentBox dropBox;
    List<ContentLibraryFileBrowser.FolderNavigation> folders;

    void OnEnable()
    {
        // Starts with an empty list, so a missing file gives no shortcuts.
        folders = new List<ContentLibraryFileBrowser.FolderNavigation>();
        if(FilesManager.FileExists(FilePathLocation.miscPath+"CLShortcuts.rwfile"))
        {
            folders = FilesManager.LoadFile(FilePathLocation.miscPath + "CLShortcuts.rwfile") as List<ContentLibraryFileBrowser.FolderNavigation>;
        }
        dropBox.OnContentItemSet += ContentDraggedToBox;
        CreateFolderShortcutButtons();

        // This is a static event, so every enabled panel receives each press; OnDisable must
        // remove the handler again.
        RightClickButton2.OnButtonPressed += ProcessRightClick;
    }

    void ProcessRightClick(RightClickProperty p)
    {
        if (p.Command == "Remove Folder Shortcut")
        {
            RemoveShortcut(p.Data.As<ContentLibraryFileBrowser.FolderNavigation>());
        }
    }

    public List<ContentLibraryFileBrowser.FolderNavigation> ShortcutFolders
    {
        get { return folders; }
    }

    public void ContentDraggedToBox(ContentItem item)
    {
        List<ContentItem> folder = new List<ContentItem>();
        folder.Add(item);
        AddShortcut(folder);
    }

    public void AddShortcut(List<ContentItem> newFolders)
    {
        Debug.Log("Adding shortcut!");
        foreach(ContentItem c in newFolders)
        {
            // FilePath is expected to have four '|'-separated parts, and parts 1 to 3 become
            // folder, creator and pack. For example, "x|Maps/Caves||" gives folder "Maps/Caves"
            // with an empty creator and pack. Paths of any other shape are skipped without a
            // message.
            string[] folderSplit = c.FilePath.Split('|');

            if(folderSplit.Length==4)
            {
                ContentLibraryFileBrowser.FolderNavigation navigator = new ContentLibraryFileBrowser.FolderNavigation(folderSplit[1], folderSplit[2], folderSplit[3]);
                // Duplicate detection depends on how FolderNavigation defines equality. A
                // duplicate only shows a short prompt.
                if (!folders.Contains(navigator))
                {
                    folders.Add(navigator);
                }
                else
                {
                    PromptManager.TempPrompt("A shortcut to this folder already exists!", 1f);
                }
            }
            
        }
        // Saves and rebuilds once after the whole batch, even when nothing was added.
        SaveFolderShortcuts();

        CreateFolderShortcutButtons();
    }

    public void RemoveShortcut(ContentLibraryFileBrowser.FolderNavigation folder)
    {
        // Remove uses the same FolderNavigation equality as Contains does when adding.
        folders.Remove(folder);
        SaveFolderShortcuts();
        CreateFolderShortcutButtons();
    }

    void SaveFolderShortcuts()
    {
        FilesManager.SaveFile(folders, FilePathLocation.miscPath + "CLShortcuts.rwfile");
    }

    void OnDisable()
    {
        RightClickButton2.OnButtonPressed -= ProcessRightClick;
        dropBox.OnContentItemSet -= ContentDraggedToBox;
        UIUtilities.ClearButtons(holder, new string[] { "DragFoldersHereArea" });
    }

    void CreateFolderShortcutButtons()
    {
        UIUtilities.ClearButtons(holder,new string[] { "DragFoldersHereArea", "ContentOpenIndicator" });
        foreach (ContentLibraryFileBrowser.FolderNavigation f in folders)
        {
            GameObject btnObj = Instantiate(Resources.Load("Prefabs/UI/ContentLibrary/ContentLibraryFolderButton"), holder) as GameObject;
            btnObj.GetComponent<ContentLibraryFolderShortcut>().Initialize(f._filePath, f._creator, f._packName, this);
            // Each button's selection is routed through FolderChanged to the browser.
            btnObj.GetComponent<ContentLibraryFolderShortcut>().OnFolderSelected += FolderChanged;
        }
    }

    public void FolderChanged(string folder, string creator, string pack)
    {
        browser.FolderChangedExternal(folder, creator, pack);
    }
}
