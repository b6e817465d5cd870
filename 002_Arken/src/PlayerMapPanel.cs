/*
 * Binds the player-screen settings panel to MapOptions, DisplayManager, the player camera and the
 * current map. SetCorrectValues pulls current state into every widget. It runs on enable when a
 * map is loaded, when the player screen is activated, and after actions that change state outside
 * a widget callback. The public Set methods are widget callbacks that push values back, mostly
 * without refreshing the panel. Overlay images are chosen through a right-click menu whose choice
 * ProcessAddNewImage dispatches, with globalSplash recording whether the menu was opened for the
 * global overlay or the map overlay.
 */
using Crosstales.FB;
using System.Collections.Generic;
using System.IO;
using UnityEngine;
using UnityEngine.UI;

public class PlayerMapPanel : MonoBehaviour
{
    [Header("Progress Bar")]
    public GameObject enablePlayerScreenBtn;
    public GameObject stopPlayerScreenBtn;

    [Header("Main View")]
    public DrasavoTextImageButton showMapProjectionBoxBtn;
    public DrasavoCheckbox playerMapFrozen;
    public DrasavoCheckbox playerMapHidden;

    [Header("Player Overlay")]
    public DrasavoCheckbox showOverlayMasterToggle;
    public DrasavoCheckbox linkToMapObjectMasterToggle;
    public DrasavoCheckbox showFiltersMasterToggle;
    public DrasavoCheckbox showOverlaySubToggle;
    public DrasavoDropContentBox mapOverlayDropBox;
    public DrasavoDropContentBox globalOverlayDropBox;
    public DrasavoCheckbox playerMapOverlayVisibleForGM;
    public DrasavoCheckbox playerMapOverlayVisibleWhenMapLoading;
    public DrasavoSlider playerMapOverlayTransparency;
    /// <summary>
    /// These are set in SetCorrectValues and MapPreLoaded and only read straight after, to fill the
    /// drop boxes.
    /// </summary>
    string mapOverlayPath;
    string globalOverlayPath;

    public DrasavoCheckbox linkToMapObjectSubToggle;
    public DrasavoButton selectObjectToLinkBtn;
    public DrasavoUIRawImage playerMapLinkedObject;

    public DrasavoCheckbox showFiltersSubToggle;
    public DrasavoDropdown playerMapFilterDropdown;
    public DrasavoSlider playerMapFilterStrengthSlider;

    [Header("Player View")]
    public DrasavoInputField playerViewWidthInput;
    public DrasavoColourSelector playerMapBorderColor;
    public DrasavoCheckbox mirrorDMViewToggle;
    public DrasavoCheckbox simulatePlayerScreenToggle;
    public PlayerMapHideHidden playerScreenHideHidden;
    public GameObject playerBox;

    /// <summary>
    /// True when the open overlay menu was for the global overlay. It is read by the clear command
    /// and by the import task when that task runs.
    /// </summary>
    private bool globalSplash;

    /// <summary>
    /// Static events are subscribed every time. The per-map follow events and the initial refresh
    /// need a loaded map; MapPreLoaded covers maps loaded later.
    /// </summary>
    private void OnEnable()
    {
        DisplayManager.OnPlayerScreenActivated += SetCorrectValues;
        MapOptions.OnPlayerViewBoxVisible += PlayerViewBoxActivated;

        MapManagerUpgrade.OnMapPreLoad += MapPreLoaded;
        MapManagerUpgrade.OnMapCleared += MapCleared;

        if(MapManagerUpgrade.CurrentMap != null)
        {
            MapManagerUpgrade.CurrentMap.OnPlayerMapCameraFollowObjectChanged += UpdatePlayerLinkedObjectTexture;
            MapManagerUpgrade.CurrentMap.OnPlayerMapCameraFollowObjectEnabledChanged += SetFollowLinkedObjectCheckboxes;

            SetCorrectValues();
        }
    }

    /// <summary>
    /// Unsubscribes what OnEnable subscribed, using the map that is current at this moment.
    /// </summary>
    private void OnDisable()
    {
        DisplayManager.OnPlayerScreenActivated -= SetCorrectValues;
        MapOptions.OnPlayerViewBoxVisible -= PlayerViewBoxActivated;

        MapManagerUpgrade.OnMapPreLoad -= MapPreLoaded;
        MapManagerUpgrade.OnMapCleared -= MapCleared;

        if (MapManagerUpgrade.CurrentMap != null)
        {
            MapManagerUpgrade.CurrentMap.OnPlayerMapCameraFollowObjectChanged -= UpdatePlayerLinkedObjectTexture;
            MapManagerUpgrade.CurrentMap.OnPlayerMapCameraFollowObjectEnabledChanged -= SetFollowLinkedObjectCheckboxes;
        }
    }

