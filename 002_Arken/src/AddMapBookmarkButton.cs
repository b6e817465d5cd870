/*
 * Keeps a bookmark toolbar button in step with the map's object placement mode and starts bookmark
 * placement. While the component is enabled it listens for placement-type changes, lights the
 * button and shows the optional explanation text only in Bookmark mode, and refreshes the
 * surrounding layout.
 */
using UnityEngine;

public class AddMapBookmarkButton : MonoBehaviour
{
    public GameObject placementExplanationText;

    void OnEnable()
    {
        MapOptions.OnObjectPlacementTypeChangedUI += PlacementTypeChanged;
        // Runs the handler once straight away, so the button matches the current mode even if no
        // change event fires after enabling.
        PlacementTypeChanged();
    }

    private void PlacementTypeChanged()
    {
        GetComponent<ArkenTextImageButton>().toggledOn = MapOptions.objectPlacementType == MapOptions.ObjectPlacementType.Bookmark;
        GetComponent<ArkenTextImageButton>().RefreshButton();

        if (placementExplanationText != null)
        {
            placementExplanationText.SetActive(MapOptions.objectPlacementType == MapOptions.ObjectPlacementType.Bookmark);
            // Waits a frame before refreshing the grandparent's layout, so the text that was just
            // shown or hidden is measured at its new size.
            UIUtilities.RefreshLayoutOneFrameDelay(transform.parent.parent as RectTransform);
        }
    }

    void OnDisable()
    {
        MapOptions.OnObjectPlacementTypeChangedUI -= PlacementTypeChanged;
    }

    public void AddBookmark()
    {
        PlaceMapTile.instance.BookmarkPlacement();
    }

    public void SetStartPoint()
    {
        // Places the special start-point bookmark; other code finds it by the description
        // "StartPoint", so this string must match.
        PlaceMapTile.instance.BookmarkPlacement("S.P", "StartPoint");
    }
}    
