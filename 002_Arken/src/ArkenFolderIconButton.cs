/*
 * Shows one folder as an icon with a label and reports when the user opens it. Initialize stores
 * the folder's path, creator and pack, picks the icon sprite from Editable, and subscribes to
 * static delete, rename and double-click events, which OnDestroy removes again. Delete and rename
 * events are matched against PathWithPack, which is the pack prefix plus the folder path, so the
 * icon destroys itself or takes the new name when its own folder changes. Opening the folder,
 * either by double-clicking the active button or through the right-click "Open folder" item,
 * raises OnFolderChanged with the path, creator and pack. Dragging emits a
 * "FOLDER|path|creator|pack" string, which PackStringMatch checks.
 */
using System;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using System.Collections;
using System.IO;
using TMPro;

public class ArkenFolderIconButton : MonoBehaviour, IPointerClickHandler, IDragHandler
{
    #region Variables

    /// <summary>
    /// The path without the pack prefix, for example "Maps/Dungeons"; RenamedCheck rewrites it
    /// after a rename.
    /// </summary>
    private string fullPath;
    private string myCreator;
    private string myPack;
    /// <summary>
    /// When this label is set, it is shown instead of the path's last segment, including after a
    /// rename.
    /// </summary>
    private string customFolderName;

    /// <summary>
    /// Cached from Editable in Initialize; it picks the sprite and decides whether edit items
    /// appear in the right-click menu.
    /// </summary>
    private bool canEdit = false;
    
    public TextMeshProUGUI myText;

    public Sprite cleanFolder;
    public Sprite protectedFolder;

    public Image folderIcon;

    public static event StringStringStringEvent OnFolderChanged;
    #endregion

    #region Initializing

    public void Initialize(string folderPath, string creator, string packName, string folderName, float sizeIncrease = 1)
    {
        fullPath = folderPath;
        myCreator = creator;
        myPack = packName;

        // Editable reads all three fields above, so it must run after they are set.
        canEdit = Editable;

        folderIcon.sprite = canEdit ? cleanFolder : protectedFolder;

        UpdateSize(sizeIncrease);

        customFolderName = folderName;
        // A null or empty folderName falls back to the last path segment, so "Maps/Dungeons" shows
        // "Dungeons".
        if (String.IsNullOrEmpty(folderName))
            GetComponent<ArkenTextImageButton>().Text = Path.GetFileName(folderPath);
        else
            GetComponent<ArkenTextImageButton>().Text = folderName;

        // double click on folder icon
        InputManager.OnLeftDoubleClick += DoubleClick;

        // Check to see if the folder is deleted or renamed
        FilesManager.OnFolderDeleted += DeletedCheck;
        // Both delete events go to the same handler, and every subscription here has a matching
        // removal in OnDestroy.
        FilePathLocation.OnFolderRemoved += DeletedCheck;
        FilesManager.OnFolderRenamed += RenamedCheck;

        StartCoroutine(AddTooltip());
    }

    #endregion

    #region Getters

    public bool Editable
    {
        get
        {
            // Creator and pack must both equal "" (null fails the test), and the path must contain
            // '/', so top-level folders such as "Maps" stay protected; the listed built-in
            // subfolders are also excluded. For example, "Maps/Dungeons" with an empty creator and
            // pack is editable, but "Maps/Autosave" is not.
            return myCreator == "" && myPack == "" && fullPath.IndexOf('/') != -1
                && fullPath != "Maps/Autosave" && fullPath != "Encyclopedia/Notes"
                && fullPath != "Encyclopedia/NotePresets"
                && fullPath != "Audio/Songs" && fullPath != "Audio/SFX"
                && fullPath != "Media/Cartographer" && fullPath != "Media/Encyclopedia";
        }
    }

    public void UpdateSize(float sizeIncrease)
    {
        transform.localScale = Vector3.one * sizeIncrease;
    }

    public string FullPath
    {
        get { return fullPath; }
    }

    public string PathWithPack
    {
        // This is the pack-prefixed form in which the delete and rename events name folders.
        get { return FilePathLocation.ReturnPackPath(myCreator, myPack) + FullPath; }
    }

    public bool PackStringMatch(string packString)
    {
        // Expects exactly the four fields written by OnDrag, so a path containing '|' splits into
        // more than four fields and never matches.
        string[] myInfo = packString.Split(new char[] { '|' });
        if (myInfo.Length != 4)
            return false;

        if (myInfo[0] != "FOLDER")
            return false;
        else if (myInfo[1] != fullPath)
            return false;

        // A "?" field is accepted in place of a null creator or pack, so an icon with a null
        // creator or pack matches its own drag string.
        if (myInfo[2] != myCreator && !(myInfo[2] == "?" && myCreator == null))
            return false;
        else if (myInfo[3] != myPack && !(myInfo[3] == "?" && myPack == null))
            return false;

        return true;
    }


