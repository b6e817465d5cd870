/*
 * Passes bookmark actions from this map widget to the shared map systems: it creates a bookmark
 * through PlaceMapTile and flips the bookmark visibility flag in MapOptions. It also moves the
 * current map's start point to the main camera and opens the full bookmarks menu by simulating its
 * hotkey.
 */
using UnityEngine;
using TMPro;

public class BookmarksWidget : MonoBehaviour {
	public DrasavoButton bookmarksVisibleBtn;

	public void CreateBookmark() {
		PlaceMapTile.instance.BookmarkPlacement(null, null);
	}

	private void BookmarkVisibilityChanged(bool val) {
		bookmarksVisibleBtn.toggledOn = val;
		bookmarksVisibleBtn.RefreshButton();
	}

	public void ToggleBookmarkVisibility() {
		MapOptions.SetBookmarksVisible(!MapOptions.bookmarksVisible);
		if (MapOptions.bookmarksVisible) CreateBookmarkIcons();
	}

	public void SetStartPoint() {
		// The start point takes both the level currently shown in MapOptions and the main camera's
		// position, so it records what the user is looking at.
		MapManagerUpgrade.CurrentMap.StartPointBookmark.UpdateLevel(MapOptions.mapLevel);
		MapManagerUpgrade.CurrentMap.StartPointBookmark.UpdatePosition(CameraManagement.GetCamera(CameraManagement.Cameras.Main).transform.position);
		PromptManager.TempPrompt("Start point updated!", 0.75f);
	}

	public void OpenFullBookmarkPanel() {
		InputManager.ExternalHotkeyPress("Menu - Map Tools - Bookmarks");
	}

	private void CreateBookmarkIcons() {
	}

	private void CreateBookmarkIcon(MapBookmark bookmark) {
		GameObject bookmarkIndicator = Instantiate(Resources.Load("Prefabs/Map/MapBookmarkIconIndicator"), CanvasManager.PopunderCanvas) as GameObject;
		bookmarkIndicator.GetComponent<MapBookmarkIndicatorIcon>().Initialize(bookmark);
	}
}
