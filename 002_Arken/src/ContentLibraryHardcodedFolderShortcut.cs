/*
 * Fixed shortcut buttons that forward to the shortcut panel: either a configured folder with empty
 * creator and pack, or the "Content Packs" root with null creator and pack.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using UnityEngine.EventSystems;

public class ContentLibraryHardcodedFolderShortcut : MonoBehaviour
{
    public ContentLibraryShortcutPanel shortcutPanel;
    public string myFolder;

    public event StringStringStringEvent OnFolderSelected;

    public void FolderSelected()
    {
        shortcutPanel.FolderChanged(myFolder, "", "");
    }

    public void OfficialFolderSelected()
    {
        shortcutPanel.FolderChanged("Content Packs", null, null);
    }
}
