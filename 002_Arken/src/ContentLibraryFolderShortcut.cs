/*
 * Drives one folder shortcut button in the content library shortcut list. Initialize stores the
 * folder, creator and pack, labels the button with the last path segment and sets a hover tooltip
 * with the pack-relative path. Selecting the button raises OnFolderSelected with the stored
 * triple. A right click opens a menu whose remove command carries a FolderNavigation of the same
 * triple back to the panel.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using UnityEngine.EventSystems;

public class ContentLibraryFolderShortcut : MonoBehaviour, IPointerClickHandler
{
    public TextButton myBtn;
    public TooltipTextObject hoverText;
    private ContentLibraryShortcutPanel basePanel;

    private string myFolder;
    private string myCreator;
    private string myPack;

    public event StringStringStringEvent OnFolderSelected;
    public void Initialize(string folder, string creator, string pack, ContentLibraryShortcutPanel panel)
    {
        myFolder = folder;
        myCreator = creator;
        myPack = pack;
        basePanel = panel;

        // A folder with no '/' is shown whole, while "Maps/Caves" is shown as "Caves".
        if (folder.LastIndexOf('/') == -1)
        {
            myBtn.Text = folder;
        }
        else
        {
            myBtn.Text = folder.Substring(folder.LastIndexOf('/') + 1);
        }
        // Strips FilePathLocation.dataPath from the front of the pack path, so the pack path is
        // expected to start with it; a shorter pack path would make Substring throw.
        hoverText.SetHighlightText(FilePathLocation.ReturnPackPath(creator, pack).Substring(FilePathLocation.dataPath.Length) + folder);

    }

    public void FolderSelected()
    {
        if (OnFolderSelected != null)
        {
            OnFolderSelected(myFolder, myCreator, myPack);
        }
    }

    public void OnPointerClick(PointerEventData eventData)
    {
        if (eventData.button==PointerEventData.InputButton.Right)
        {
            // The command text must match the string ContentLibraryShortcutPanel.ProcessRightClick
            // compares against, which is what removes the shortcut.
            UIUtilities.RightClickMenu("Folder shortcut").SetCustomButton("Remove shortcut", new RightClickProperty("Remove Folder Shortcut", new ContentItem("", new ContentLibraryFileBrowser.FolderNavigation(myFolder, myCreator, myPack)), null));
        }
    }

    public void RemoveShortcut()
    {
        basePanel.RemoveShortcut(new ContentLibraryFileBrowser.FolderNavigation(myFolder, myCreator, myPack));
    }
}
