/*
 * Places a named map bookmark at the clicked point, or moves an existing one there. StartPlacement
 * stores the position. It then either opens a naming prompt that reports back through
 * SetBookmarkName, or calls SetBookmarkName directly when a name was preset through PreSetName.
 * SetBookmarkName updates a matching bookmark or creates a new one, adds it back to the current
 * map, shows an indicator icon and presses the bookmarks menu hotkey.
 */
using UnityEngine;

public class MapBookmarkPlacement : IPlacementTool
{
    private Vector2 placementPos;
    /// <summary>
    /// Set by PreSetName. Within this class only the constructor resets it, so once it is set,
    /// every later click reuses the same identifier and name without prompting.
    /// </summary>
    private string preSetName;
    private string preSetIdentifier;

    public MapBookmarkPlacement()
    {
        preSetName = null;
    }

    public bool CanForget() => true;

    public void EndPlacement(ArkenTilePresetBase currentPreset, Vector2 mousePos, Transform mapTileHolder)
    {
        PlaceMapTile.instance.ForgetBrush();
    }

    public void Forget()
    {
        // Clear all tools
        MapOptions.SetObjectPlacementType(MapOptions.ObjectPlacementType.None, false);
        MapOptions.SetPlacementType(MapOptions.PlacementType.None);
    }

    public void Placing(ArkenTilePresetBase currentPreset, Vector2 mousePos, Transform mapTileHolder)
    {
        // Do nothing
    }

    public void Update(Vector2 mousePos)
    {
        // Do nothing
    }

    public void StartPlacement(ArkenTilePresetBase currentPreset, Vector2 mousePos, Transform mapTileHolder)
    {
        // SetBookmarkName reads this field, so it must be set before the prompt callback or the
        // direct call runs.
        placementPos = mousePos;

        if (MapOptions.SnapToGrid)
        {
            placementPos = UIUtilities.MousePointToGridHalfCorner(placementPos);
        }

        if (string.IsNullOrEmpty(preSetName))
        {
            PromptManager.BookmarkCreationPrompt(SetBookmarkName);
        }
        else
        {
            SetBookmarkName(preSetIdentifier, preSetName);
        }

        UISoundManager.PlaySound(UISoundManager.SoundType.Placement, InputManager.mousePosition.x, 1f, 1f, false);
    }

    public void PreSetName(string identifier, string name)
    {
        preSetIdentifier = identifier;
        preSetName = name;
    }

    private void SetBookmarkName(string identifier, string bookmarkName)
    {
        // When both values are null, nothing is created and a short notice is shown.
        if (identifier == null && bookmarkName == null)
        {
            PromptManager.TempPrompt("No bookmark created", 0.75f);
            return;
        }

        // Check if the map already contains a bookmark with this id and name
        MapBookmark bookmark = null;
        // A match needs both fields to be equal. The loop does not stop at the first match, so if
        // several match, each one is moved, but only the last is removed and added back below.
        foreach (var item in MapManagerUpgrade.CurrentMap.Bookmarks)
        {
            if (item.Name == identifier && item.Description == bookmarkName)
            {
                bookmark = item;
                bookmark.UpdatePosition(placementPos);
                bookmark.UpdateLevel(MapOptions.mapLevel);
            }
        }

        if (bookmark == null)
        {
            bookmark = new MapBookmark(identifier, bookmarkName, placementPos, MapOptions.mapLevel);
        }

        // Remove the one that we did find (this is the case when overwriting the position)
        MapManagerUpgrade.CurrentMap.RemoveBookmark(bookmark);
        MapManagerUpgrade.CurrentMap.AddBookmark(bookmark);

        // Each call creates a new indicator icon on the popunder canvas for the bookmark.
        GameObject indicatorGO = Object.Instantiate(Resources.Load("Prefabs/Map/MapBookmarkIconIndicator"), CanvasManager.PopunderCanvas) as GameObject;
        indicatorGO.GetComponent<MapBookmarkIndicatorIcon>().Initialize(bookmark);

        InputManager.ExternalHotkeyPress("Menu - Tools - Bookmarks");
    }
}
