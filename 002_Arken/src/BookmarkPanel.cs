/*
 * Lists the current map's bookmarks as buttons while the panel is enabled, and moves the camera to
 * the start point when a map is about to load. Enabling shows bookmarks on the map, subscribes to
 * map events and builds buttons for any map already loaded. Disabling reverses this, drops the
 * placement brush, and leaves Bookmark placement mode.
 */
using UnityEngine;

public class BookmarkPanel : MonoBehaviour {

    public Transform bookmarkHolder;

    private void OnEnable()
    {
        MapOptions.SetBookmarksVisible(true);
        MapManagerUpgrade.OnMapLoaded += MapLoaded;
        MapManagerUpgrade.OnMapPreLoad += GoToStartPoint;
        if(MapManagerUpgrade.CurrentMap != null)
        {
            // Only the map current at enable time is watched for added bookmarks.
            MapManagerUpgrade.CurrentMap.OnMapBookmarkAdded += BookmarkAdded;
            MapLoaded(MapManagerUpgrade.CurrentMap);
        }
    }

    private void OnDisable()
    {
        MapOptions.SetBookmarksVisible(false);
        MapManagerUpgrade.OnMapLoaded -= MapLoaded;
        MapManagerUpgrade.OnMapPreLoad -= GoToStartPoint;

        PlaceMapTile.instance.ForgetBrush();

        if (MapOptions.objectPlacementType == MapOptions.ObjectPlacementType.Bookmark)
            MapOptions.SetObjectPlacementType(MapOptions.ObjectPlacementType.None);

        if (MapManagerUpgrade.CurrentMap != null)
        {
            MapManagerUpgrade.CurrentMap.OnMapBookmarkAdded -= BookmarkAdded;
        }

    }

    void GoToStartPoint (ArkenMapUpgrade map)
    {
        // If the map has no bookmark described "StartPoint", the camera goes to the origin on
        // level 0.
        MapBookmark b = new MapBookmark("StartPoint", Vector2.zero, 0);

        foreach (MapBookmark mapBookmark in map.Bookmarks)
        {
            if (mapBookmark.Description == "StartPoint")
            {
                b = mapBookmark;
                break;
            }
        }

        MapMovement.instance.MoveToDirectPoint(b.Position);
        // Moves both the map view and the player camera, then switches to the bookmark's level.
        MapMovement.instance.SetPlayerCamPositionFromMapLoad(b.Position);
        MapOptions.SetMapLevel(b.Level);
    }

    void MapLoaded (ArkenMapUpgrade map)
    {
        UIUtilities.ClearButtons(bookmarkHolder);

        foreach(MapBookmark m in map.Bookmarks)
        {
            CreateButton(m);
        }
    }

    void OrderButtons ()
    {
        // Every button is rebuilt, so the list follows the map's current bookmark order after an
        // addition.
        UIUtilities.ClearButtons(bookmarkHolder);

        foreach (MapBookmark m in MapManagerUpgrade.CurrentMap.Bookmarks)
        {
            CreateButton(m);
        }
    }

    void CreateButton (MapBookmark bookmark)
    {
        GameObject button = Instantiate(Resources.Load("Prefabs/Map/MapBookmarkButton"), bookmarkHolder) as GameObject;
        button.GetComponent<MapBookmarkButton>().Initialize(bookmark);
    }

    void BookmarkAdded (MapBookmark bookmark)
    {
        OrderButtons();
    }
}
