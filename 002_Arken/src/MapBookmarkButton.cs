/*
 * Shows one bookmark in the panel list and handles clicks, drags and right-clicks on it.
 * Initialize must run first: it stores the bookmark, sets the label and subscribes to the current
 * map's removal event, which OnDestroy unsubscribes again. The start-point bookmark cannot be
 * deleted from its button.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class MapBookmarkButton : MonoBehaviour, IDragHandler, IPointerDownHandler {
    
    MapBookmark myBookmark;
    public ArkenTextImageButton myText;
    public GameObject deleteButton;

    public void Initialize (MapBookmark bookmark)
    {
        myBookmark = bookmark;
        // Label is the identifier, then ": " and the description when present, for example "S.P:
        // StartPoint".
        myText.Text = bookmark.Name + (!string.IsNullOrEmpty(bookmark.Description) ? ": " + bookmark.Description : "");
        if (bookmark.Description == "StartPoint") deleteButton.SetActive(false);
        LayoutRebuilder.ForceRebuildLayoutImmediate(transform.parent as RectTransform);

        MapManagerUpgrade.CurrentMap.OnMapBookmarkRemoved += BookmarkRemoved;
    }

    void OnEnable ()
    {
        if (myBookmark == null) return;
        // Hides delete again on each later enable, once a bookmark is set.
        if (myBookmark.Description == "StartPoint") deleteButton.SetActive(false);
    }

    void OnDestroy ()
    {
        MapManagerUpgrade.CurrentMap.OnMapBookmarkRemoved -= BookmarkRemoved;
    }

    public void GoToBookmark ()
    {
        // With Shift held the camera pans to the bookmark; otherwise it jumps there directly.
        if (InputManager.ShiftHeld)
        {
            MapMovement.instance.PanToPoint(myBookmark.Position);
            MapMovement.instance.PanPlayerToPoint(myBookmark.Position);
        }
        else
        {
            MapMovement.instance.MoveToDirectPoint(myBookmark.Position);
            MapMovement.instance.SetPlayerCamPositionFromMapLoad(myBookmark.Position);
        }
        MapOptions.SetMapLevel(myBookmark.Level);
    }

    public void DeleteBookmark ()
    {
        MapManagerUpgrade.CurrentMap.RemoveBookmark(myBookmark);
        Destroy(this.gameObject);
    }

    void BookmarkRemoved (MapBookmark b)
    {
        // Unity's overloaded bool is false once this object has been destroyed, so a late event
        // does nothing.
        if (!this)
            return;

        if (myBookmark == null) Destroy(this.gameObject);
        // Only the button for the removed bookmark is destroyed, and only if that bookmark differs
        // from the start point in both identifier and description.
        if (myBookmark == b && myBookmark.Name != MapManagerUpgrade.CurrentMap.StartPointBookmark.Name && myBookmark.Description != MapManagerUpgrade.CurrentMap.StartPointBookmark.Description)
            Destroy(this.gameObject);
    }

    public void EditBookmark ()
    {
        PlaceMapTile.instance.BookmarkPlacement(myBookmark.Name, myBookmark.Description);
    }

    public void OnDrag(PointerEventData eventData)
    {
        // Drag key joins the map's file path, "|B|" and the description.
        UIUtilities.CreateDraggable(new ContentItem(MapManagerUpgrade.CurrentMapMetaContent.FullFilePath + "|B|" + myBookmark.Description, myBookmark, false));
    }

    public void OnPointerDown(PointerEventData eventData)
    {
        if (eventData.button == PointerEventData.InputButton.Right)
        {
            RightClickMenu2 menu = UIUtilities.RightClickMenu("Bookmark");
            menu.SetCustomButton("Assign Hotkey", new RightClickProperty("Assign Hotkey", new ContentItem(MapManagerUpgrade.CurrentMapMetaContent.FullFilePath + "|B|" + myBookmark.Description, myBookmark, false), null));
            menu.SetCustomButton("Copy URI string", new RightClickProperty("Get URI", new ContentItem(MapManagerUpgrade.CurrentMapMetaContent.FullFilePath + "|B|" + myBookmark.Description, myBookmark, false), null));
        }
    }
}