    private void SetCorrectValues()
    {
        // Exactly one of the start and stop buttons is shown, depending on whether the player
        // screen is active.
        enablePlayerScreenBtn.SetActive(!DisplayManager.PlayerScreenActivated);
        stopPlayerScreenBtn.SetActive(DisplayManager.PlayerScreenActivated);
        SetShowMapProjectionBtnState();

        //Border colour
        playerMapBorderColor.ExternalSetColour(MapOptions.playerMapColor);

        //World view
        playerMapFrozen.isOn = MapOptions.playerMapFrozen;
        playerMapHidden.isOn = MapOptions.playerMapHidden;
        simulatePlayerScreenToggle.isOn = playerScreenHideHidden.HideHidden;

        //Player view
        mirrorDMViewToggle.isOn = MapOptions.playerFollowDM;
        // Shows the width as orthographic size times aspect divided by 1.28, e.g. 5 x 1.6 / 1.28 =
        // 6.25; SetPlayerViewWidth applies the inverse.
        playerViewWidthInput.text = (CameraManagement.GetCamera(CameraManagement.Cameras.Player).orthographicSize * CameraManagement.GetCamera(CameraManagement.Cameras.Player).aspect / 1.28f).ToString("F2");

        // A linked object shows its tile thumbnail at full opacity. Otherwise the image is cleared
        // and made fully transparent.
        if (MapManagerUpgrade.CurrentMap != null && MapManagerUpgrade.CurrentMap.PlayerMapFollowObject != null)
        {
            DrasavoMapTileUpgradeBase linkedObj = MapManagerUpgrade.CurrentMap.PlayerMapFollowObject;
            playerMapLinkedObject.texture = LoadedTiles.GetTileForPreset(linkedObj.TileInfo).Thumbnail.GetTexture();
            playerMapLinkedObject.color = new Color(1, 1, 1, 1);
        }
        else
        {
            playerMapLinkedObject.texture = null;
            playerMapLinkedObject.color = new Color(0, 0, 0, 0);
        }

        // With no map loaded, the follow checkboxes are unticked.
        SetFollowLinkedObjectCheckboxes(MapManagerUpgrade.CurrentMap != null && MapManagerUpgrade.CurrentMap.PlayerCameraFollowObjectEnabled);

        //Player overlay
        playerMapOverlayVisibleForGM.isOn = MapOptions.playerMapOverlayVisibleForGM;
        playerMapOverlayVisibleWhenMapLoading.isOn = MapOptions.playerMapOverlayVisibleWhenMapLoading;

        globalOverlayPath = MapOptions.playerMapOverlayImg;
        mapOverlayPath = MapManagerUpgrade.CurrentMap != null ? MapManagerUpgrade.CurrentMap.PlayerSplashScreen : null;

        // An empty path clears the box; a set path whose file does not exist leaves the box as it
        // was.
        if (!string.IsNullOrEmpty(globalOverlayPath))
        {
            if (FilesManager.FileExistsRelative(globalOverlayPath))
            {
                ContentItem ci = DrasavoLibraryUpgrade.GetContentForRelativeFilePath(globalOverlayPath);
                globalOverlayDropBox.SetContentExternal(ci);
            }
        }
        else
        {
            globalOverlayDropBox.SetContentExternal(null);
        }

        if (!string.IsNullOrEmpty(mapOverlayPath))
        {
            if (FilesManager.FileExistsRelative(mapOverlayPath))
            {
                ContentItem ci = DrasavoLibraryUpgrade.GetContentForRelativeFilePath(mapOverlayPath);
                mapOverlayDropBox.SetContentExternal(ci);
            }
        }
        else
        {
            mapOverlayDropBox.SetContentExternal(null);
        }

        mapOverlayDropBox.OnContentItemSet += SetMapOverlay;
        globalOverlayDropBox.OnContentItemSet += SetGlobalOverlay;
        playerMapOverlayTransparency.value = MapOptions.playerMapOverlayOpacity;

        //Map filter settings
        showFiltersMasterToggle.SetIsOnWithoutNotify(MapOptions.playerMapFilterEnabled);
        showFiltersMasterToggle.RefreshButton();
        showFiltersSubToggle.SetIsOnWithoutNotify(MapOptions.playerMapFilterEnabled);
        showFiltersSubToggle.RefreshButton();

        // A stored filter of 0 or less leaves the dropdown's current selection in place.
        // RefreshShownValue then updates its label either way.
        if (MapOptions.playerMapFilter > 0)
        {
            playerMapFilterDropdown.SetValueWithoutNotify(MapOptions.playerMapFilter);
        }
        playerMapFilterDropdown.RefreshShownValue();

        playerMapFilterStrengthSlider.value = MapOptions.playerMapFilterStrength;
    }