    #endregion

    #region Utilities
    private IEnumerator AddTooltip()
    {
        // Waits one frame so the label's layout has run before isTextTruncated is read; a tooltip
        // with the full text is added only when the label is cut off.
        yield return null;
        if (myText.isTextTruncated)
        {
            gameObject.AddComponent<TooltipTextObject>().highlightText = myText.text;
        }
    }

    private void DeletedCheck(string folder)
    {
        if (folder == PathWithPack)
            Destroy(this.gameObject);
    }

    private void RenamedCheck(string oldFolder, string newFolder)
    {
        if (PathWithPack == oldFolder)
        {
            Debug.Log("Rename successful! " + newFolder);
            // Strips the pack prefix from the new path: with prefix P and new path P +
            // "Maps/Cellars", fullPath becomes "Maps/Cellars". Creator and pack are unchanged, so
            // PathWithPack then returns the new full path.
            fullPath = newFolder.Substring(FilePathLocation.ReturnPackPath(myCreator, myPack).Length);
            if (String.IsNullOrEmpty(customFolderName))
                GetComponent<ArkenTextImageButton>().Text = Path.GetFileName(fullPath);
            else
                GetComponent<ArkenTextImageButton>().Text = customFolderName;
        }
    }

    public void Pressed()
    {
    }

    private void DoubleClick()
    {
        // The double-click event is static and reaches every icon, so only the icon whose button
        // is Active reports itself.
        if (GetComponent<ArkenButton>().CurrentState == ArkenButton.State.Active)
        {
            if (OnFolderChanged != null)
                OnFolderChanged(fullPath, myCreator, myPack);
        }
    }
    #endregion


    private void OnDestroy()
    {
        // Static events keep their handlers referenced, so each subscription from Initialize is
        // dropped here to stop calls on a destroyed icon.
        InputManager.OnLeftDoubleClick -= DoubleClick;
        FilesManager.OnFolderDeleted -= DeletedCheck;
        FilePathLocation.OnFolderRemoved -= DeletedCheck;
        FilesManager.OnFolderRenamed -= RenamedCheck;
    }

    public void OnPointerClick(PointerEventData eventData)
    {
        if (eventData.button == PointerEventData.InputButton.Right)
        {
            RightClickMenu2 menu = UIUtilities.RightClickMenu("Folder options");

            menu.SetCustomButton("Open folder", new RightClickProperty("open this folder"));
            // Edit items appear only for editable folders, and Paste is added only when the
            // clipboard holds files.
            if (canEdit)
            {
                menu.AddDivider();

                menu.SetCustomButton("Rename", new RightClickProperty("rename folder", new ContentItem("", PathWithPack), null));
                menu.SetCustomButton("Duplicate", new RightClickProperty("duplicate folder", new ContentItem("", PathWithPack), null));
                menu.SetCustomButton("Delete", new RightClickProperty("deleteselected", "Delete the selected content"));

                if (CopyPasteManager.FileType == CopyPasteManager.CopyFileType.File)
                {
                    menu.AddDivider();

                    menu.SetCustomButton("Paste", new RightClickProperty("pastefiles", new ContentItem("", PathWithPack), null));
                }
            }
            
            menu.OnMenuClosed += RCMClosed;
            // The handler listens to the static button event only while this menu is open;
            // RCMClosed or the first handled press removes it, so later menus from other objects
            // don't reach this icon.
            RightClickButton2.OnButtonPressed += ProcessRightClick;
        }
    }

    private void RCMClosed()
    {
        RightClickButton2.OnButtonPressed -= ProcessRightClick;
    }

    private void ProcessRightClick(RightClickProperty p)
    {
        // Only the open command is acted on here, but any command ends the subscription below.
        if (p.Command == "open this folder" && OnFolderChanged != null)
            OnFolderChanged(fullPath, myCreator, myPack);

        RightClickButton2.OnButtonPressed -= ProcessRightClick;
    }

    public void OnDrag(PointerEventData eventData)
    {
        // A null creator or pack is written as "?", which PackStringMatch accepts back as null.
        UIUtilities.CreateDraggable("FOLDER|" + fullPath + "|" + ((myCreator == null) ? "?" : myCreator) + "|" + ((myPack == null) ? "?" : myPack));
    }
}
