/*
 * Keeps one open map in static state and runs its lifecycle: creating a blank map, loading one
 * from disk (older formats are upgraded in memory and a newer autosave is offered first), building
 * its tiles over several frames, and saving it with a thumbnail as a normal save, a save-as or a
 * timed autosave. The open map and its meta item are held in static fields. Several prompts park a
 * pending load in proposedMapLoad until the user answers, and the end of the save coroutines runs
 * any load that is still parked. Loading goes LoadMap → LoadMapWithDelay → GenerateMap →
 * LoadAllTiles → FinaliseMap, and FinaliseMap raises OnMapLoaded and restarts the autosave loop.
 * Right-click commands and hotkeys place notes, lights, audio and encyclopedia links at a map
 * position, or open a file browser whose imports come back through FileImportComplete, which uses
 * filesToWaitFor and proposedPos. Awake has to run before any static method, since it sets
 * instance and the lists those methods use.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Crosstales;
using OldMoatGames;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.Networking;

/// <summary>
/// Nearly all members are static; coroutines, the tile holder and missingContent are reached
/// through the instance that Awake stores.
/// </summary>
public class MapManagerUpgrade : MonoBehaviour
{

    /// <summary>
    /// Set in Awake, so the component that woke last is the one the static methods use.
    /// </summary>
    public static MapManagerUpgrade instance;
    /// <summary>
    /// The open map file. Its content is always upgraded to DrasavoMapUpgrade before tiles are
    /// built, so the rest of the class casts it straight to that type.
    /// </summary>
    static ContentItem currentMap;
    /// <summary>
    /// Meta item of the open map. LoadMap compares its FilePath with the requested one to skip
    /// reloading the same file, and the save coroutines write it beside the .rwmap.
    /// </summary>
    static ContentItem currentMapMeta;
    /// <summary>
    /// Copied from currentMap.FilePath when a load starts, after any redirect from an autosave path
    /// back to the original map's path.
    /// </summary>
    static string currentMapPath;

    public Transform condemner;
    public Transform mapTileHolder;
    public GameObject levelSelection;

    public CartographerMissingContent missingContent;

    /// <summary>
    /// Created once by ManageLoadBar and shown only while a named map loads; bar is its LoadBar
    /// component.
    /// </summary>
    static GameObject loadBar;
    static LoadBar bar;
    /// <summary>
    /// True from the moment LoadMap starts the load coroutine until FinaliseMap ends; CancelLoad
    /// acts only while it is set.
    /// </summary>
    static bool loading;

    static List<DrasavoMapTileUpgradeBase> tilesToLoad;
    /// <summary>
    /// Set when a save flow starts. The save coroutines clear it when they finish, and
    /// ConfirmSaveAsNew clears it on a cancelled (null) or empty name.
    /// </summary>
    public static bool mapSaving;

    /// <summary>
    /// Source paths of imports that are still running. The same path can appear more than once, and
    /// FileImportComplete removes one entry per completion.
    /// </summary>
    static List<string> filesToWaitFor;

    public static event DrasavoMapUpgradeEvent OnMapLoaded;
    public static event DrasavoMapUpgradeEvent OnMapSaved;
    public static event DrasavoMapUpgradeEvent OnMapSavedEnd;
    public static event DrasavoMapUpgradeEvent OnMapPreLoad;
    public static event VoidEvent OnMapCleared;
    public static event VoidEvent OnMapUnloaded;

    /// <summary>
    /// Each reported change is packed as (x, y, radius, map level) and raised from LateUpdate once
    /// per frame.
    /// </summary>
    static List<Vector4> mapUpdateQueue;
    public static event Vector2FloatIntEvent OnMapChanged;

    static List<MapObjectUpgrade> listeners;

    public static event VoidEvent OnListenerPositionChanged;
    /// <summary>
    /// Set by ListenerUpdateRequired and cleared each LateUpdate, so many calls within one frame
    /// raise OnListenerPositionChanged only once.
    /// </summary>
    static bool mapListenersUpdated;

    void Awake()
    {
        // Static fields outlive a scene, so they are reset here rather than relying on their
        // declared values.
        instance = this;
        loading = false;
        mapSaving = false;
        filesToWaitFor = new List<string>();
        tilesToLoad = new List<DrasavoMapTileUpgradeBase>();
        listeners = new List<MapObjectUpgrade>();
        // These are static events, and the handlers are static methods, so they keep firing even
        // after this component is gone.
        RightClickButton2.OnButtonPressed += ProcessRightClick;
        InputManager.OnHotkeyPressed += ProcessCommand;
        AnimatedGifPlayer.OnFileImportComplete += FileImportComplete;
        FileImporter.OnMapFileImportComplete += FileImportComplete;

        mapUpdateQueue = new List<Vector4>();
        mapListenersUpdated = false;
        currentTokenNames = new List<string>();

        // The load bar is created before Subscribe, and Subscribe needs instance, which is set
        // above.
        ManageLoadBar();
        Subscribe();
    }

    /// <summary>
    /// Each command string is tested separately and an unknown command does nothing. p.Data carries
    /// the payload: a Vector2 for pings and quick import at the mouse, an object array of content
    /// and position for the placement commands, a long ID for camera follow, and a MapObjectUpgrade
    /// for note conversion.
    /// </summary>
    static void ProcessRightClick(RightClickProperty p)
    {
        if (p.Command == "Create note at mouse pos") { CreateNoteAtPosition(p.Data); }
        if (p.Command == "Create light at mouse pos") { CreateLightAtPosition(p.Data); }

        if (p.Command == "Quick import at mouse pos") { ImportContentToPosition(p.Data); }
        // The terrain-layer choice is stored before the browser opens, because it is read only
        // later, when FileImportComplete places the imported file.
        if (p.Command == "Quick Import: Map") { importToTerrainLayer = true; ImportContentDirectly(); }
        if (p.Command == "Quick Import: Map Tile") { importToTerrainLayer = false; ImportContentDirectly(); }
        if (p.Command == "Quick Import: Map PNG Sequence") { importToTerrainLayer = false; ImportPNGSequenceDirectly(); }
        if (p.Command == "Quick Import: Token") { importToTerrainLayer = false; ImportTokenDirectly(); }
        if (p.Command == "Quick Import: UVTT") { ImportUVTTDirectly(); }

        if (p.Command == "Place Proximity Audio") { PlacePositionalSFXAtPosition(p.Data); }
        if (p.Command == "Place SFX Trigger") { PlaceSFXTriggerAtPosition(p.Data); }
        if (p.Command == "Place Proximity Ambience") { PlacePositionalAmbienceAtPosition(p.Data); }
        if (p.Command == "Place Manual Ambience") { PlaceManualAmbienceAtPosition(p.Data); }
        if (p.Command == "Place Encyclopedia Media as Map Object") { PlaceEncyclopediaMapObjectAtPosition(p.Data); }
        if (p.Command == "Place Encyclopedia Media as Content Link") { PlaceEncyclopediaContentLinkAtPosition(p.Data); }

        if (p.Command == "convert to note") { ConvertContentToNote(p.Data.As<MapObjectUpgrade>()); }

        if (p.Command == "player cam follow this object")
        {
            // The follow target is stored on the open map by ID and following is switched on at
            // once.
            CurrentMap.SetPlayerCameraFollowID(p.Data.As<long>());
            CurrentMap.SetPlayerCameraFollowEnabled(true);
        }

        if (p.Command == "Ping here - standard") { PingMapDirectly("standard", p.Data.As<Vector2>()); }
        if (p.Command == "Ping here - alert") { PingMapDirectly("alert", p.Data.As<Vector2>()); }
        if (p.Command == "Ping here - question") { PingMapDirectly("question", p.Data.As<Vector2>()); }
    }

    /// <summary>
    /// Hotkey versions of some right-click commands. The two import hotkeys leave
    /// importToTerrainLayer as the last command set it, and pings land at the world point under the
    /// mouse on whichever camera the mouse is over.
    /// </summary>
    static void ProcessCommand(string command)
    {
        if (command == "Quick Import: Map") { ImportContentDirectly(); }
        if (command == "Quick Import: Map Tile") { ImportContentDirectly(); }
        if (command == "Ping at cursor") { PingMapDirectly("standard", MapRaycast.ScreenToWorldPoint(InputManager.mousePosition, CameraManagement.MouseOnCamera)); }
        if (command == "Alert Ping at cursor") { PingMapDirectly("alert", MapRaycast.ScreenToWorldPoint(InputManager.mousePosition, CameraManagement.MouseOnCamera)); }
        if (command == "Question Ping at cursor") { PingMapDirectly("question", MapRaycast.ScreenToWorldPoint(InputManager.mousePosition, CameraManagement.MouseOnCamera)); }
    }

    public static void UpdateRequiredMaps()
    {
        // The routine runs on RunCoroutine's object, so StopAllCoroutines on this component
        // (GenerateMap, CancelLoad) does not stop it.
        RunCoroutine.instance.Begin(instance.UpdateMap());
    }

    //Function for updating any previous .rwmaps to new .rwmeta files which represent the required data for the new map interface
    IEnumerator UpdateMap()
    {
        // Waits one second before scanning, then handles the maps one by one with a short pause
        // between them.
        yield return new WaitForSeconds(1);
        //Finds all .rwmaps with no associated .rwmeta file and creates a .rwmeta
        foreach (string mapFile in FilesManager.FilesInAllSubDirectories(FilePathLocation.ReturnMapBasePath(), "*.rwmap"))
        {
            // Only maps that have no .rwmeta with the same name are handled; maps that already
            // have one are left alone.
            if (!FilesManager.FileExists(Utilities.ReplaceExtension(mapFile, ".rwmeta")))
            {
                PromptManager.TempPrompt("Updating map: " + mapFile);
                // The quarter-second pause lets the "Updating map" prompt show before the file
                // load, which may block.
                yield return new WaitForSeconds(0.25f);

                object mapCheck = FilesManager.LoadFile(mapFile, false);
                if (mapCheck == null)
                {
                    // A .rwmap that fails to load is deleted rather than being retried on the next
                    // scan.
                    FilesManager.DeleteFile(mapFile, true);
                    PromptManager.TempPrompt("File is corrupt. Removing");
                    continue;
                }

                // Oldest format: converted step by step, Map to DrasavoMap to DrasavoMapUpgrade.
                if (mapCheck is Map) { mapCheck = new DrasavoMap(mapCheck as Map); mapCheck = new DrasavoMapUpgrade(mapCheck as DrasavoMap); }

                if (mapCheck != null)
                {
                    DrasavoMapMeta mapMeta = null;
                    // A DrasavoMap that was loaded directly gets its meta from that type. Anything
                    // else is cast as DrasavoMapUpgrade.
                    if (mapCheck is DrasavoMap) { mapMeta = new DrasavoMapMeta(mapCheck as DrasavoMap, false); }
                    else { mapMeta = new DrasavoMapMeta(mapCheck as DrasavoMapUpgrade, false); }

                    // The meta file takes the map's path with its extension changed, which is the
                    // pairing LoadMap and TestAutosave expect.
                    FilesManager.SaveFile(mapMeta, Utilities.ReplaceExtension(mapFile, ".rwmeta"));
                    PromptManager.TempPrompt("Map updated: " + mapMeta.Name);
                }
                // Yields one frame after each map it converts.
                yield return null;
            }
        }
    }

    /// <summary>
    /// Replaces the open map with an empty one. If the open map has unsaved changes and no load is
    /// pending, it asks first and parks a "NEWMAP" marker, which LoadMap recognises and sends back
    /// here once the prompt is answered.
    /// </summary>
    static void NewMap()
    {
        if (currentMap != null && proposedMapLoad == null) //This map hadn't been saved
        {
            if (currentMap.As<DrasavoMapUpgrade>().UnsavedChanges)
            {
                PromptManager.YesNoPrompt("Your map has unsaved changes!\nWould you like us to save your map for you?", UnsavedChanges);
                // The marker is parked after the prompt opens. Answering "no" hands it to LoadMap,
                // and "yes" saves first and the save coroutine loads it afterwards.
                proposedMapLoad = new ContentItem("", "NEWMAP");
                return;
            }
        }
        // Going ahead uses up a pending new-map load, so the next load asks about unsaved changes again.
        proposedMapLoad = null;
        // The map has an empty name and the meta item an empty path. LoadMap treats an empty meta
        // name as a new map and keeps this currentMap instead of reading a .rwmap.
        currentMap = new ContentItem("", new DrasavoMapUpgrade(""));
        currentMapMeta = new ContentItem("", new DrasavoMapMeta(currentMap.As<DrasavoMapUpgrade>(), false));
        FogOfWarOptions.SetFullFog();
        // Because the path is empty, LoadMap's same-file check does not return early, even though
        // currentMapMeta is this same item.
        LoadMap(currentMapMeta);
    }

    public void NewMapPublic()
    {
        NewMap();
    }

    static void Subscribe()
    {
        InputManager.OnHotkeyPressed += ProcessHotkey;
        // Uses instance, so it only works after Awake has set it.
        InputManager.OnCancel += instance.CancelLoad;
        MapOptions.OnAutosaveEnabledChanged += instance.AutosaveChanged;
        MapOptions.OnImageQualityChanged += instance.QualityChanged;
    }

    static void ProcessHotkey(string function)
    {
        // The "Save" hotkey goes through SaveMap, so an unnamed map still prompts for a name.
        if (function == "Save") { SaveMap(); }
    }

    static void ManageLoadBar()
    {
        // Unity's null check is also true for a destroyed object, so the bar is made again if its
        // earlier copy was destroyed.
        if (loadBar == null)
        {
            loadBar = Instantiate(Resources.Load("Prefabs/UI/LoadBar"), CanvasManager.PopupCanvas) as GameObject;
            bar = loadBar.GetComponent<LoadBar>();
            // The total of 1 is a placeholder; GenerateMap sets the real total from the tile
            // count.
            bar.Initialize(1);
        }
        loadBar.SetActive(false);
    }

    /// <summary>
    /// Does nothing when no map is open. A map named exactly "New Map" is sent to the naming
    /// prompt; any other name goes to SaveSelectedMap, which can still switch to save-as.
    /// </summary>
    public static void SaveMap()
    {
        if (currentMap != null)
        {
            mapSaving = true;
            if (currentMap.As<DrasavoMapUpgrade>().Name == "New Map")
            {
                // ConfirmSaveAsNew receives the entered text, or null if the prompt is cancelled.
                PromptManager.InputPrompt("You must enter a name for your map", instance.ConfirmSaveAsNew, currentMap.As<DrasavoMapUpgrade>().Name);
            }
            else
            {
                instance.SaveSelectedMap();
            }
        }
    }

    public void SaveMapAsNew()
    {
        // An official map is refused before mapSaving is set, so the flag stays as it was.
        if (currentMapMeta.Official)
        {
            PromptManager.TempPrompt("Can't save an official map as new");
            return;
        }
        mapSaving = true;
        PromptManager.InputPrompt("Enter your new map name", ConfirmSaveAsNew, currentMap.As<DrasavoMapUpgrade>().Name);
    }

    /// <summary>
    /// Checks run in order: null means cancelled, "new map" in any letter case asks again with
    /// mapSaving left set, and an empty name alerts and stops. After that the sanitised name is
    /// tested for an existing .rwmap to decide between overwrite and a direct save.
    /// </summary>
    void ConfirmSaveAsNew(string mapName)
    {
        if (mapName == null)
        {
            mapSaving = false;
            return;
        }

        if (mapName.ToLower() == "new map")
        {
            PromptManager.InputPrompt("You must enter a name for your map.\nThe name can not be 'New Map'", instance.ConfirmSaveAsNew, currentMap.As<DrasavoMapUpgrade>().Name);
            return;
        }

        if (string.IsNullOrEmpty(mapName))
        {
            PromptManager.AlertPrompt("Failed to save map: No name entered");
            mapSaving = false;
            return;
        }

        // For example "Cave" is checked as the map base path + AllowableFilenameString("Cave") +
        // ".rwmap", the same path SaveNewMapWithThumbnail writes.
        if (FilesManager.FileExists(FilePathLocation.ReturnMapBasePath() + Utilities.AllowableFilenameString(mapName) + ".rwmap"))
        {
            // Held until ConfirmOverwrite gets the answer, then passed on to the save coroutine.
            proposedMapName = mapName;
            PromptManager.YesNoPrompt("A map with this name already exists:\n" + mapName + "\nWould you like to overwrite it?", ConfirmOverwrite);
        }
        else
        {
            TileManager.DeselectAll();
            // Tile state is pushed into the map before SaveNewMapWithThumbnail copies it.
            currentMap.As<DrasavoMapUpgrade>().UpdateAllTiles();
            StartCoroutine(SaveNewMapWithThumbnail(mapName));
        }
    }

    void ConfirmOverwrite(bool confirm)
    {
        // A "no" answer does nothing here, so no save is started.
        if (confirm)
        {
            TileManager.DeselectAll();
            currentMap.As<DrasavoMapUpgrade>().UpdateAllTiles();
            StartCoroutine(SaveNewMapWithThumbnail(proposedMapName));
        }
    }

    /// <summary>
    /// Copies the open map under the new name, makes a meta for it, waits for a thumbnail, writes
    /// both files under the sanitised name, and then points the open map at the copy, so later
    /// saves go to the new files.
    /// </summary>
    IEnumerator SaveNewMapWithThumbnail(string mapName)
    {
        DrasavoMapUpgrade newMap = new DrasavoMapUpgrade(mapName, currentMap.As<DrasavoMapUpgrade>());
        DrasavoMapMeta newMeta = new DrasavoMapMeta(newMap, false);
        // The meta's thumbnail setter is hooked only for this one thumbnail and unhooked as soon
        // as the flag shows it is done.
        CreateMapThumbnail.instance.OnThumbnailCreated += newMeta.SetThumbnail;
        CreateMapThumbnail.instance.GenerateThumbnail();

        // Polls once per frame. The coroutine and the rest of the save wait until
        // CreateMapThumbnail reports the thumbnail as created.
        while (!CreateMapThumbnail.thumbnailCreated) { yield return null; }
        CreateMapThumbnail.instance.OnThumbnailCreated -= newMeta.SetThumbnail;

        FilesManager.SaveFile(newMap, FilePathLocation.ReturnMapBasePath() + Utilities.AllowableFilenameString(newMap.Name) + ".rwmap");
        FilesManager.SaveFile(newMeta, FilePathLocation.ReturnMapBasePath() + Utilities.AllowableFilenameString(newMeta.Name) + ".rwmeta");

        // From here on currentMap and currentMapMeta are the copies, and their paths are the new
        // .rwmap and .rwmeta.
        currentMap = new ContentItem(FilePathLocation.ReturnMapBasePath() + Utilities.AllowableFilenameString(newMap.Name) + ".rwmap", newMap);
        currentMapMeta = new ContentItem(FilePathLocation.ReturnMapBasePath() + Utilities.AllowableFilenameString(newMap.Name) + ".rwmeta", newMeta);

        if (OnMapSaved != null)
        {
            OnMapSaved(currentMap.As<DrasavoMapUpgrade>());
        }

        // OnMapLoaded is raised as well as OnMapSaved, because the open map has been swapped for
        // the copy.
        if (OnMapLoaded != null)
        {
            OnMapLoaded(currentMap.As<DrasavoMapUpgrade>());
        }

        mapSaving = false;
        // Captured before any parked load replaces currentMap, so OnMapSavedEnd gets the map that
        // was just saved.
        DrasavoMapUpgrade map = currentMap.As<DrasavoMapUpgrade>();
        proposedMapName = null;

        // proposedMapLoad is still set here, so LoadMap skips both its autosave check and its
        // unsaved-changes prompt, and clears the field itself.
        if (proposedMapLoad != null)
        {
            LoadMap(proposedMapLoad);
        }

        if (OnMapSavedEnd != null)
        {
            OnMapSavedEnd(map);
        }
    }

    public void SaveSelectedMap()
    {
        // A meta missing after a failed load blocks the save, so nothing is written.
        if (CurrentMapMeta == null)
        {
            PromptManager.TempPrompt("Can not save a map that failed to load");
            return;
        }

        // Holding Shift, an empty name or the name "New Map" all lead to save-as instead of
        // overwriting the current files.
        if (InputManager.ShiftHeld || string.IsNullOrEmpty(currentMap.As<DrasavoMapUpgrade>().Name) || currentMap.As<DrasavoMapUpgrade>().Name == "New Map")
        {
            SaveMapAsNew();
            return;
        }

        TileManager.DeselectAll();
        currentMap.As<DrasavoMapUpgrade>().UpdateAllTiles();
        // The place/delete queue is cleared before the save coroutine starts.
        MapActionManager.ClearPlaceDeleteQueue();
        StartCoroutine(SaveMapWithThumbnail());
    }

    /// <summary>
    /// Saves to the files the open map already points at: thumbnail first, then the last-modified
    /// time is stamped on the meta, then .rwmap and .rwmeta are written.
    /// </summary>
    IEnumerator SaveMapWithThumbnail()
    {
        // The delegate is built twice from the same method on the same meta object, and such
        // delegates compare equal, so the removal after the wait matches this subscription.
        CreateMapThumbnail.instance.OnThumbnailCreated += currentMapMeta.As<DrasavoMapMeta>().SetThumbnail;
        CreateMapThumbnail.instance.GenerateThumbnail();

        while (!CreateMapThumbnail.thumbnailCreated) { yield return null; }
        CreateMapThumbnail.instance.OnThumbnailCreated -= currentMapMeta.As<DrasavoMapMeta>().SetThumbnail;


        currentMapMeta.As<DrasavoMapMeta>().SetLastModified();
        FilesManager.SaveFile(currentMap);
        FilesManager.SaveFile(currentMapMeta);


        if (OnMapSaved != null)
        {
            OnMapSaved(currentMap.As<DrasavoMapUpgrade>());
        }

        // Taken before a parked load can replace currentMap, so OnMapSavedEnd is raised with the
        // saved map.
        DrasavoMapUpgrade map = currentMap.As<DrasavoMapUpgrade>();

        mapSaving = false;
        PromptManager.TempPrompt("Saving...", .5f);

        // A load parked by the unsaved-changes prompt or by QualityChanged runs here, after the
        // files are written and before OnMapSavedEnd.
        if (proposedMapLoad != null)
        {
            LoadMap(proposedMapLoad);
        }

        if (OnMapSavedEnd != null)
        {
            OnMapSavedEnd(map);
        }

        PromptManager.TempPrompt("Map saved!", .75f);
        Debug.Log("Saved map: " + currentMap.FullFilePath);
        Debug.Log("Saved map meta: " + currentMapMeta.FullFilePath);
    }

    /// <summary>
    /// Empty names and a closed map are ignored. The name is changed in memory, the meta file (and
    /// with it the .rwmap) is renamed on disk, the open map is pointed at the new paths, and then
    /// it is saved there.
    /// </summary>
    public static void RenameMap(string newMapName)
    {
        if (string.IsNullOrEmpty(newMapName)) { return; }
        if (currentMap == null || currentMapMeta == null) { return; }

        currentMap.As<DrasavoMapUpgrade>().SetName(newMapName);
        currentMapMeta.As<DrasavoMapMeta>().SetName(newMapName);
        string newPath = FilesManager.RenameFile(currentMapMeta.FullFilePath, newMapName);
        // If the rename returns null, the new name is still set in memory and SaveMap writes to
        // the old paths.
        if (newPath != null)
        {
            currentMapMeta.SetFullFilePath(newPath);
            currentMap.SetFullFilePath(Utilities.ReplaceExtension(newPath, ".rwmap"));
        }
        SaveMap();
    }

    /// <summary>
    /// Answer to the unsaved-changes prompt. "Yes" saves and lets the end of the save coroutine
    /// load the parked item; "no" loads it at once and drops the changes.
    /// </summary>
    static void UnsavedChanges(bool save)
    {
        if (save)
        {
            SaveMap();
        }
        else
        {
            LoadMap(proposedMapLoad);
        }
    }

    /// <summary>
    /// Entry point for every map load, including new maps and autosaves. It handles null and
    /// "NEWMAP" inputs, skips the file that is already open, parks the request behind the
    /// unsaved-changes prompt when needed, and then clears the scene, reads and upgrades the
    /// .rwmap, picks a start point and starts the load coroutine.
    /// </summary>
    public static void LoadMap(ContentItem mapMeta)
    {
        Debug.Log("Loading map: " + mapMeta);

        if (mapMeta == null)
        {
            // A null item falls back to a blank map instead of leaving the scene as it is.
            PromptManager.AlertPrompt("There is an issue trying to load this map file.\nIf this continues happening, please contact the Quavobex team");
            NewMap();
            return;
        }

        // Autosaves themselves, unnamed maps, the new-map marker, a load where the user just
        // turned down the autosave, and one the unsaved-changes prompt was answered for all skip
        // the autosave check.
        if (!autosaveDenied && proposedMapLoad == null && !mapMeta.FilePath.Contains("/Autosave/") && mapMeta.Content is DrasavoMapMeta && mapMeta.As<DrasavoMapMeta>().Name != "New Map")
        {
            if (TestAutosave(mapMeta)) { return; }
        }
        // autosaveDenied skips the check once, for the load that follows a refusal, and is reset
        // here.
        autosaveDenied = false;

        if (mapMeta.Content == null)
        {
            PromptManager.TempPrompt("An error was encountered loading this map\nPlease contact the Quavobex team of this error persists", 1f);
            NewMap();
            return;
        }

        // A string content is only acted on when it is the "NEWMAP" marker parked by NewMap; other
        // strings go on down the load path.
        if (mapMeta.Content is string)
        {
            if (mapMeta.As<string>() == "NEWMAP")
            {
                NewMap();
                return;
            }
        }

        if (currentMap != null && CurrentMapMetaContent != null)
        {
            Debug.Log("Paths before: " + currentMap.FilePath + "\n" + CurrentMapMetaContent.FilePath);
        }

        if (currentMap != null)
        {
            // Loading the file that is already open is skipped. Empty paths, such as a blank
            // map's, never match.
            if (CurrentMapMetaContent.FilePath == mapMeta.FilePath && !string.IsNullOrEmpty(mapMeta.FilePath))
            {
                return; //If we're loading the map we already have open, why bother?
            }
        }

        // A non-null proposedMapLoad means a prompt has already been answered for this load, so
        // the open map's changes are not asked about a second time.
        if (currentMap != null && proposedMapLoad == null) //This map hadn't been saved
        {
            if (currentMap.As<DrasavoMapUpgrade>().UnsavedChanges)
            {
                proposedMapLoad = mapMeta;
                PromptManager.YesNoPrompt("Your map has unsaved changes!\nWould you like us to save your map for you?", UnsavedChanges);
                return;
            }
        }

        proposedMapLoad = null;

        Debug.Log("Clearing map");
        // Scene objects go before the new map is read; currentMap still holds the old map until it
        // is replaced below.
        ClearMap();
        tilesToLoad = new List<DrasavoMapTileUpgradeBase>();
        currentMapMeta = mapMeta;

        bool newMap = false;
        // An empty meta name marks a new map, which keeps the currentMap that NewMap built and
        // opens the building-assets menu.
        if (string.IsNullOrEmpty(mapMeta.As<DrasavoMapMeta>().Name))
        {
            newMap = true;
            FogOfWarOptions.SetFullFog();
            CartographerTierMenuActivation.instance.OpenMenu(CartographerTierMenuActivation.T2Menus.MapBuildingAssets);
        }

        if (!newMap)
        {
            // The map data lives in the .rwmap beside the meta, with the same name and a different
            // extension.
            currentMap = DrasavoLibraryUpgrade.GetContentForFilepath(Utilities.ReplaceExtension(mapMeta.FullFilePath, ".rwmap"), true);
            Debug.Log("Current map: " + currentMap);
            Debug.Log("Meta path: " + mapMeta.FullFilePath);

            if (currentMap == null)
            {
                if (FilesManager.FileExists(Utilities.ReplaceExtension(mapMeta.FullFilePath, ".rwmap")))
                {
                    PromptManager.TempPrompt("The .rwmap file for this map appears to be corrupt.", 1f);
                }
                else
                {
                    PromptManager.TempPrompt("The .rwmap file for this map appears to be missing.", 1f);
                }
                // Returns with the scene already cleared, currentMap null and currentMapMeta set
                // to the requested meta.
                return;
            }

            // Two separate checks let a Map go through DrasavoMap into DrasavoMapUpgrade in one
            // pass, while a DrasavoMap file takes only the second step.
            if (currentMap.Content is Map) { currentMap = new ContentItem(currentMap.FullFilePath, new DrasavoMap(currentMap.Content as Map)); }
            if (currentMap.Content is DrasavoMap) { currentMap = new ContentItem(currentMap.FullFilePath, new DrasavoMapUpgrade(currentMap.Content as DrasavoMap)); }
        }

        // Reached for a new-map meta while no map is open, because that path never reads a .rwmap.
        if (currentMap == null)
        {
            PromptManager.AlertPrompt("The .rwmap file for this map doesn't seem to exist!");
            NewMap();
            return;
        }

        Debug.Log("Current map: " + currentMap);

        if (!string.IsNullOrEmpty(currentMap.As<DrasavoMapUpgrade>().Name))
        {
            loadBar.SetActive(true);
        }
        else
        {
            loadBar.SetActive(false);
        }

        // A bookmark set beforehand through SetProposedMapStartPoint wins; otherwise the map's own
        // start bookmark is used. GenerateMap clears it after moving there.
        if (proposedMapStartPoint == null)
        {
            Debug.Log("Proposed point is null");
            proposedMapStartPoint = CurrentMap.StartPointBookmark;
        }

        // When the loaded meta is an autosave that recorded the original map's path, both items
        // are pointed back at the original files, so the next save overwrites the map and not its
        // autosave.
        if (!string.IsNullOrEmpty(CurrentMapMeta.AutosavePath) && currentMapMeta.FilePath.Contains("/Autosave/"))
        {
            currentMap.SetFilePath(Utilities.ReplaceExtension(CurrentMapMeta.AutosavePath, ".rwmap"));
            currentMapMeta.SetFilePath(CurrentMapMeta.AutosavePath);
        }

        // Set before the coroutine starts, so CancelLoad can stop the load from this point on.
        loading = true;
        currentMapPath = currentMap.FilePath;
        // LoadMap is static, so the coroutine has to be started on the instance.
        instance.StartCoroutine(instance.LoadMapWithDelay(currentMap.As<DrasavoMapUpgrade>()));

        Debug.Log("Paths before: " + currentMap.FilePath + "\n" + CurrentMapMetaContent.FilePath);
    }

    /// <summary>
    /// Looks in the Autosave folder for a .rwmeta whose file name equals the sanitised map name.
    /// The first readable match decides: if it is strictly newer, both metas are parked, a prompt
    /// is shown and true is returned; if not, the scan stops and false is returned. Equal
    /// timestamps do not prompt.
    /// </summary>
    static bool TestAutosave(ContentItem meta)
    {
        if (meta == null) { return false; }
        if (meta.Content == null) { return false; }

        autosaveDenied = false;
        foreach (string file in FilesManager.FilesinDirectory(FilePathLocation.ReturnMapBasePath() + "Autosave/", "*.rwmeta"))
        {
            if (Path.GetFileNameWithoutExtension(file) == Utilities.AllowableFilenameString(meta.As<DrasavoMapMeta>().Name))
            {
                if (FilesManager.FileExists(file))
                {
                    if (DrasavoLibraryUpgrade.GetContentForFilepath(file, false) == null)
                    {
                        PromptManager.TempPrompt("Could not open autosave file: " + file);
                        // An autosave that cannot be read is reported and skipped, and the scan
                        // goes on to the other files.
                        continue;
                    }

                    var autosave = DrasavoLibraryUpgrade.GetContentForFilepath(file, false).As<DrasavoMapMeta>();
                    // The comparison is strict, so an autosave with the same timestamp as the map
                    // is ignored.
                    if (!(autosave.LastModifiedAsDateTime > meta.As<DrasavoMapMeta>().LastModifiedAsDateTime)) { break; }

                    // The autosave goes to proposedMapLoad and the original to proposedMapLoad2,
                    // so LoadAutosaveMap can load either one depending on the answer.
                    proposedMapLoad = new ContentItem(file, autosave);
                    proposedMapLoad2 = meta;
                    PromptManager.YesNoPrompt("A more recent autosave of this map exists!\nWould you like to load it?", LoadAutosaveMap);

                    return true;
                }
            }
        }

        return false;
    }

    static void LoadAutosaveMap(bool val)
    {
        // Cleared so that LoadMap still asks about the open map's unsaved changes.
        ContentItem autosave = proposedMapLoad;
        proposedMapLoad = null;
        if (val)
        {
            LoadMap(autosave);
        }
        else
        {
            // Refusing sets the one-shot flag, so reloading the original does not find the same
            // autosave and ask again.
            autosaveDenied = true;
            LoadMap(proposedMapLoad2);
        }
    }

    /// <summary>
    /// Null when no map is open. Otherwise the content is cast straight to the upgraded type.
    /// </summary>
    public static DrasavoMapUpgrade CurrentMap
    {
        get 
        {
            if (currentMap == null) { return null; }
            return currentMap.As<DrasavoMapUpgrade>();
        }
    }

    public static string CurrentMapPath
    {
        get { return currentMapPath; }
    }

    public static DrasavoMapMeta CurrentMapMeta
    {
        get
        {
            if (currentMapMeta == null) { return null; }
            return currentMapMeta.As<DrasavoMapMeta>();
        }
    }

    public static ContentItem CurrentMapMetaContent
    {
        get { return currentMapMeta; }
    }

    /// <summary>
    /// Compares the given meta with == against the meta of the open map; it is false when nothing
    /// is open.
    /// </summary>
    public static bool MapIsOpen(DrasavoMapMeta map)
    {
        if (currentMapMeta == null) { return false; }
        return currentMapMeta.As<DrasavoMapMeta>() == map;
    }

    /// <summary>
    /// Only takes effect if called before LoadMap, because LoadMap fills the start point only while
    /// it is null.
    /// </summary>
    public void SetProposedMapStartPoint(MapBookmark b)
    {
        proposedMapStartPoint = b;
        Debug.Log("Proposed point set: " + proposedMapStartPoint);
    }

    /// <summary>
    /// After a 0.05 s wait it raises OnMapPreLoad (only when the open map has content), resets the
    /// token-name list and builds the map.
    /// </summary>
    IEnumerator LoadMapWithDelay(DrasavoMapUpgrade map)
    {
        yield return new WaitForSeconds(.05f);

        if (OnMapPreLoad != null)
        {
            if (currentMap != null) { if (currentMap.Content != null) OnMapPreLoad(currentMap.As<DrasavoMapUpgrade>()); }
        }

        currentTokenNames = new List<string>();
        GenerateMap();
        Debug.Log("Loaded");

        yield return null;
    }

    /// <summary>
    /// currentTokenNames is reset for each load. loadingMapItemNo counts the tiles created by
    /// LoadAllTiles and starts again at 0 in GenerateMap.
    /// </summary>
    public static List<string> currentTokenNames;
    public static int loadingMapItemNo;

    void GenerateMap()
    {
        // Stops every coroutine on this component, including the autosave loop and any earlier
        // load; FinaliseMap starts autosave again.
        StopAllCoroutines();
        Debug.Log("Generating Map");
        loadingMapItemNo = 0;


        try
        {
            MapLayerManagerUpgrade.NewMap();

            currentMap.As<DrasavoMapUpgrade>().UpgradeLayering();
            currentMap.As<DrasavoMapUpgrade>().RecalculateNextUID();

            // Sorts by map level, then terrain-layer tiles first (false sorts before true), then
            // sorting order. For example, a level-0 terrain tile with order 5 comes before a
            // level-0 object with order 1, and both come before any level-1 tile.
            List<DrasavoMapTileUpgradeBase> tiles = currentMap.As<DrasavoMapUpgrade>().AllTilesPlaced.OrderBy(x => x.TileInfo.MapLevel).ThenBy(x => !x.TileInfo.OnTerrainLayer).ThenBy(x => x.TileInfo.SortingOrder).ToList();

            int noOfTiles = tiles.Count;
            // The total is 110% of the tile count, cut to an int. With 100 tiles that gives 110
            // steps, so the bar stands near 91% when the tiles are done, and FinaliseMap moves it
            // to 97.5%.
            bar.Initialize((int)(noOfTiles * 1.1f));

            Debug.Log("Moving to proposed point: " + proposedMapStartPoint.Description);

            // Needs proposedMapStartPoint to be non-null here; LoadMap fills it before the load
            // starts.
            MapMovement.instance.MoveToDirectPoint(proposedMapStartPoint.Position);
            MapOptions.SetMapLevel(proposedMapStartPoint.Level);
            MapMovement.instance.SetPlayerCamPositionFromMapLoad(proposedMapStartPoint.Position);
            proposedMapStartPoint = null; //Leaving it set can mess it up if the user loads the same map
            currentMap.As<DrasavoMapUpgrade>().LoadFoW();
            MapOptions.SetDropShadowDirection(currentMap.As<DrasavoMapUpgrade>().DropShadowProperties.DropShadowDirectionValue);
            MapOptions.SetBGColor(currentMap.As<DrasavoMapUpgrade>().BackgroundColor);
            currentMap.As<DrasavoMapUpgrade>().LoadAmbientLight();
            currentMap.As<DrasavoMapUpgrade>().LoadPlayerScreenValues();
            currentMap.As<DrasavoMapUpgrade>().LoadGrid();
            currentMap.As<DrasavoMapUpgrade>().FixUIDs();

            // Map-wide settings (fog, shadows, background, light, grid, rotation) are applied
            // before any tile is created.
            RotateMap.instance.SetMapRotation(currentMap.As<DrasavoMapUpgrade>().MapRotation);

            // Duplicates are taken out of the map before the coroutine walks the sorted list.
            FixDuplicates(tiles);
            StartCoroutine(LoadAllTiles(tiles));
        }
        catch (Exception ex)
        {
            Debug.Log("Generate map error!");
            Debug.Log("Current map: " + currentMap);
            Debug.Log("Loadbar: " + bar);
            Debug.Log("Error message: " + ex.Message);
            Debug.Log("Stack trace: " + ex.StackTrace);
            throw ex;
        }
    }

    /// <summary>
    /// Walks the sorted list and removes from the map each tile whose TileInfo is == to the tile
    /// just before it. Only neighbours are compared, so in [A, A, B] the second A is removed, while
    /// in [A, B, A] neither is.
    /// </summary>
    void FixDuplicates(List<DrasavoMapTileUpgradeBase> tiles)
    {
        List<DrasavoMapTileUpgradeBase> duplicates = new List<DrasavoMapTileUpgradeBase>();
        DrasavoTilePresetBase currentTile = null;

        foreach (DrasavoMapTileUpgradeBase t in tiles)
        {
            if (currentTile == t.TileInfo && currentTile != null)
            {
                duplicates.Add(t);
            }

            currentTile = t.TileInfo;
        }

        foreach (DrasavoMapTileUpgradeBase t in duplicates)
        {
            currentMap.As<DrasavoMapUpgrade>().RemoveTile(t);
        }
    }

    /// <summary>
    /// Creates the tiles in the sorted order, moving the bar one step per tile. Animated tiles get
    /// their frames loaded first. The coroutine yields a frame each time the summed sprite widths
    /// reach 2048: with widths 1024, 512 and 512 it yields after the third tile and then counts
    /// from 0 again.
    /// </summary>
    IEnumerator LoadAllTiles(List<DrasavoMapTileUpgradeBase> tiles)
    {
        // Waits a frame so the settings GenerateMap applied are in place before tiles are created.
        yield return null;

        int noOfLoaded = 0;
        int resolutionLoaded = 0;

        foreach (DrasavoMapTileUpgradeBase tile in tiles)
        {
            noOfLoaded += 1;
            bar.AddProcessedObject();
            bar.SetStatusText("Loading tile (" + noOfLoaded + "): " + tile.TileInfo.PresetName);
            tile.SetSpriteWidth(true);

            if (tile.TileInfo.Category == DrasavoTileUpgrade.TileCategory.Animated)
            {
                yield return LoadAnimatedTile(tile, noOfLoaded);
            }

            resolutionLoaded += tile.SpriteWidth;

            // If the map's lookup for this UID returns a different tile, the UID is shared, so
            // this tile gets the next free one before its object is created.
            if (CurrentMap.GetMapTileForUID(tile.TileInfo.UID) != tile)
            {
                tile.TileInfo.SetUID(CurrentMap.NextUID);
            }

            tile.CreateMapTile(false);

            // Any tile off level 0 briefly shows the map-level widget.
            if (tile.TileInfo.MapLevel != 0)
            {
                WidgetManager.instance.SetWidgetActiveTemporary("Map level");
            }

            if (resolutionLoaded >= 2048)
            {
                resolutionLoaded = 0;
                yield return null;
            }

            loadingMapItemNo++;
        }

        // Finalising runs as its own coroutine after the last tile is created.
        StartCoroutine(FinaliseMap(false));
    }

    /// <summary>
    /// Loads the frames of an animated tile that are not yet loaded. If its preset can no longer be
    /// found, or all frames are already loaded, it returns at once. The frame budget grows by the
    /// tile's sprite width for each frame loaded, and it yields a frame at 2048.
    /// </summary>
    IEnumerator LoadAnimatedTile(DrasavoMapTileUpgradeBase tile, int noOfLoaded)
    {
        DrasavoTileUpgrade loaded = LoadedTiles.GetTileForPreset(tile.TileInfo);
        if (loaded == null) { yield break; } //Removed from encyclopedia, so no longer compatible

        var images = loaded.AnimationContent;

        bool hasLoaded = true;
        foreach (DrasavoImage i in images)
        {
            if (!i.TiledContentLoaded) { hasLoaded = false; break; }
        }
        if (hasLoaded) { yield break; }
        float resolutionLoaded = 0;

        int frameLoaded = 0;

        foreach (DrasavoImage i in images)
        {
            if (!i.TiledContentLoaded)
            {
                i.GetTiledTexture(-1);
                resolutionLoaded += tile.SpriteWidth;
                if (resolutionLoaded >= 2048f) { resolutionLoaded = 0; yield return null; }
            }
            frameLoaded++;
            // Status reads "tile.frame/total", for example "Loading tile (12.3/8)" for the third
            // of eight frames on the twelfth tile.
            bar.SetStatusText("Loading tile (" + noOfLoaded + "." + frameLoaded + "/" + images.Count + "): " + tile.TileInfo.PresetName);
        }
    }

    /// <summary>
    /// The same neighbour comparison as FixDuplicates, but it logs every pair and does not require
    /// the previous TileInfo to be non-null.
    /// </summary>
    void RemoveDuplicateTiles(List<DrasavoMapTileUpgradeBase> tiles)
    {
        List<DrasavoMapTileUpgradeBase> duplicates = new List<DrasavoMapTileUpgradeBase>();
        DrasavoTilePresetBase currentTile = null;

        foreach (DrasavoMapTileUpgradeBase t in tiles)
        {
            Debug.Log("Duplicate test:\n" + t.TileInfo + "\n" + currentTile);

            if (t.TileInfo == currentTile)
            {
                Debug.Log("Duplicate found: " + t);
                duplicates.Add(t);
            }

            currentTile = t.TileInfo;
        }

        foreach (DrasavoMapTileUpgradeBase t in duplicates)
        {
            currentMap.As<DrasavoMapUpgrade>().RemoveTile(t);
        }
    }

    /// <summary>
    /// Finishes a load. If it was cancelled during a load it only hides the bar, reports the cancel
    /// and starts the autosave loop again. Otherwise it finalises placement, raises OnMapLoaded and
    /// clears the unsaved flag.
    /// </summary>
    IEnumerator FinaliseMap(bool cancelled)
    {
        if (cancelled)
        {
            // With cancelled set but no load running, the method goes on to the full finalise
            // path.
            if (loading)
            {
                loadBar.SetActive(false);
                loading = false;
                PromptManager.TempPrompt(currentMap.As<DrasavoMapUpgrade>().Name + ": Map load cancelled!", 1.5f);
                AutosaveChanged();
                yield break;
            }
        }

        Debug.Log("Finalising map: " + currentMap.As<DrasavoMapUpgrade>().Name);

        if (!string.IsNullOrEmpty(currentMap.As<DrasavoMapUpgrade>().Name))
        {
            loadBar.SetActive(true);
        }
        else
        {
            loadBar.SetActive(false);
        }

        // Each step gets its own frame, so the bar and status text are drawn between them.
        yield return null;
        // Ambient light is applied again now that the tiles exist.
        currentMap.As<DrasavoMapUpgrade>().LoadAmbientLight();
        yield return null;
        Debug.Log("Loading map!");
        bar.SetPercentage(.975f);
        bar.SetStatusText("Finalising map");
        yield return null;
        currentMap.As<DrasavoMapUpgrade>().FinaliseMapPlacement();
        bar.SetStatusText("");
        loadBar.SetActive(false);

        // Handlers run before Subscribe and before the unsaved flag is cleared, so a change they
        // make during loading does not leave the map marked unsaved.
        if (OnMapLoaded != null)
        {
            OnMapLoaded(currentMap.As<DrasavoMapUpgrade>());
        }
        currentMap.As<DrasavoMapUpgrade>().Subscribe();

        if (!string.IsNullOrEmpty(currentMap.As<DrasavoMapUpgrade>().Name))
        {
            // Named maps other than "new map" (in any letter case) get a success prompt.
            if (currentMap.As<DrasavoMapUpgrade>().Name.ToLower() != "new map")
            {
                PromptManager.TempPrompt(currentMap.As<DrasavoMapUpgrade>().Name + " map loaded successfully!", 1.5f);
            }
        }

        // Starts the autosave loop again, since GenerateMap stopped it.
        AutosaveChanged();
        loading = false;
        currentMap.As<DrasavoMapUpgrade>().RemoveUnsavedFlag();

        // Sort order is refreshed for each placed tile that has a scene object.
        foreach (DrasavoMapTileUpgradeBase t in CurrentMap.AllContentDirectly)
        {
            if (t.MyObject != null)
            {
                t.MyObject.GetComponent<MapObjectUpgrade>().RefreshSortOrder();
            }
        }

        // Opens the missing-assets tool when presets went missing during the load.
        if (missingContent.MissingPresets.Count > 0)
        {
            CartographerTierMenuActivation.instance.OpenMenu(CartographerTierMenuActivation.T2Menus.ToolMissingAssets);
        }
    }

    /// <summary>
    /// Reloads the open map after a quality change. The save's parked LoadMap finds the same path
    /// and returns at once; then MapQualityChangeMapSaved clears and unloads the map, and its
    /// LoadMap, with currentMap now null, builds it again.
    /// </summary>
    public void QualityChanged()
    {
        if (currentMapMeta != null)
        {
            proposedMapLoad = currentMapMeta;
            OnMapSavedEnd += MapQualityChangeMapSaved;
            SaveMap();
        }
    }

    void MapQualityChangeMapSaved(DrasavoMapUpgrade map)
    {
        ClearMap();
        UnloadMap();
        LoadMap(proposedMapLoad);
        // Unhooks itself, so the reload happens once per quality change.
        OnMapSavedEnd -= MapQualityChangeMapSaved;
    }

    /// <summary>
    /// Only a load in progress is stopped (its coroutines with it, the autosave loop too, which
    /// FinaliseMap starts again); otherwise the autosave loop keeps running.
    /// </summary>
    void CancelLoad()
    {
        if (loading) { StopAllCoroutines(); StartCoroutine(FinaliseMap(true)); }
    }

    /// <summary>
    /// Handle of the running autosave loop, kept so AutosaveChanged can stop it.
    /// </summary>
    Coroutine autosaveRoutine;
    string proposedMapName;
    /// <summary>
    /// Pending load. It is set while a prompt waits for an answer or a save must finish first, and
    /// a non-null value also tells LoadMap to skip the autosave and unsaved-changes checks.
    /// </summary>
    static ContentItem proposedMapLoad;
    /// <summary>
    /// Original map meta kept while the "load autosave?" prompt is open.
    /// </summary>
    static ContentItem proposedMapLoad2;
    static bool autosaveDenied = false;
    static MapBookmark proposedMapStartPoint;

    /// <summary>
    /// Loops until DrasavoLogger reports an error. Each pass waits autosaveTimer minutes (5 gives
    /// 300 s), then, if the open map has unsaved changes, writes a copy with a thumbnail to the
    /// Autosave folder under the sanitised map name. The open map's unsaved flag is left as it is.
    /// </summary>
    IEnumerator AutosaveMap()
    {
        while (!DrasavoLogger.errorOccurred)
        {
            yield return new WaitForSeconds(MapOptions.autosaveTimer * 60);
            if (DrasavoLogger.errorOccurred) { yield break; }
            if (currentMapMeta != null && currentMap.As<DrasavoMapUpgrade>().UnsavedChanges)
            {
                currentMap.As<DrasavoMapUpgrade>().UpdateAllTiles();
                DrasavoMapUpgrade autosaveMap = new DrasavoMapUpgrade(currentMap.As<DrasavoMapUpgrade>().Name, currentMap.As<DrasavoMapUpgrade>());
                // The copy gets a fresh last-modified time, which TestAutosave compares with the
                // real map's to decide whether to offer the autosave.
                autosaveMap.UpdateLastModified();
                DrasavoMapMeta autosaveMeta = new DrasavoMapMeta(autosaveMap, true);
                // Records the original meta path; LoadMap uses it to point a loaded autosave back
                // at the original files.
                autosaveMeta.SetAutosavePath(CurrentMapMetaContent.FilePath);

                CreateMapThumbnail.instance.OnThumbnailCreated += autosaveMeta.SetThumbnail;
                CreateMapThumbnail.instance.GenerateThumbnail();

                while (!CreateMapThumbnail.thumbnailCreated) { yield return null; }
                CreateMapThumbnail.instance.OnThumbnailCreated -= autosaveMeta.SetThumbnail;

                FilesManager.SaveFile(autosaveMap, FilePathLocation.ReturnMapBasePath() + "Autosave/" + Utilities.AllowableFilenameString(autosaveMap.Name) + ".rwmap");
                FilesManager.SaveFile(autosaveMeta, FilePathLocation.ReturnMapBasePath() + "Autosave/" + Utilities.AllowableFilenameString(autosaveMap.Name) + ".rwmeta");

                // Only OnMapSaved is raised; OnMapSavedEnd is not, so handlers waiting on it, such
                // as the quality-change reload, do not fire on an autosave.
                if (OnMapSaved != null)
                {
                    OnMapSaved(currentMap.As<DrasavoMapUpgrade>());
                }

                PromptManager.TempPrompt("Autosave...", 1f);
            }
        }
    }

    /// <summary>
    /// When autosave is enabled it starts a loop and stores its handle; when disabled it stops the
    /// stored loop and drops the handle.
    /// </summary>
    void AutosaveChanged()
    {
        if (MapOptions.autosaveEnabled)
        {
            autosaveRoutine = StartCoroutine(AutosaveMap());
        }
        else
        {
            if (autosaveRoutine != null)
            {
                StopCoroutine(autosaveRoutine);
                autosaveRoutine = null;
            }
        }
    }

    /// <summary>
    /// Condemns every child of the tile holder that has a MapObjectUpgrade and raises OnMapCleared.
    /// The map data is left alone.
    /// </summary>
    public static void ClearMap()
    {
        tilesToLoad = new List<DrasavoMapTileUpgradeBase>();
        TileManager.DeselectAll();
        // Walks from the last child to the first, so a child leaving the holder does not shift the
        // indices still to be visited.
        for (int i = instance.mapTileHolder.childCount - 1; i >= 0; i--)
        {
            MapObjectUpgrade tile = instance.mapTileHolder.GetChild(i).GetComponent<MapObjectUpgrade>();
            if (tile != null)
            {
                Condemner.Condemn(tile, true, true);
            }
        }

        if (OnMapCleared != null) { OnMapCleared(); }
    }

    /// <summary>
    /// Only drops the references and raises OnMapUnloaded; scene objects are removed by ClearMap.
    /// </summary>
    public static void UnloadMap()
    {
        currentMap = null;
        currentMapMeta = null;

        if (OnMapUnloaded != null) { OnMapUnloaded(); }
    }

    public static void MapChanged(Vector2 changePosition, float radius, int mapLevel)
    {
        // Changes are queued rather than raised at once; LateUpdate raises each one as its own
        // OnMapChanged.
        mapUpdateQueue.Add(new Vector4(changePosition.x, changePosition.y, radius, mapLevel));
    }

    public static void ListenerUpdateRequired()
    {
        mapListenersUpdated = true;
    }

    /// <summary>
    /// Runs after every Update in the frame, so changes queued during the frame are raised
    /// together. The queue is then replaced with a fresh list.
    /// </summary>
    void LateUpdate()
    {
        foreach (Vector4 v in mapUpdateQueue)
        {
            if (OnMapChanged != null) { OnMapChanged(new Vector2(v.x, v.y), v.z, (int)v.w); }
        }

        mapUpdateQueue = new List<Vector4>();

        if (mapListenersUpdated)
        {
            if (OnListenerPositionChanged != null) { OnListenerPositionChanged(); }
        }
        mapListenersUpdated = false;
    }

    static DrasavoNoteUpgrade proposedNotePreset;
    static Vector2 proposedPos;

    /// <summary>
    /// The payload is an object array of position and note preset. Both are stored in statics until
    /// the name prompt answers; the folder shown is "New Map" for an unnamed map.
    /// </summary>
    static void CreateNoteAtPosition(ContentItem notePreset)
    {
        proposedPos = (Vector2)((object[])notePreset.Content)[0];
        proposedNotePreset = (DrasavoNoteUpgrade)((object[])notePreset.Content)[1];

        PromptManager.InputPrompt("Enter a name for your note:\nPath: " + FilePathLocation.ReturnNotesPath() + "Map Notes/" + (string.IsNullOrEmpty(CurrentMap.Name) ? "New Map" : Utilities.AllowableFilenameString(CurrentMap.Name)) + "/", ConfirmNoteName);
    }

    /// <summary>
    /// Ignores a null or empty name. Otherwise it picks a free file name by adding _1, _2 and so
    /// on, so "Door" becomes "Door_1" if Door.rwnote exists. It then saves the note and its meta,
    /// places a content-link object at the stored position, records an undoable create action and
    /// opens the link.
    /// </summary>
    static void ConfirmNoteName(string name)
    {
        if (!string.IsNullOrEmpty(name))
        {
            string noteName = name;
            string noteFileName = Utilities.AllowableFilenameString(noteName);
            string mapName = Utilities.AllowableFilenameString(CurrentMap.Name);

            int i = 1;
            while (FilesManager.FileExists(FilePathLocation.ReturnNotesPath() + "Map Notes/" + (string.IsNullOrEmpty(CurrentMap.Name) ? "New Map" : mapName) + "/" + noteFileName + ".rwnote"))
            {
                noteName = name + "_" + i++;
                noteFileName = Utilities.AllowableFilenameString(noteName);
            }

            DrasavoNoteUpgrade newNote = DrasavoNoteUpgrade.NoteCopy(proposedNotePreset);
            newNote.SetName(noteName);
            newNote.Fields.AddTextField();

            DrasavoNoteUpgradeMeta meta = new DrasavoNoteUpgradeMeta(newNote);
            FilesManager.SaveFile(newNote, FilePathLocation.ReturnNotesPath() + "Map Notes/" + (string.IsNullOrEmpty(CurrentMap.Name) ? "New Map" : mapName) + "/" + noteFileName + ".rwnote");
            FilesManager.SaveFile(meta, FilePathLocation.ReturnNotesPath() + "Map Notes/" + (string.IsNullOrEmpty(CurrentMap.Name) ? "New Map" : mapName) + "/" + noteFileName + ".rwmeta");

            // The parent is found by the "MapTileHolder" tag, not through mapTileHolder.
            GameObject newObject = Instantiate(GameObjectReference.instance.mapBaseObject, GameObject.FindGameObjectWithTag("MapTileHolder").transform);
            newObject.transform.position = proposedPos;

            DrasavoMapTileUpgradeBase newTile = new DrasavoMapTileUpgradeBase(new DrasavoTilePresetContentLink(new ContentItem(FilePathLocation.ReturnNotesPath() + "Map Notes/" + (string.IsNullOrEmpty(CurrentMap.Name) ? "New Map" : mapName) + "/" + noteFileName + ".rwmeta", meta)), MapOptions.ObjectPlacementType.ContentLink, MapOptions.PlacementType.Single);
            newTile._brushType = MapOptions.PlacementType.Single;
            newTile._placementType = MapOptions.ObjectPlacementType.ContentLink;
            newTile.TileInfo.SetPosition(newObject.transform.position);
            newTile.TileInfo.SetMapLevel(MapOptions.mapLevel);
            newTile.TileInfo.SetDropShadow(false);
            // Without an icon field the note takes the default "Note" colour from MapOptions.
            if (!newNote.Fields.NoteFieldTypeExists(typeof(DrasavoNoteFieldIcon))) { newTile.TileInfo.SetTint(MapOptions.mapIconDefaultColour["Note"]); }

            newObject.GetComponent<MapObjectUpgrade>().Initialize(newTile);
            MapActionManager.AddAction(new MapActionCreate(new MapObjectUpgrade[] { newObject.GetComponent<MapObjectUpgrade>() }));
            UISoundManager.PlaySound(UISoundManager.SoundType.Placement, InputManager.mousePosition.x);
            // The link path is given relative to the data path by removing that prefix.
            ContentLinkManager.ProcessLink((FilePathLocation.ReturnNotesPath() + "Map Notes/" + (string.IsNullOrEmpty(CurrentMap.Name) ? "New Map" : mapName) + "/" + noteFileName + ".rwmeta").Substring(FilePathLocation.dataPath.Length));
        }
    }

    /// <summary>
    /// Places a bare "Light Source" preset at the given position with its light on and drop shadow
    /// off, recorded as an undoable create.
    /// </summary>
    static void CreateLightAtPosition(ContentItem lightPosition)
    {
        proposedPos = lightPosition.As<Vector2>();

        GameObject newObject = Instantiate(GameObjectReference.instance.mapBaseObject, GameObject.FindGameObjectWithTag("MapTileHolder").transform);
        newObject.transform.position = proposedPos;

        DrasavoMapTileUpgradeBase newTile = new DrasavoMapTileUpgradeBase(new DrasavoTilePresetBase("Light Source", "MastersToolkit", "Quavobex", DrasavoTile.TileType.UNDEFINED, DrasavoTileUpgrade.TileCategory.Image));
        newTile.TileInfo.SetPosition(proposedPos);
        newTile.TileInfo.SetMapLevel(MapOptions.mapLevel);
        newTile.TileInfo.SetHasLight(true);
        newTile.TileInfo.DropShadowProperties._shadowActive = false;

        newObject.GetComponent<MapObjectUpgrade>().Initialize(newTile);
        MapActionManager.AddAction(new MapActionCreate(new MapObjectUpgrade[] { newObject.GetComponent<MapObjectUpgrade>() }));
        UISoundManager.PlaySound(UISoundManager.SoundType.Placement, InputManager.mousePosition.x);
    }

    /// <summary>
    /// The payload is an object array of audio content and position. The audio is wrapped in a new
    /// ambience preset saved as .rwamb with a .rwmeta under Map Imports/&lt;map folder&gt;/, and
    /// the placed object links to that meta with its ambience set to it and active.
    /// </summary>
    public static void PlacePositionalSFXAtPosition(ContentItem item)
    {
        object[] items = item.As<object[]>();
        ContentItem audio = new ContentItem(item.FullFilePath, items[0]);
        proposedPos = (Vector2)items[1];
        AmbiencePreset newBit = new AmbiencePreset(FilesManager.GetContentName(audio.Content));
        newBit.AddTrack(audio);
        DrasavoAmbiencePresetMeta meta = new DrasavoAmbiencePresetMeta(newBit);

        // The folder comes from the map name via AllowableFolderPathString, while the file name
        // uses the preset's name unchanged.
        string path = FilePathLocation.ReturnAmbiencePresetBasePath() + "Map Imports/" + Utilities.AllowableFolderPathString(CurrentMapMeta.Name) + "/" + newBit.Name + ".rwamb";

        FilesManager.SaveFile(newBit, path);
        FilesManager.SaveFile(meta, Utilities.ReplaceExtension(path, ".rwmeta"));

        GameObject newObject = Instantiate(GameObjectReference.instance.mapBaseObject, GameObject.FindGameObjectWithTag("MapTileHolder").transform);
        newObject.transform.position = proposedPos;

        DrasavoMapTileUpgradeBase newTile = new DrasavoMapTileUpgradeBase(new DrasavoTilePresetContentLink(new ContentItem(Utilities.ReplaceExtension(path, ".rwmeta"), meta)), MapOptions.ObjectPlacementType.ContentLink, MapOptions.PlacementType.Single);

        newObject.transform.position = proposedPos;
        newTile._brushType = MapOptions.PlacementType.Single;
        newTile._placementType = MapOptions.ObjectPlacementType.ContentLink;

        newTile.TileInfo.SetPosition(newObject.transform.position);
        newTile.TileInfo.SetMapLevel(MapOptions.mapLevel);

        newTile.TileInfo.Ambience.SetPath(new ContentItem(Utilities.ReplaceExtension(path, ".rwmeta"), meta));
        newTile.TileInfo.Ambience.SetActive(true);

        newObject.GetComponent<MapObjectUpgrade>().Initialize(newTile);
        MapActionManager.AddAction(new MapActionCreate(new MapObjectUpgrade[] { newObject.GetComponent<MapObjectUpgrade>() }));
        UISoundManager.PlaySound(UISoundManager.SoundType.Placement, InputManager.mousePosition.x);
        TileManager.SelectTile(newObject.GetComponent<MapObjectUpgrade>());
    }

    /// <summary>
    /// Links straight to the supplied content at the given position; no ambience is set on the
    /// tile.
    /// </summary>
    static void PlaceSFXTriggerAtPosition(ContentItem item)
    {
        proposedPos = (Vector2)((object[])item.Content)[1];
        ContentItem sfxLoop = new ContentItem(item.FullFilePath, ((object[])item.Content)[0]);

        GameObject newObject = Instantiate(GameObjectReference.instance.mapBaseObject, GameObject.FindGameObjectWithTag("MapTileHolder").transform);
        newObject.transform.position = proposedPos;

        DrasavoMapTileUpgradeBase newTile = new DrasavoMapTileUpgradeBase(new DrasavoTilePresetContentLink(sfxLoop), MapOptions.ObjectPlacementType.ContentLink, MapOptions.PlacementType.Single);

        newObject.transform.position = proposedPos;
        newTile._brushType = MapOptions.PlacementType.Single;
        newTile._placementType = MapOptions.ObjectPlacementType.ContentLink;

        newTile.TileInfo.SetPosition(newObject.transform.position);
        newTile.TileInfo.SetMapLevel(MapOptions.mapLevel);

        newObject.GetComponent<MapObjectUpgrade>().Initialize(newTile);
        MapActionManager.AddAction(new MapActionCreate(new MapObjectUpgrade[] { newObject.GetComponent<MapObjectUpgrade>() }));
        UISoundManager.PlaySound(UISoundManager.SoundType.Placement, InputManager.mousePosition.x);
        TileManager.SelectTile(newObject.GetComponent<MapObjectUpgrade>());
    }

    /// <summary>
    /// Links to the supplied content and also points the tile's ambience at the item's path,
    /// switched on.
    /// </summary>
    public static void PlacePositionalAmbienceAtPosition(ContentItem item)
    {
        proposedPos = (Vector2)((object[])item.Content)[1];

        GameObject newObject = Instantiate(GameObjectReference.instance.mapBaseObject, GameObject.FindGameObjectWithTag("MapTileHolder").transform);
        newObject.transform.position = proposedPos;

        DrasavoMapTileUpgradeBase newTile = new DrasavoMapTileUpgradeBase(new DrasavoTilePresetContentLink(new ContentItem(item.FullFilePath, ((object[])item.Content)[0])), MapOptions.ObjectPlacementType.ContentLink, MapOptions.PlacementType.Single);
        newTile._brushType = MapOptions.PlacementType.Single;
        newTile._placementType = MapOptions.ObjectPlacementType.ContentLink;
        newTile.TileInfo.Ambience.SetPath(item.FilePath);
        newTile.TileInfo.Ambience.SetActive(true);

        newObject.transform.position = proposedPos;
        newTile.TileInfo.SetPosition(newObject.transform.position);
        newTile.TileInfo.SetMapLevel(MapOptions.mapLevel);

        newObject.GetComponent<MapObjectUpgrade>().Initialize(newTile);
        MapActionManager.AddAction(new MapActionCreate(new MapObjectUpgrade[] { newObject.GetComponent<MapObjectUpgrade>() }));
        UISoundManager.PlaySound(UISoundManager.SoundType.Placement, InputManager.mousePosition.x);
        TileManager.SelectTile(newObject.GetComponent<MapObjectUpgrade>());
    }

    /// <summary>
    /// Links to the supplied content like the proximity version, but leaves the tile's ambience
    /// untouched.
    /// </summary>
    public static void PlaceManualAmbienceAtPosition(ContentItem item)
    {
        proposedPos = (Vector2)((object[])item.Content)[1];

        GameObject newObject = Instantiate(GameObjectReference.instance.mapBaseObject, GameObject.FindGameObjectWithTag("MapTileHolder").transform);
        newObject.transform.position = proposedPos;

        DrasavoMapTileUpgradeBase newTile = new DrasavoMapTileUpgradeBase(new DrasavoTilePresetContentLink(new ContentItem(item.FullFilePath, ((object[])item.Content)[0])), MapOptions.ObjectPlacementType.ContentLink, MapOptions.PlacementType.Single);
        newTile._brushType = MapOptions.PlacementType.Single;
        newTile._placementType = MapOptions.ObjectPlacementType.ContentLink;

        newObject.transform.position = proposedPos;
        newTile.TileInfo.SetPosition(newObject.transform.position);
        newTile.TileInfo.SetMapLevel(MapOptions.mapLevel);

        newObject.GetComponent<MapObjectUpgrade>().Initialize(newTile);
        MapActionManager.AddAction(new MapActionCreate(new MapObjectUpgrade[] { newObject.GetComponent<MapObjectUpgrade>() }));
        UISoundManager.PlaySound(UISoundManager.SoundType.Placement, InputManager.mousePosition.x);
        TileManager.SelectTile(newObject.GetComponent<MapObjectUpgrade>());
    }

    /// <summary>
    /// Places the encyclopedia tile as an ordinary object built from its tile meta, with the tile
    /// path taken from the item.
    /// </summary>
    static void PlaceEncyclopediaMapObjectAtPosition(ContentItem item)
    {
        proposedPos = (Vector2)((object[])item.Content)[1];
        ContentItem tile = new ContentItem(item.FullFilePath, ((object[])item.Content)[0]);

        GameObject newObject = Instantiate(GameObjectReference.instance.mapBaseObject, GameObject.FindGameObjectWithTag("MapTileHolder").transform);
        newObject.transform.position = proposedPos;

        DrasavoMapTileUpgradeBase newTile = new DrasavoMapTileUpgradeBase(new DrasavoTilePresetBase(tile.As<DrasavoTileMeta>()), MapOptions.ObjectPlacementType.Object, MapOptions.PlacementType.Single);

        newObject.transform.position = proposedPos;
        newTile._brushType = MapOptions.PlacementType.Single;
        newTile._placementType = MapOptions.ObjectPlacementType.Object;

        newTile.TileInfo.SetPosition(newObject.transform.position);
        newTile.TileInfo.SetMapLevel(MapOptions.mapLevel);
        newTile.TileInfo.SetTilePath(item.FilePath);

        newObject.GetComponent<MapObjectUpgrade>().Initialize(newTile);
        MapActionManager.AddAction(new MapActionCreate(new MapObjectUpgrade[] { newObject.GetComponent<MapObjectUpgrade>() }));
        UISoundManager.PlaySound(UISoundManager.SoundType.Placement, InputManager.mousePosition.x);
        TileManager.SelectTile(newObject.GetComponent<MapObjectUpgrade>());
    }

    /// <summary>
    /// Places the encyclopedia media as a content link instead of an object.
    /// </summary>
    static void PlaceEncyclopediaContentLinkAtPosition(ContentItem item)
    {
        proposedPos = (Vector2)((object[])item.Content)[1];
        ContentItem tile = new ContentItem(item.FullFilePath, ((object[])item.Content)[0]);

        GameObject newObject = Instantiate(GameObjectReference.instance.mapBaseObject, GameObject.FindGameObjectWithTag("MapTileHolder").transform);
        newObject.transform.position = proposedPos;

        DrasavoMapTileUpgradeBase newTile = new DrasavoMapTileUpgradeBase(new DrasavoTilePresetContentLink(tile), MapOptions.ObjectPlacementType.ContentLink, MapOptions.PlacementType.Single);

        newObject.transform.position = proposedPos;
        newTile._brushType = MapOptions.PlacementType.Single;
        newTile._placementType = MapOptions.ObjectPlacementType.ContentLink;

        newTile.TileInfo.SetPosition(newObject.transform.position);
        newTile.TileInfo.SetMapLevel(MapOptions.mapLevel);

        newObject.GetComponent<MapObjectUpgrade>().Initialize(newTile);
        MapActionManager.AddAction(new MapActionCreate(new MapObjectUpgrade[] { newObject.GetComponent<MapObjectUpgrade>() }));
        UISoundManager.PlaySound(UISoundManager.SoundType.Placement, InputManager.mousePosition.x);

        TileManager.SelectTile(newObject.GetComponent<MapObjectUpgrade>());
    }

    /// <summary>
    /// Terrain-layer choice for the next import; FileImportComplete reads it when placing the
    /// result.
    /// </summary>
    static bool importToTerrainLayer;

    /// <summary>
    /// Stores the click position, which FileImportComplete uses to place the imported file.
    /// </summary>
    static void ImportContentToPosition(ContentItem import)
    {
        proposedPos = import.As<Vector2>();
        ImportContentDirectly();
    }

    static void ImportContentDirectly()
    {
        Crosstales.FB.ExtensionFilter[] selectFilters = new Crosstales.FB.ExtensionFilter[] { new Crosstales.FB.ExtensionFilter("Map content", new string[] { "png", "jpg", "jpeg", "webp", "gif", "mp4", "m4v", "mov", "avi", "webm" }) };

        FilesManager.OpenMultiFileBrowser(ConfirmMapObjectImport, "Select a file to import", "", selectFilters);
    }

    public static void ImportPNGSequenceDirectly()
    {
        importToTerrainLayer = false;
        Crosstales.FB.ExtensionFilter[] selectFilters = new Crosstales.FB.ExtensionFilter[] { new Crosstales.FB.ExtensionFilter("Image files", new string[] { "png", "jpg", "webp" }) };

        FilesManager.OpenMultiFileBrowser(ConfirmPNGSequenceImport, "Select PNG Sequence files to import", "", selectFilters);
    }

    public static void ImportTokenDirectly()
    {
        importToTerrainLayer = false;
        Crosstales.FB.ExtensionFilter[] selectFilters = new Crosstales.FB.ExtensionFilter[] { new Crosstales.FB.ExtensionFilter("Map content", new string[] { "png", "jpg", "jpeg", "webp", "gif" }) };

        FilesManager.OpenMultiFileBrowser(ConfirmTokenImport, "Select a file to import", "", selectFilters);
    }

    public static void ImportUVTTDirectly()
    {
        importToTerrainLayer = true;
        Crosstales.FB.ExtensionFilter[] selectFilters = new Crosstales.FB.ExtensionFilter[] { new Crosstales.FB.ExtensionFilter("UVTT File", new string[] { "uvtt", "dd2vtt", "df2vtt" }) };

        FilesManager.OpenMultiFileBrowser(ConfirmUVTTImport, "Select a file to import", "", selectFilters);
    }

    /// <summary>
    /// Queued on ThreadDispatcher. Each chosen file is registered in filesToWaitFor and imported
    /// into Quick Import/&lt;map name&gt;/ under the media path. A zero proposedPos counts as unset
    /// and is replaced with the world point at the screen centre, so a click exactly at the world
    /// origin also lands at the screen centre.
    /// </summary>
    static void ConfirmMapObjectImport(string[] files)
    {
        ThreadDispatcher.AddTask(() =>
        {
            if (!ImportFileCheck(files)) { return; }

            List<FileImporter.FileImport> imports = new List<FileImporter.FileImport>();

            ContentItem map = CurrentMapMetaContent;
            foreach (string s in files)
            {
                FileImporter.FileImport i = new FileImporter.FileImport(s, Path.GetDirectoryName(s).Replace('\\', '/'), map, FilePathLocation.ReturnCartographerMediaPath() + "Quick Import/" + Utilities.AllowableFilenameString(CurrentMapMeta.Name) + "/");
                imports.Add(i);
                filesToWaitFor.Add(s);
            }

            if (proposedPos == Vector2.zero)
            {
                proposedPos = MapRaycast.ScreenToWorldPoint(new Vector2(Screen.width / 2, Screen.height / 2), CameraManagement.GetCamera(CameraManagement.Cameras.Main));
            }

            FileImporter.instance.ImportContent(imports);
        });
    }

    /// <summary>
    /// Runs directly, not through ThreadDispatcher, and places at the mouse position, replacing any
    /// stored position.
    /// </summary>
    public static void ConfirmDesktopMapObjectImport(string[] files)
    {
        if (!ImportFileCheck(files)) { return; }

        List<FileImporter.FileImport> imports = new List<FileImporter.FileImport>();

        ContentItem map = CurrentMapMetaContent;
        foreach (string s in files)
        {
            FileImporter.FileImport i = new FileImporter.FileImport(s, Path.GetDirectoryName(s).Replace('\\', '/'), map, FilePathLocation.ReturnCartographerMediaPath() + "Quick Import/" + Utilities.AllowableFilenameString(CurrentMapMeta.Name) + "/");
            imports.Add(i);
            filesToWaitFor.Add(s);
        }

        proposedPos = MapRaycast.ScreenToWorldPoint(InputManager.mousePosition, CameraManagement.GetCamera(CameraManagement.Cameras.Main));

        FileImporter.instance.ImportContent(imports);
    }

    /// <summary>
    /// Requires every full path to contain '_' and to share the text before its first '_'. For
    /// example "C:/x/Fire_01.png" and "C:/x/Fire_02.png" both give "C:/x/Fire" and pass. Because
    /// the whole path is split, an underscore in a folder name sets the prefix. Only the last file
    /// is registered, so placement waits for that one.
    /// </summary>
    static void ConfirmPNGSequenceImport(string[] files)
    {
        ThreadDispatcher.AddTask(() =>
        {
            if (!ImportFileCheck(files)) { return; }

            //Confirm naming
            bool proceed = true;
            string match = "";
            for (int i = 0; i < files.Length; i++)
            {
                if (files[i].IndexOf('_') == -1)
                {
                    proceed = false;
                    break;
                }
                else
                {
                    string thisFile = files[i].Split('_')[0];
                    if (string.IsNullOrEmpty(match))
                    {
                        match = thisFile;
                    }
                    else
                    {
                        if (thisFile != match) { proceed = false; break; }
                    }
                }
            }

            if (!proceed)
            {
                PromptManager.AlertPrompt("All files must match the PNG Sequence naming requirement:.\n[Name]_[Frame#].png");
                return;
            }

            List<FileImporter.FileImport> imports = new List<FileImporter.FileImport>();

            ContentItem map = CurrentMapMetaContent;
            foreach (string s in files)
            {
                FileImporter.FileImport i = new FileImporter.FileImport(s, Path.GetDirectoryName(s).Replace('\\', '/'), map, FilePathLocation.ReturnCartographerMediaPath() + "Quick Import/" + Utilities.AllowableFilenameString(CurrentMapMeta.Name) + "/", true);
                imports.Add(i);
            }

            filesToWaitFor.Add(files[files.Length - 1]);

            if (proposedPos == Vector2.zero)
            {
                proposedPos = MapRaycast.ScreenToWorldPoint(new Vector2(Screen.width / 2, Screen.height / 2), CameraManagement.GetCamera(CameraManagement.Cameras.Main));
            }

            FileImporter.instance.ImportContent(imports);
        });
    }

    /// <summary>
    /// Imports into the encyclopedia token folder and always places at the screen centre.
    /// FileImportComplete recognises that folder and turns the result into a token note.
    /// </summary>
    static void ConfirmTokenImport(string[] files)
    {
        ThreadDispatcher.AddTask(() =>
        {
            if (!ImportFileCheck(files)) { return; }

            List<FileImporter.FileImport> imports = new List<FileImporter.FileImport>();

            ContentItem map = CurrentMapMetaContent;
            foreach (string s in files)
            {
                FileImporter.FileImport i = new FileImporter.FileImport(s, Path.GetDirectoryName(s).Replace('\\', '/'), map, FilePathLocation.ReturnEncyclopediaTokenPath() + "Quick Import/" + Utilities.AllowableFilenameString(CurrentMapMeta.Name) + "/");

                imports.Add(i);
                filesToWaitFor.Add(s);
            }

            proposedPos = MapRaycast.ScreenToWorldPoint(new Vector2(Screen.width / 2, Screen.height / 2), CameraManagement.GetCamera(CameraManagement.Cameras.Main));

            FileImporter.instance.ImportContent(imports);
        });
    }
    /// <summary>
    /// UVTT-type files go through the same media import path as map content; terrain placement was
    /// already chosen by ImportUVTTDirectly.
    /// </summary>
    static void ConfirmUVTTImport(string[] files)
    {
        ThreadDispatcher.AddTask(() =>
        {
            if (!ImportFileCheck(files)) { return; }

            List<FileImporter.FileImport> imports = new List<FileImporter.FileImport>();

            ContentItem map = CurrentMapMetaContent;
            foreach (string s in files)
            {
                FileImporter.FileImport i = new FileImporter.FileImport(s, Path.GetDirectoryName(s).Replace('\\', '/'), map, FilePathLocation.ReturnCartographerMediaPath() + "Quick Import/" + Utilities.AllowableFilenameString(CurrentMapMeta.Name) + "/");

                imports.Add(i);
                filesToWaitFor.Add(s);
            }

            if (proposedPos == Vector2.zero)
            {
                proposedPos = MapRaycast.ScreenToWorldPoint(new Vector2(Screen.width / 2, Screen.height / 2), CameraManagement.GetCamera(CameraManagement.Cameras.Main));
            }

            FileImporter.instance.ImportContent(imports);
        });
    }

    /// <summary>
    /// Rejects a null or empty array, or one whose first entry is empty; the later entries are not
    /// checked.
    /// </summary>
    static bool ImportFileCheck(string[] files)
    {
        if (files == null) { return false; }
        if (files.Length == 0) { return false; }

        if (string.IsNullOrEmpty(files[0])) { return false; }

        return true;
    }

    /// <summary>
    /// Registers the file and completes it at once, treating it as already imported.
    /// </summary>
    public static void ImportFileDirectly(string file)
    {
        filesToWaitFor.Add(file);
        FileImportComplete(file, file);
    }

    /// <summary>
    /// Handles a finished import when its source is pending, or is empty. One pending entry is
    /// removed; if another copy of the same path is still pending, placement waits for that one.
    /// Files in the token folder become notes, group tiles are placed through PlaceMapTile, and
    /// anything else becomes a video or object tile at proposedPos, linked to the open map and
    /// saved. The stored position is reset once nothing is pending.
    /// </summary>
    static void FileImportComplete(string originalFile, string file)
    {
        if (filesToWaitFor.Contains(originalFile) || originalFile == "")
        {
            filesToWaitFor.Remove(originalFile);

            if (filesToWaitFor.Contains(originalFile)) { return; }

            if (file.Contains(FilePathLocation.ReturnEncyclopediaTokenPath()))
            {
                TokenImportComplete(file);
                return;
            }

            DrasavoTileMeta meta = DrasavoLibraryUpgrade.GetContentForFilepath(file, false).As<DrasavoTileMeta>();
            DrasavoMapTileUpgradeBase newTile;
            if (meta.TileCategory == DrasavoTileUpgrade.TileCategory.Video)
            {
                newTile = new DrasavoMapTileUpgradeBase(new DrasavoTilePresetVideo(meta), MapOptions.ObjectPlacementType.Video, MapOptions.PlacementType.Single);
            }
            else if (meta.TileCategory == DrasavoTileUpgrade.TileCategory.Group)
            {
                // Group tiles place their first variation and return early; the stored position is
                // still reset when nothing is pending.
                PlaceMapTile.instance.ForceGroupPlacement(meta.Variations[0] as DrasavoTilePresetGroup, proposedPos);
                UISoundManager.PlaySound(UISoundManager.SoundType.Placement, InputManager.mousePosition.x);
                CursorManager.SetCursor(CursorManager.CursorHovering.None);
                if (filesToWaitFor.Count == 0) { proposedPos = Vector2.zero; }
                return;
            }
            else
            {
                newTile = new DrasavoMapTileUpgradeBase(new DrasavoTilePresetBase(meta), MapOptions.ObjectPlacementType.Object, MapOptions.PlacementType.Single);
            }

            // The tile path is stored relative to the data path by removing that prefix.
            newTile.TileInfo.SetTilePath(file.Substring(FilePathLocation.dataPath.Length));
            newTile.TileInfo.Blocking.SetColliderMode(DrasavoTilePresetMask.ColliderMode.LineOfMovement);

            GameObject newObject = Instantiate(GameObjectReference.instance.mapBaseObject, GameObject.FindGameObjectWithTag("MapTileHolder").transform);
            newObject.transform.position = proposedPos;
            // Uses the terrain-layer choice made by the command that started this import.
            newTile.TileInfo.SetOnTerrainLayer(importToTerrainLayer);
            if (importToTerrainLayer) { newTile.TileInfo.Blocking.SetColliderMode(DrasavoTilePresetMask.ColliderMode.LineOfMovement); }

            newTile.TileInfo.SetPosition(newObject.transform.position);
            newTile.TileInfo.SetMapLevel(MapOptions.mapLevel);
            // Adds the open map's meta path to the imported tile meta's links, then writes the
            // meta back over the imported file.
            meta.AddLink(CurrentMapMetaContent.FilePath);
            FilesManager.SaveFile(meta, file);
            newObject.GetComponent<MapObjectUpgrade>().Initialize(newTile);
            MapActionManager.AddAction(new MapActionCreate(new MapObjectUpgrade[] { newObject.GetComponent<MapObjectUpgrade>() }));
            UISoundManager.PlaySound(UISoundManager.SoundType.Placement, InputManager.mousePosition.x);
            CursorManager.SetCursor(CursorManager.CursorHovering.None);
        }

        // Clearing the position lets the next import that has no click position fall back to the
        // screen centre.
        if (filesToWaitFor.Count == 0) { proposedPos = Vector2.zero; }
    }

    /// <summary>
    /// Makes a note named after the imported image, using the same _1, _2 suffixes when the name is
    /// taken. It has icon, size and vision fields with vision off and the image as its icon, and it
    /// is placed as a content link at the screen centre with default tint off.
    /// </summary>
    static void TokenImportComplete(string file)
    {
        string noteName = Path.GetFileNameWithoutExtension(file);
        string newNoteName = noteName;

        int i = 1;
        string mapName = Utilities.AllowableFilenameString(CurrentMap.Name);
        while (FilesManager.FileExists(FilePathLocation.ReturnNotesPath() + "Map Notes/" + (string.IsNullOrEmpty(CurrentMap.Name) ? "New Map" : mapName) + "/" + newNoteName + ".rwnote"))
        {
            newNoteName = noteName + "_" + i++;
        }

        DrasavoNoteUpgrade newNote = new DrasavoNoteUpgrade(newNoteName);
        DrasavoNoteUpgradeMeta meta = new DrasavoNoteUpgradeMeta(newNote);
        newNote.Fields.AddIconField(-1);
        newNote.Fields.AddSizeField(-1);
        newNote.Fields.AddVisionField(-1);
        newNote.Vision.SetVisionActivated(false);
        newNote.SetIcon(file.Substring(FilePathLocation.dataPath.Length));
        meta.SetIcon(file.Substring(FilePathLocation.dataPath.Length));
        FilesManager.SaveFile(newNote, FilePathLocation.ReturnNotesPath() + "Map Notes/" + (string.IsNullOrEmpty(CurrentMap.Name) ? "New Map" : mapName) + "/" + newNoteName + ".rwnote");
        FilesManager.SaveFile(meta, FilePathLocation.ReturnNotesPath() + "Map Notes/" + (string.IsNullOrEmpty(CurrentMap.Name) ? "New Map" : mapName) + "/" + newNoteName + ".rwmeta");

        GameObject newObject = Instantiate(GameObjectReference.instance.mapBaseObject, GameObject.FindGameObjectWithTag("MapTileHolder").transform);
        newObject.transform.position = MapRaycast.ScreenToWorldPoint(new Vector2(Screen.width / 2, Screen.height / 2), CameraManagement.GetCamera(CameraManagement.Cameras.Main));

        DrasavoMapTileUpgradeBase newTile = new DrasavoMapTileUpgradeBase(new DrasavoTilePresetContentLink(new ContentItem(FilePathLocation.ReturnNotesPath() + "Map Notes/" + (string.IsNullOrEmpty(CurrentMap.Name) ? "New Map" : mapName) + "/" + newNoteName + ".rwmeta", meta)), MapOptions.ObjectPlacementType.ContentLink, MapOptions.PlacementType.Single);

        newTile._brushType = MapOptions.PlacementType.Single;
        newTile._placementType = MapOptions.ObjectPlacementType.ContentLink;

        newTile.TileInfo.SetPosition(newObject.transform.position);
        newTile.TileInfo.SetMapLevel(MapOptions.mapLevel);
        ((DrasavoTilePresetContentLink)newTile.TileInfo).SetUseDefaultTint(false);

        newObject.GetComponent<MapObjectUpgrade>().Initialize(newTile);
        MapActionManager.AddAction(new MapActionCreate(new MapObjectUpgrade[] { newObject.GetComponent<MapObjectUpgrade>() }));
        UISoundManager.PlaySound(UISoundManager.SoundType.Placement, InputManager.mousePosition.x);
        ContentLinkManager.ProcessLink((FilePathLocation.ReturnNotesPath() + "Map Notes/" + (string.IsNullOrEmpty(CurrentMap.Name) ? "New Map" : mapName) + "/" + newNoteName + ".rwmeta").Substring(FilePathLocation.dataPath.Length));
    }

    public void AddMissingContent(MapObjectUpgrade obj)
    {
        missingContent.AddMissingContent(obj);
    }

    public void Undo()
    {
        MapActionManager.Undo();
    }

    public void Redo()
    {
        MapActionManager.Redo();
    }

    /// <summary>
    /// Creates a ping on the local canvas unless the mouse is over the player map camera, and a
    /// second one on the player display's canvas unless PlayerScreenNumber is -2. An unknown ping
    /// type creates neither.
    /// </summary>
    public static void PingMapDirectly(string pingType, Vector2 position)
    {
        GameObject ping = null;
        GameObject playerScreenPing = null;

        switch (pingType)
        {
            case "standard":
                if (CameraManagement.MouseOnCamera.name != "PlayerMapCamera")
                {
                    ping = Instantiate(Resources.Load("Prefabs/Scenario/MapPing/StandardPing"), position, Quaternion.identity, CanvasManager.PopunderCanvas) as GameObject;
                }

                if (DisplayManager.PlayerScreenNumber != -2)
                {
                    playerScreenPing = Instantiate(Resources.Load("Prefabs/Scenario/MapPing/StandardPing"), position, Quaternion.identity, CanvasManager.ExtendedCanvasForDisplay(DisplayManager.PlayerScreenNumber).popupCanvas.transform) as GameObject;
                }
                break;

            case "alert":
                if (CameraManagement.MouseOnCamera.name != "PlayerMapCamera")
                {
                    ping = Instantiate(Resources.Load("Prefabs/Scenario/MapPing/AlertPing"), position, Quaternion.identity, CanvasManager.PopunderCanvas) as GameObject;
                }

                if (DisplayManager.PlayerScreenNumber != -2)
                {
                    playerScreenPing = Instantiate(Resources.Load("Prefabs/Scenario/MapPing/AlertPing"), position, Quaternion.identity, CanvasManager.ExtendedCanvasForDisplay(DisplayManager.PlayerScreenNumber).popupCanvas.transform) as GameObject;
                }
                break;

            case "question":
                if (CameraManagement.MouseOnCamera.name != "PlayerMapCamera")
                {
                    ping = Instantiate(Resources.Load("Prefabs/Scenario/MapPing/QuestionPing"), position, Quaternion.identity, CanvasManager.PopunderCanvas) as GameObject;
                }

                if (DisplayManager.PlayerScreenNumber != -2)
                {
                    playerScreenPing = Instantiate(Resources.Load("Prefabs/Scenario/MapPing/QuestionPing"), position, Quaternion.identity, CanvasManager.ExtendedCanvasForDisplay(DisplayManager.PlayerScreenNumber).popupCanvas.transform) as GameObject;
                }
                break;
        }

        if (ping != null)
        {
            ping.GetComponent<MapPingObject>().Initialize(position);
        }

        if (playerScreenPing != null)
        {
            // The player-screen copy is initialised with the extra true flag, unlike the local
            // one.
            playerScreenPing.GetComponent<MapPingObject>().Initialize(position, true);
        }
    }

    /// <summary>
    /// Turns a placed object into a note link in place. A note named after the preset is saved with
    /// the tile's image as its icon, and a content-link preset copies the old preset's values. The
    /// object then swaps presets between unsubscribing and subscribing again, and is rebuilt.
    /// </summary>
    static void ConvertContentToNote(MapObjectUpgrade u)
    {
        Debug.Log("Converting to note: " + u + " -- " + u?.gameObject);
        string noteName = Path.GetFileNameWithoutExtension(u.MyTile.TileInfo.PresetName);
        string newNoteName = noteName;

        int i = 1;
        string mapName = Utilities.AllowableFilenameString(CurrentMap.Name);
        while (FilesManager.FileExists(FilePathLocation.ReturnNotesPath() + "Map Notes/" + (string.IsNullOrEmpty(CurrentMap.Name) ? "New Map" : mapName) + "/" + newNoteName + ".rwnote"))
        {
            newNoteName = noteName + "_" + i++;
        }

        DrasavoNoteUpgrade newNote = new DrasavoNoteUpgrade(newNoteName);
        DrasavoNoteUpgradeMeta meta = new DrasavoNoteUpgradeMeta(newNote);
        newNote.Fields.AddIconField(-1);
        newNote.SetIcon(u.MyTile.TileInfo.TilePath);
        meta.SetIcon(u.MyTile.TileInfo.TilePath);
        FilesManager.SaveFile(newNote, FilePathLocation.ReturnNotesPath() + "Map Notes/" + (string.IsNullOrEmpty(CurrentMap.Name) ? "New Map" : mapName) + "/" + newNoteName + ".rwnote");
        FilesManager.SaveFile(meta, FilePathLocation.ReturnNotesPath() + "Map Notes/" + (string.IsNullOrEmpty(CurrentMap.Name) ? "New Map" : mapName) + "/" + newNoteName + ".rwmeta");

        DrasavoTilePresetContentLink newTile = new DrasavoTilePresetContentLink(new ContentItem(FilePathLocation.ReturnNotesPath() + "Map Notes/" + (string.IsNullOrEmpty(CurrentMap.Name) ? "New Map" : mapName) + "/" + newNoteName + ".rwmeta", meta));
        newTile.CopyValuesFromOtherPreset(u.MyTile.TileInfo);
        u.PresetUnsubscribe();

        // The video flag carries over, so a converted video keeps playing as video.
        if (u.MyTile.TileInfo is DrasavoTilePresetVideo) { newTile.SetAsVideoFile(true); }

        u.MyTile.OverrideTileInfo(newTile);
        u.MyTile.UpdateObjPlacementType(MapOptions.ObjectPlacementType.ContentLink);
        u.PresetSubscribe();
        u.ForceRebuild();
        u.InitializeNoteContent();
        ContentLinkManager.ProcessLink((FilePathLocation.ReturnNotesPath() + "Map Notes/" + (string.IsNullOrEmpty(CurrentMap.Name) ? "New Map" : mapName) + "/" + newNoteName + ".rwmeta").Substring(FilePathLocation.dataPath.Length));
    }

    public static void AddListenerToMap(MapObjectUpgrade u)
    {
        // A listener already in the list is not added again, and the update flag is set only when
        // one is actually added.
        if (!listeners.Contains(u)) { listeners.Add(u); ListenerUpdateRequired(); }
    }

    public static void RemoveListenerFromMap(MapObjectUpgrade u)
    {
        // The update flag is set even when the object was not in the list.
        listeners.Remove(u);
        ListenerUpdateRequired();
    }

    public static List<MapObjectUpgrade> MapListeners
    {
        // Returns the live list, so callers see later adds and removes.
        get { return listeners; }
    }
}