    /// <summary>
    /// Removing before adding keeps a handler from being attached twice if the same map is
    /// preloaded again. Only the map overlay box is refreshed here, and only when the map has a
    /// path to an existing file.
    /// </summary>
    private void MapPreLoaded(DrasavoMapUpgrade map)
    {
        map.OnPlayerMapCameraFollowObjectChanged -= UpdatePlayerLinkedObjectTexture;
        map.OnPlayerMapCameraFollowObjectEnabledChanged -= SetFollowLinkedObjectCheckboxes;
        map.OnPlayerMapCameraFollowObjectChanged += UpdatePlayerLinkedObjectTexture;
        map.OnPlayerMapCameraFollowObjectEnabledChanged += SetFollowLinkedObjectCheckboxes;
        mapOverlayPath = map.PlayerSplashScreen;
        if (!string.IsNullOrEmpty(mapOverlayPath))
        {
            if (FilesManager.FileExistsRelative(mapOverlayPath))
            {
                ContentItem ci = DrasavoLibraryUpgrade.GetContentForRelativeFilePath(mapOverlayPath);
                mapOverlayDropBox.SetContentExternal(ci);
            }
        }
    }

    /// <summary>
    /// Detaches from whatever CurrentMap is when the clear event fires.
    /// </summary>
    private void MapCleared()
    {
        MapManagerUpgrade.CurrentMap.OnPlayerMapCameraFollowObjectChanged -= UpdatePlayerLinkedObjectTexture;
        MapManagerUpgrade.CurrentMap.OnPlayerMapCameraFollowObjectEnabledChanged -= SetFollowLinkedObjectCheckboxes;
    }

    public void StopPlayerScreen()
    {
        // Only screen number -1, which the alert ties to local streaming, can be stopped here. The
        // stream is stopped before the display is deactivated and the buttons are refreshed.
        if (DisplayManager.PlayerScreenNumber == -1)
        {
            PlayerScreenStreaming.instance.StopStream();
            DisplayManager.DeactivateDisplay(-1);
            SetCorrectValues();
        }
        else
        {
            PromptManager.AlertPrompt("Projection can only be stopped for Local Streaming." +
                "\nA Physical screen can only be disabled by restarting the Quavobex Toolkit.");
        }
    }

    public void ClosePlayerMapBox()
    {
        playerBox.SetActive(false);
        MapOptions.SetPlayerViewBoxVisible(false);
        SetShowMapProjectionBtnState();
    }
    
    public void TogglePlayerMapBoxVisible()
    {
        playerBox.SetActive(!playerBox.activeSelf);
        // MapOptions receives the state read back after toggling, so it always matches the box.
        MapOptions.SetPlayerViewBoxVisible(playerBox.activeSelf);
        SetShowMapProjectionBtnState();
    }

    private void PlayerViewBoxActivated(bool val)
    {
        // The argument is ignored; the button follows playerBox.activeSelf.
        SetShowMapProjectionBtnState();
    }

    private void SetShowMapProjectionBtnState()
    {
        // The label and the toggled look both follow whether the box is active; an active box
        // gives the label "Hide map projection box".
        showMapProjectionBoxBtn.Text = (playerBox.activeSelf ? "Hide " : "Show ") + "map projection box";
        showMapProjectionBoxBtn.toggledOn = playerBox.activeSelf;
        showMapProjectionBoxBtn.RefreshButton();
    }

    public void SetSimulatePlayerScreen(bool val)
    {
        // Drives the same hide-hidden component whose flag SetCorrectValues shows in the simulate
        // toggle.
        playerScreenHideHidden.SetHideHidden(val);
    }

    public void SetLockToDMView(bool val)
    {
        MapOptions.SetPlayerViewLinked(val);
    }

