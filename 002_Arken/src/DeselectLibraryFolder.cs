/*
 * A pointer press here clears all folder selection and returns the linked panel to its base
 * folder.
 */
using UnityEngine;
using UnityEngine.EventSystems;

public class DeselectLibraryFolder : MonoBehaviour, IPointerDownHandler
{
    public FolderBasePanel folderPanel;

    public void OnPointerDown(PointerEventData eventData)
    {
        ArkenFolderHierarchyButton.DeselectAllFolders();
        folderPanel.ReturnToBaseFolder();
    }
}
