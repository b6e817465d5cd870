/*
 * Shows one playlist entry in a list and handles its mouse input. Initialize labels the row and
 * subscribes to file delete and rename events. Deleting this file destroys the row, and renaming
 * it re-subscribes and reinitializes the row with the content at the new path. A right-click
 * builds a menu of file actions, a double left-click opens the playlist's link, and a left-drag
 * starts a draggable.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;
using SmartLocalization;

public class PlaylistListUI : MonoBehaviour, IPointerClickHandler, IDragHandler
{
    ContentItem playlist;

    public DrasavoTextImageButton nameText;

    public string GetFolderPath
    {
        // Folder of the playlist with forward slashes and a trailing slash, for example
        // Lists\Mix\a.pl gives Lists/Mix/.
        get { return System.IO.Path.GetDirectoryName(playlist.FullFilePath).Replace('\\', '/') + "/"; }
    }

    public void Initialize(ContentItem item)
    {
        playlist = item;
        nameText.Text = FilesManager.GetContentName(item.Content);

        FilesManager.OnFileDeleted += RemoveFile;
        FilesManager.OnFileRenamed += RenameFile;
    }

    public void PlayPlaylist()
    {
        MusicPlayer.SetPlaylist(playlist, true);
    }

    public void StopMusic()
    {
        MusicCommand.ExternalStop();
    }

    void RemoveFile(string file)
    {
        if(file == playlist.FullFilePath)
        {
            Destroy(this.gameObject);
        }
    }

    void RenameFile(string oldFile, string newFile)
    {
        if (oldFile == playlist.FullFilePath)
        {
            // Unsubscribing first matters because Initialize subscribes again; without it each
            // rename would add another pair of handlers.
            FilesManager.OnFileDeleted -= RemoveFile;
            FilesManager.OnFileRenamed -= RenameFile;
            Initialize(DrasavoLibraryUpgrade.GetContentForFilepath(newFile, false));
        }
    }

    public void OnPointerClick(PointerEventData eventData)
    {
        if(eventData.button == PointerEventData.InputButton.Right)
        {
            RightClickMenu2 rightClick = UIUtilities.RightClickMenu("Playlist options");

            rightClick.SetCustomButton("Open", new RightClickProperty("Activate Link", new ContentItem("", playlist.FilePath, false), "", false));

            rightClick.AddDivider();
            // Rename is offered only when exactly one item is selected; Delete, Copy and Cut are
            // given no item from this row.
            if(FileSelection.SelectedContent.Count == 1)
                rightClick.SetCustomButton("Rename", new RightClickProperty("rename", playlist, "Rename this file"));
            
            rightClick.SetCustomButton("Duplicate", new RightClickProperty("duplicate", playlist, null));
            rightClick.SetCustomButton("Delete", new RightClickProperty("deleteselected", "Delete the selected content"));
            rightClick.AddDivider();
            rightClick.SetCustomButton("Copy", new RightClickProperty("copyfiles"));
            rightClick.SetCustomButton("Cut", new RightClickProperty("cutfiles"));
            // Paste appears only when files are on the clipboard, and it targets this playlist's
            // folder.
            if (CopyPasteManager.FileType == CopyPasteManager.CopyFileType.File)
                rightClick.SetCustomButton("Paste", new RightClickProperty("pastefiles", new ContentItem("", GetFolderPath, false), null));
            rightClick.AddDivider();
            rightClick.SetCustomButton("Assign Hotkey", new RightClickProperty("Assign Hotkey", playlist, "Assign this content to a hotkey"));
            rightClick.SetCustomButton("Copy URI string", new RightClickProperty("Get URI", playlist, null));
        }
        else if(eventData.button == PointerEventData.InputButton.Left)
        {
            if (InputManager.doubleLeftClicked)
            {
                ContentLinkManager.ProcessLink(playlist.FilePath);
            }
        }
    }

    public void OnDrag(PointerEventData pointer)
    {
        // Only left-button drags create a draggable.
        if(pointer.button != PointerEventData.InputButton.Left)
        {
            return;
        }

        UIUtilities.CreateDraggable();
    }

    void OnDestroy()
    {
        FilesManager.OnFileDeleted -= RemoveFile;
        FilesManager.OnFileRenamed -= RenameFile;
    }
}