    public void SetPlayerViewWidth(string val)
    {
        // An empty field is ignored, while text that float.Parse cannot read throws.
        if(string.IsNullOrEmpty(val))
        {
            return;
        }

        float newWidth = float.Parse(val);
        // This is the inverse of the display formula: a width of 6.25 at aspect 1.6 gives 6.25 /
        // 1.6 x 1.28 = 5.
        CameraManagement.GetCamera(CameraManagement.Cameras.Player).orthographicSize = newWidth / CameraManagement.GetCamera(CameraManagement.Cameras.Player).aspect * 1.28f;
    }

    public void StartPlayerMapBoxBorderColourSelection()
    {
        // Opens the colour selector with the current border colour, and the chosen colour comes
        // back through SetPlayerMapBoxBorderColour.
        playerMapBorderColor.SelectColour(SetPlayerMapBoxBorderColour, MapOptions.playerMapColor, new Color32(25, 25, 25, 255));
    }

    private void SetPlayerMapBoxBorderColour(Color c)
    {
        MapOptions.SetPlayerMapBorderColour(c);
    }

    public void SetPlayerMapFrozen(bool val)
    {
        MapOptions.SetPlayerMapFrozen(val);
    }

    public void SetPlayerMapHidden(bool val)
    {
        MapOptions.SetPlayerMapHidden(val);
    }

    public void SetFollowLinkedObject(bool val)
    {
        // This method does not touch the checkboxes. They are set by
        // SetFollowLinkedObjectCheckboxes, which is subscribed to the map's enabled-changed event.
        MapManagerUpgrade.CurrentMap.SetPlayerCameraFollowEnabled(val);
    }

    /// <summary>
    /// Keeps the master and sub checkboxes in step without raising their change callbacks.
    /// </summary>
    private void SetFollowLinkedObjectCheckboxes(bool val)
    {
        linkToMapObjectMasterToggle.SetIsOnWithoutNotify(val);
        linkToMapObjectMasterToggle.RefreshButton();
        linkToMapObjectSubToggle.SetIsOnWithoutNotify(val);
        linkToMapObjectSubToggle.RefreshButton();
    }

    public void SelectObjectToFollow()
    {
        // Only starts selection. The thumbnail is refreshed by UpdatePlayerLinkedObjectTexture,
        // which is subscribed to the map's follow-object-changed event.
        PlaceMapTile.instance.SelectPlayerCameraFollowPlacement();
    }

    public void ClearLinkedPlayerMapObject()
    {
        // ID -1 unlinks the follow object, and the panel is then fully refreshed to show the empty
        // thumbnail.
        MapManagerUpgrade.CurrentMap.SetPlayerCameraFollowID(-1);
        SetCorrectValues();
    }

    private void UpdatePlayerLinkedObjectTexture()
    {
        Debug.Log("Updating linked object texture: " + MapManagerUpgrade.CurrentMap.PlayerMapFollowUID + " -- " + MapManagerUpgrade.CurrentMap.PlayerMapFollowObject);
        bool foundObject = false;
        // Each step down to the thumbnail texture is checked. If any is missing, the image is
        // cleared and made transparent, as in SetCorrectValues.
        if (MapManagerUpgrade.CurrentMap.PlayerMapFollowObject != null)
        {
            DrasavoMapTileUpgradeBase linkedObj = MapManagerUpgrade.CurrentMap.PlayerMapFollowObject;

            if (linkedObj != null)
            {
                DrasavoTileUpgrade tile = LoadedTiles.GetTileForPreset(linkedObj.TileInfo);

                if (tile != null)
                {
                    if(tile.Thumbnail != null)
                    {
                        if (tile.Thumbnail.GetTexture() != null)
                        {
                            playerMapLinkedObject.texture = LoadedTiles.GetTileForPreset(linkedObj.TileInfo).Thumbnail.GetTexture();
                            playerMapLinkedObject.color = new Color(1, 1, 1, 1);
                            foundObject = true;
                        }                      
                    }
                }
            }
        }

        if (!foundObject)
        {
            playerMapLinkedObject.texture = null;
            playerMapLinkedObject.color = new Color(0, 0, 0, 0);
        }
    }

