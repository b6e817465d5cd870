/*
 * Base for panels that browse folders. It tracks a base folder and a selected folder, and reloads
 * through the subclass's LoadContent whenever folder hierarchy buttons or FilesManager report
 * changes. It subscribes only while enabled. A selection is accepted only for paths inside the
 * data path's MyAssets folder, and is stored with forward slashes and a trailing slash. Deleting
 * the selected folder sends the selection back to the base folder, and a right click offers to
 * paste into the base folder.
 */
using UnityEngine;
using UnityEngine.EventSystems;

public abstract class FolderBasePanel : MonoBehaviour, IPointerClickHandler
{
    public Transform folderArea;
    protected string selectedFolder;
    protected string baseFolder;

    public string SelectedFolder
    {
        get
        {
            return selectedFolder;
        }
    }

    public string BaseFolder
    {
        get
        {
            return baseFolder;
        }
    }

    public abstract void LoadContent();

    /// <summary>
    /// Subclasses that override OnEnable or OnDisable must call the base versions, or the
    /// subscriptions become unbalanced.
    /// </summary>
    protected virtual void OnEnable()
    {
        DrasavoFolderHierarchyButton.OnFoldersChanged += LoadContent;
        ArkenUserFolderHierarchyButton.OnFoldersChanged += LoadContent;
        FilesManager.OnFilesChanged += LoadContent;
        FilesManager.OnFolderDeleted += FolderDeleted;
    }

    protected virtual void OnDisable()
    {
        DrasavoFolderHierarchyButton.OnFoldersChanged -= LoadContent;
        ArkenUserFolderHierarchyButton.OnFoldersChanged -= LoadContent;
        FilesManager.OnFilesChanged -= LoadContent;
        FilesManager.OnFolderDeleted -= FolderDeleted;
    }

    protected virtual void FolderSelected(string folder)
    {
        //if the folder passed in isn't inside MyAssets/, abort
        if (!folder.Contains(FilePathLocation.dataPath + "MyAssets/"))
        {
            return;
        }

        // Example: dataPath + "MyAssets/Maps\Town" becomes dataPath + "MyAssets/Maps/Town/".
        selectedFolder = folder.Replace('\\', '/');

        if (!selectedFolder.EndsWith("/"))
        {
            selectedFolder += "/";
        }
    }

    protected void SetBaseFolder(string folder)
    {
        baseFolder = folder;
    }

    void FolderDeleted(string folder)
    {
        // This is an exact string comparison, so the deleted path must match the stored selection,
        // trailing slash included.
        if (folder == selectedFolder)
        {
            FolderSelected(baseFolder);
        }
    }

    public void ReturnToBaseFolder()
    {
        // As with any selection, a base folder outside MyAssets leaves the current selection
        // unchanged.
        FolderSelected(baseFolder);
    }

    public void OnPointerClick(PointerEventData eventData)
    {
        if (eventData.button == PointerEventData.InputButton.Right)
        {
            // The paste target is the base folder, not the selected one.
            UIUtilities.RightClickMenu("Folder panel").SetCustomButton("Paste", new RightClickProperty("pastefiles", new ContentItem("", baseFolder, false), null));
        }
    }
}
