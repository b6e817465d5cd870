/*
 * Starts a drag of the content behind the currently selected preset, doing nothing when no preset,
 * path or library item exists.
 */
using Crosstales.FB;
using UnityEngine;
using UnityEngine.UI;

public class QuickAccessMenuLinkBtn : MonoBehaviour
{
    public void CreateDraggable()
    {
        if (SelectedContentManager.CurrentlySelectedPreset == null)
        {
            return;
        }
        if (string.IsNullOrEmpty(SelectedContentManager.CurrentlySelectedPreset.TilePath))
        {
            return;
        }
        // The preset's path is relative and is resolved through the library.
        ContentItem c = DrasavoLibraryUpgrade.GetContentForRelativeFilePath(SelectedContentManager.CurrentlySelectedPreset.TilePath);
        if (c == null)
        {
            return;
        }
        UIUtilities.CreateDraggable(c);
    }

}