    public void SetPlayerOverlayActive(bool val)
    {
        // Stores the value, then mirrors it onto both overlay toggles without re-notifying, so
        // whichever toggle was clicked, the other follows.
        MapOptions.SetPlayerScreenOverlayActive(val);
        showOverlayMasterToggle.SetIsOnWithoutNotify(val);
        showOverlayMasterToggle.RefreshButton();
        showOverlaySubToggle.SetIsOnWithoutNotify(val);
        showOverlaySubToggle.RefreshButton();
    }
    
    public void SetOverlayVisibleForGM(bool val)
    {
        MapOptions.SetPlayerMapOverlayVisibleForGM(val);
    }

    public void SetOverlayVisibleWhenMapLoading(bool val)
    {
        MapOptions.SetPlayerMapOverlayVisibleWhenMapLoading(val);
    }

    public void SetPlayerOverlayOpacity(float val)
    {
        MapOptions.SetPlayerMapOverlayOpacity(val);
    }

    public void SetGlobalOverlay(ContentItem item)
    {
        // A null item, meaning the box was cleared, stores a null image path.
        if(item == null)
        {
            MapOptions.SetPlayerMapOverlayImage(null);
            return;
        }

        MapOptions.SetPlayerMapOverlayImage(item.FilePath);
    }

    public void SetMapOverlay(ContentItem item)
    {
        // Writes to the current map rather than to MapOptions, so a map must be loaded; a null
        // item clears the map's overlay.
        if(item == null)
        {
            MapManagerUpgrade.CurrentMap.SetPlayerSplashScreen(null);
            return;
        }

        MapManagerUpgrade.CurrentMap.SetPlayerSplashScreen(item.FilePath);
    }

    public void SetPlayerMapFilterEnabled(bool val)
    {
        // Follows the same store-then-mirror pattern as SetPlayerOverlayActive, for the filter
        // toggles.
        MapOptions.SetPlayerMapFilterEnabled(val);
        showFiltersMasterToggle.SetIsOnWithoutNotify(val);
        showFiltersMasterToggle.RefreshButton();
        showFiltersSubToggle.SetIsOnWithoutNotify(val);
        showFiltersSubToggle.RefreshButton();
    }

    public void SetPlayerMapFilter(int val)
    {
        // Dropdown changes are dropped while filters are off, so the stored filter keeps its
        // previous value.
        if(showFiltersMasterToggle.isOn)
        {
            MapOptions.SetPlayerMapFilter(val);
        }
    }

    public void SetPlayerMapFilterStrength(float val)
    {
        MapOptions.SetPlayerMapFilterStrength(val);
    }

    public void SelectImage(bool global)
    {
        // The command strings passed here must match those tested in ProcessAddNewImage. The clear
        // command is shared by both overlays and branches on globalSplash there.
        RightClickMenu2 menu = UIUtilities.RightClickMenu("Select overlay");
        if(global)
        {
            menu.SetCustomButton("From Content Library", new RightClickProperty("global image from content library"));
        }
        else
        {
            menu.SetCustomButton("From Content Library", new RightClickProperty("local image from content library"));
        }
        menu.SetCustomButton("From File Import", new RightClickProperty("image from import"));
        menu.SetCustomButton("From Search (click + drag)", new RightClickProperty("image from search"));
        menu.SetCustomButton("Clear Splash Image", new RightClickProperty("clear global splash image"));

        globalSplash = global;

        // OnButtonPressed is a static event. The handler is removed after the first press it sees,
        // when the menu closes, or on destroy.
        menu.OnMenuClosed += RCMenuClosed;
        RightClickButton2.OnButtonPressed += ProcessAddNewImage;
    }

    private void ProcessAddNewImage(RightClickProperty p)
    {
        // Content library choices open a browser whose callback sets the path, and file import
        // goes through ConfirmFileImport. Search only opens the search bar with the arguments
        // "visual" and "image".
        if(p.Command == "global image from content library")
        {
            OpenContentLibraryGlobal();
        }
        else if (p.Command == "local image from content library")
        {
            OpenContentLibraryLocalSplash();
        }
        else if(p.Command == "image from import")
        {
            ExtensionFilter imageFilter = new ExtensionFilter("Image", "jpg", "jpeg", "png");
            FilesManager.OpenMultiFileBrowser(ConfirmFileImport, "Select image files", Application.dataPath, imageFilter);
        }
        else if (p.Command == "image from search")
        {
            TaskbarSearch.instance.SelectSearchBar("visual", "image");
        }
        else if(p.Command == "clear global splash image")
        {
            // globalSplash picks which overlay is cleared, and both branches then refresh the
            // panel.
            if (globalSplash)
            {
                MapOptions.SetPlayerMapOverlayImage(null);
                SetCorrectValues();
            }
            else
            {
                MapManagerUpgrade.CurrentMap.SetPlayerSplashScreen(null);
                SetCorrectValues();
            }
        }

        // Unsubscribes after any command, including unmatched ones.
        RightClickButton2.OnButtonPressed -= ProcessAddNewImage;
    }

    private void ConfirmFileImport(string[] files)
    {
        // A null or empty list, or a first path without a dot, aborts the whole import; only the
        // first path is checked.
        if (files == null)
        {
            return;
        }

        if (files.Length == 0)
        {
            return;
        }

        if (files[0].IndexOf('.') == -1)
        {
            return;
        }

        // The queued task reads globalSplash when it runs, not when it is queued.
        ThreadDispatcher.AddTask(delegate
        {
            List<FileImporter.FileImport> imports = new List<FileImporter.FileImport>();
            // One ContentItem, tagged for either the global or the map overlay, is shared by every
            // file in the batch.
            ContentItem playerSplashContentItem = new ContentItem(null, globalSplash ? "PLAYERSPLASHGLOBAL" : "PLAYERSPLASHMAP");

            foreach(string file in files)
            {
                // Each file's source folder is passed with forward slashes, e.g. C:\Images\a.png
                // gives C:/Images. Every file goes to the Player Splash folder under the media
                // path.
                FileImporter.FileImport f = new FileImporter.FileImport(file, Path.GetDirectoryName(file).Replace('\\', '/'), playerSplashContentItem, FilePathLocation.ReturnEncyclopediaMediaPath() + "Player Splash/");
                imports.Add(f);
            }

            FileImporter.instance.ImportContent(imports);
        });
    }

    private void OpenContentLibraryGlobal()
    {
        string windowTitle = "Select a single file for global splash screen";
        bool acceptRootContent = true;
        System.Action<List<ContentItem>> onConfirm = SetImageDirectlyGlobalSplash;
        List<System.Type> allowedTypes = new List<System.Type> { typeof(DrasavoTileMeta)};

        // The selection action is prepared before the window opens, with DrasavoTileMeta as the
        // only allowed type, root content accepted, and the argument "visual".
        ContentLibraryFileBrowser.PrepareFileSelectionAction(windowTitle, acceptRootContent, onConfirm, allowedTypes, "visual");
        WindowManager.OpenWindow("Content Library", "content library");
    }

    private void SetImageDirectlyGlobalSplash(List<ContentItem> content)
    {
        // Only a single item whose content is DrasavoTileMeta is accepted; anything else is
        // ignored without feedback.
        if (content.Count != 1)
        {
            return;
        }

        if (!(content[0].Content is DrasavoTileMeta))
        {
            return;
        }

        MapOptions.SetPlayerMapOverlayImage(content[0].FilePath);
        SetCorrectValues();
    }

    private void OpenContentLibraryLocalSplash()
    {
        // Works like OpenContentLibraryGlobal, but the callback writes to the current map's splash
        // screen.
        string windowTitle = "Select a single file for player splash screen";
        bool acceptRootContent = true;
        System.Action<List<ContentItem>> onConfirm = SetImageDirectlyLocalSplash;
        List<System.Type> allowedTypes = new List<System.Type> { typeof(DrasavoTileMeta) };

        ContentLibraryFileBrowser.PrepareFileSelectionAction(windowTitle, acceptRootContent, onConfirm, allowedTypes, "visual");
        WindowManager.OpenWindow("Content Library", "content library");
    }

    private void SetImageDirectlyLocalSplash(List<ContentItem> content)
    {
        if (content.Count != 1)
        {
            return;
        }

        if (!(content[0].Content is DrasavoTileMeta))
        {
            return;
        }

        // Needs a loaded map, as SetMapOverlay does.
        MapManagerUpgrade.CurrentMap.SetPlayerSplashScreen(content[0].FilePath);
        SetCorrectValues();
    }

    private void RCMenuClosed()
    {
        // Closing the menu without a press still detaches the static handler.
        RightClickButton2.OnButtonPressed -= ProcessAddNewImage;
    }
    private void OnDestroy()
    {
        // Covers the panel being destroyed while a menu is still open.
        RightClickButton2.OnButtonPressed -= ProcessAddNewImage;
    }
}
