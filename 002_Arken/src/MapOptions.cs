/*
 * Holds the map editor's settings as static fields that any code can read. Each setting has a
 * static setter that updates its field, usually saves it through ConfigFileManager under a fixed
 * key, and raises a matching static event so that listeners can refresh. When the component wakes,
 * LoadSettings fills the fields from saved values or defaults and builds the overlay and icon
 * colour dictionaries. Start then selects level 0 and routes hotkey commands to the same setters.
 * Some setters write into other holders instead, such as the current map's drop-shadow properties,
 * MapPlacementOptions or the player camera.
 */
using System.Collections.Generic;
using UnityEngine;
using CustomisableWindows;
using Dropdown = CustomisableWindows.Dropdown;

/// <summary>
/// Only Awake, Start and ProcessCommand are instance members; everything else is static. A scene
/// needs this component for settings to be loaded, but the fields and setters are used without a
/// reference to it.
/// </summary>
public class MapOptions : MonoBehaviour
{
    /// <summary>
    /// Declared apart from the events region and raised by SetGridEnabled, including once at the
    /// very end of LoadSettings.
    /// </summary>
    public static event VoidEvent OnGridEnabledUpdated;
    /// <summary>
    /// LoadSettings does not read some initialised fields, such as gridTransparency and gridColour;
    /// these keep the values given here until a setter changes them. Fields that LoadSettings does
    /// read are overwritten during Awake with the saved value or the default passed there.
    /// </summary>
    public static float gridTransparency = 0.33f;
    public static Color gridColour = Color.black; 
    public static bool gridBehindObjects = false; //whether the grid is always rendered behind objects
    /// <summary>
    /// Loaded from the GridSnappingPoints key with default 4 and saved by SetGridSnapPoints; no
    /// range is enforced.
    /// </summary>
    public static int gridSnappingPoints = 4;
    /// <summary>
    /// Changed through SetPlayerViewLinked from hotkeys or ResetPlayerViewToOneInch; it is not
    /// saved, so every run starts with it false.
    /// </summary>
    public static bool playerFollowDM = false; 
    public static bool autosaveEnabled = true;
    public static bool autosaveAsSeparateFile = false;
    /// <summary>
    /// Changed through SetAutosaveTimer, which ignores values of zero or less, and loaded from
    /// AutosaveTimerOption with 5 as the default.
    /// </summary>
    public static int autosaveTimer = 5;
    public static bool invisibleWallsVisible = true;
    public static bool bookmarksVisible = false;
    public static bool locksVisible = false;
    public static bool darkenLowerLevel = true;
    public static bool hideLowerLevel = false;
    public static bool hideLevelShadows = false;
    public static float upperLevelShadowStregth = .15f; //the higher this is, the darker shadows are, so .15 is a bit transparent
    public static bool upperLevelTransparency = false;
    public static bool reverseLayerStack = false;
    public static bool presetEditMode = false;
    public static bool duplicateOffset = true;
    public static bool hiddenContentTransparent = false;
    /// <summary>
    /// 0 means free movement; ProcessCommand sets 1 for "Toggle X Movement Only" and 2 for "Toggle
    /// Y Movement Only". It is not saved, so it starts at 0.
    /// </summary>
    public static int lockPositionState = 0;

    /// <summary>
    /// Chosen by the "Grid marking" hotkeys, where the Dot member is reached by the command text
    /// "Grid marking: Dotted".
    /// </summary>
    public enum GridDisplay
    {
        Full,
        Half,
        Dot,
        None
    }

    public enum GridType
    {
        Square,
        Hex,
        Iso,
        HexPointyTop
    }

    /// <summary>
    /// The values imageQuality holds, 0 to 3.
    /// </summary>
    public enum ImageQuality
    {
        /// <summary>
        /// ImageQualityMultiplier turns these into factors: SuperLow 8, Low 4, Medium 2, High 1.
        /// </summary>
        SuperLow,
        Low,
        Medium,
        High
    }

    public enum MapModule
    {
        Encounter,
        Region,
        World
    }

    /// <summary>
    /// Members take consecutive values from None = 0 to Multi = 29, and Select is declared equal to
    /// None. So Select == None is true, and ToString on that value may return either name.
    /// Inserting a member in the middle shifts the number of every member after it.
    /// </summary>
    public enum ObjectPlacementType
    {
        None,
        Tile,
        Object,
        Line,
        Other,
        FoW,
        Barrier,
        Eraser,
        Export,
        Bookmark,
        Video,
        Animated,
        MultiLevel,
        Group,
        ContentLink,
        Replace,
        Ping,
        GridScale,
        Token,
        WEBM,
        Light,
        Eyedropper,
        ContentSelector,
        LayerSelection,
        Measurement,
        Text,
        ObjectSelection,
        // Undefined and Normal are older preset defaults, converted when a preset loads; Multi is
        // a toolbar button that opens several modes; Select is the idle mode, where clicks select.
        Undefined,
        Normal,
        Multi,
        Select = None
    }

    /// <summary>
    /// The current tool mode; write it through SetObjectPlacementType or ResetPlacement so the
    /// matching events fire. Its default 0 is None, which is also Select.
    /// </summary>
    public static ObjectPlacementType objectPlacementType;

    /// <summary>
    /// SetObjectPlacementType keeps this in step for Tile, Object, Line and None; any other value
    /// is set only through SetPlacementType.
    /// </summary>
    public enum PlacementType
    {
        None,
        Tile,
        Brush,
        Single,
        Line,
        Polygon,
        Circle
    }

    public static PlacementType placementType;

    /// <summary>
    /// Collider modes stored in TileBlockingProperties as ints: 0 traced polygon, 1 fine polygon,
    /// 2 box. A tangible object is clicked and blocked as its whole box.
    /// </summary>
    public static class ColliderMode
    {
        /// <summary>
        /// Equals the box mode, 2, from the list above.
        /// </summary>
        public const int Tangible = 2;
    }

    /// <summary>
    /// Each member is a separate bit (Tiles 1, Objects 2, Repeatables 4, Barriers 8), so one value
    /// can hold any combination; for example, Tiles | Barriers is 9.
    /// </summary>
    [System.Flags]
    public enum EraserOptions
    {
        None = 0,
        Tiles = 1 << 0,
        Objects = 1 << 1,
        Repeatables = 1 << 2,
        Barriers = 1 << 3,
    }
    /// <summary>
    /// Starts as None (0) and is neither loaded nor saved here; ChangeEraserOptions edits it.
    /// </summary>
    public static EraserOptions eraserOptions;

    public static bool gridEnabled;
    public static GridType gridType;
    public static GridDisplay gridDisplay;

    public static bool softBrush;

    /// <summary>
    /// Change it through SetMapLevel so that OnMapLevelChanged fires; no range is checked.
    /// </summary>
    public static int mapLevel;

    public static bool dynamicLightEnabled;
    public static bool dynamicLightAutoUpate;

    /// <summary>
    /// SetBGColor compares against this so that its event fires only on a real change.
    /// </summary>
    public static Color backgroundColor;

    public static bool snapByDefault; //whether content automatically snaps to grid. The "act like this" flag
    public static bool autoScroll; //when player presses next initiative should it auto scroll to next square

    //CUSTOM MOVE VALUE - UI
    public static float customMoveValue;

    public static float wasdMoveSpeed;

    /// <summary>
    /// Will this object snap to grid when moved?
    /// </summary>
    public static bool SnapToGrid
    {
        get
        {
            if (InputManager.CtrlHeld)
            {
                return !snapByDefault;
            }

            return snapByDefault;
        }
    }

    /// <summary>
    /// When set through SetViewTerrainOnly and SetViewObjectLayerOnly, at most one of these two
    /// flags is true; both may be false.
    /// </summary>
    public static bool onlyShowTerrain;
    public static bool onlyShowObjectLayer;

    //IMAGE QUALITY
    public static int imageQuality;
    public static int lightingQuality;
    public static float thumbnailPlacementThreshold;

    public static bool contentSelectionOverlaysAlwaysOn;
    public static bool contentFilenamesVisible;
    public static bool doubleClickActivatesContentLinks;
    public static bool doubleClickEndsPlacement;
    
    /// <summary>
    /// Returns a factor that halves with each step up in quality: 0 gives 8, 1 gives 4 and 2 gives
    /// 2. A value of 3, or any value outside 0 to 2, gives 1.
    /// </summary>
    public static int ImageQualityMultiplier
    {
        get
        {
            if (imageQuality == 2)
            {
                return 2;
            }
            if (imageQuality == 1)
            {
                return 4;
            }
            if (imageQuality == 0)
            {
                return 8;
            }
            return 1;
        }
    }

    public static float mapAmbienceVolume;

    public static int dropShadowDirection;
    /// <summary>
    /// SetRenderMode raises OnImageQualityChanged when this changes, so image-quality listeners
    /// also respond to render mode.
    /// </summary>
    public static int renderMode;

    /// <summary>
    /// These dictionaries are null until LoadSettings builds them in Awake, and the overlay and
    /// icon setters index into them, so calling those setters earlier throws. overlayColor also
    /// holds AmbienceAlt and BlockingAlt, which overlayState lacks.
    /// </summary>
    public static Dictionary<string, int> overlayState;
    public static Dictionary<string, Color> overlayColor;
    public static Dictionary<string, Color> mapIconDefaultColour;

    public static Color selectionBracketColor;
    public static Color subSelectionBracketColor;
    public static Color altTextColour;
    public static Color selectionBoxColor;

    /// <summary>
    /// Player view settings. Their setters save most of them, but playerMapFrozen and
    /// playerMapHidden are held only for the current run.
    /// </summary>
    public static Color playerMapColor;
    public static bool playerMapOverlayActive;
    public static string playerMapOverlayImg;
    public static float playerMapOverlayOpacity;
    public static bool playerMapOverlayVisibleForGM;
    public static bool playerMapOverlayVisibleWhenMapLoading;
    public static bool playerMapFilterEnabled;
    public static int playerMapFilter;
    public static float playerMapFilterStrength;
    public static bool playerMapFrozen;
    public static bool playerMapHidden;

    public static bool showContentWindowWhenSelecting;
    public static int noOfQuickMenuVisiblebyDefault;
    public static int middleMouseMode;

    public static bool fadeOutOnDelete;
    public static bool fadeInOnPlacement;
    public static bool lightsFadeWhenChanged;
    public static bool fadeOnUnhide;

    /// <summary>
    /// One colour per barrier kind; SetBarrierColour and GetBarrierColour map any name other than
    /// Wall, Door or Window to barrierColourOther.
    /// </summary>
    public static Color barrierColourWall;
    public static Color barrierColourDoor;
    public static Color barrierColourWindow;
    public static Color barrierColourOther;

    #region Events

    public static event VoidEvent OnGridTypeUpdated;
    public static event VoidEvent OnGridDisplayUpdated;
    public static event VoidEvent OnGridColourUpdated;

    public static event VoidEvent OnPlacementTypeChanged;
    public static event VoidEvent OnPlacementTypeChangedUI;

    public static event VoidEvent OnObjectPlacementTypeChanged;
    public static event VoidEvent OnObjectPlacementTypeChangedUI;

    public static event IntEvent OnMapLevelChanged;
    public static event VoidEvent OnGridTransparencyChanged;
    public static event VoidEvent OnLockVisibilityChanged;
    public static event FloatEvent OnObjectTransparencyChanged;
    public static event VoidEvent OnLowerLevelDarkenChanged;
    public static event VoidEvent OnHideLowerLevelChanged;
    public static event VoidEvent OnHideLevelShadowsChanged;
    public static event VoidEvent OnUpperLevelVisibleChanged;
    public static event VoidEvent OnAutosaveTimerChanged;
    public static event VoidEvent OnAutosaveEnabledChanged;
    public static event BoolEvent OnMinimapMinimisedChanged;
    public static event BoolEvent OnDynamicLightEnabled;
    public static event BoolEvent OnDynamicLightAutoUpdateEnabled;
    public static event ColorEvent OnBGColorChanged;
    public static event VoidEvent OnUpdateDynamicLighting;
    public static event BoolEvent OnGridLayerChanged;
    public static event FloatEvent OnPaletteToolSizeChanged;
    
    public static event VoidEvent OnImageQualityChanged;
    public static event VoidEvent OnOnlyShowTerrainChanged;
    public static event VoidEvent OnShowBarriersChanged;
    public static event VoidEvent OnPlayerGMViewLinkChanged;
    public static event VoidEvent OnContentSelectionOverlayChanged;
    public static event VoidEvent OnContentShowFilenameChanged;
    public static event VoidEvent OnMapAmbienceVolumeChanged;
    public static event StringIntEvent OnOverlaySettingsChanged;
    public static event StringColorEvent OnOverlayColorChanged;
    public static event VoidEvent OnResetCartographerWindowPositions;
    public static event VoidEvent OnDropShadowDirectionChanged;
    public static event ColorEvent OnSelectionBoxColorChanged;
    public static event IntEvent OnLockPositionStateChanged;
    public static event BoolEvent OnBookmarksVisibleChanged;
    public static event BoolEvent OnPlayerViewBoxVisible;

    public static event VoidEvent OnPlayerSplashChanged;
    public static event FloatEvent OnPlayerSplashOpacityChanged;
    public static event BoolEvent OnPlayerSplashActiveChanged;
    public static event BoolEvent OnPlayerSplashActiveForGMChanged;
    public static event ColorEvent OnPlayerBorderColourChanged;

    public static event BoolEvent OnPlayerFilterEnabledChanged;
    public static event IntEvent OnPlayerFilterChanged;
    public static event FloatEvent OnPlayerFilterStrengthChanged;

    public static event BoolEvent OnPlayerCameraFrozen;
    public static event BoolEvent OnPlayerCameraHidden;

    public static event VoidEvent OnHiddenContentTransparentChanged;

    public static event VoidEvent OnBarrierColourChanged;

    public static event StringEvent OnMapBGTextureChanged;
    #endregion

    /// <summary>
    /// Loading happens here rather than in Start so that the fields hold saved values before Start
    /// methods run. The setters called during the load raise events, which reach only handlers
    /// already subscribed at that point.
    /// </summary>
    private void Awake()
    {
        LoadSettings();
    }

    /// <summary>
    /// This runs after Awake, so SetMapLevel(0) broadcasts level 0 with the loaded level-display
    /// options already in place. The subscription is made on the instance, so InputManager calls
    /// ProcessCommand with each command name.
    /// </summary>
    private void Start()
    {
        SetMapLevel(0);
        softBrush = false;
        InputManager.OnHotkeyPressed += ProcessCommand;
    }

    /// <summary>
    /// Commands are matched by exact string; any other text, including one that differs only in
    /// case, falls through and does nothing. For the toggles, "Toggle X Movement Only" returns to 0
    /// when the state is already 1 and otherwise goes to 1, so moving from Y-only to X-only takes
    /// one press.
    /// </summary>
    void ProcessCommand(string command)
    {
        switch (command)
        {
            case "Grid shape: Square":
                SetGridType(GridType.Square);
                break;
            case "Grid shape: Hex":
                SetGridType(GridType.Hex);
                break;
            case "Grid shape: HexPointyTop":
                SetGridType(GridType.HexPointyTop);
                break;
            case "Grid shape: Iso":
                SetGridType(GridType.Iso);
                break;
            case "Grid marking: Full":
                SetGridDisplay(GridDisplay.Full);
                break;
            case "Grid marking: Half":
                SetGridDisplay(GridDisplay.Half);
                break;
            case "Grid marking: Dotted":
                SetGridDisplay(GridDisplay.Dot);
                break;
            case "Grid marking: None":
                SetGridDisplay(GridDisplay.None);
                break;
            case "Link player view to GM":
                SetPlayerViewLinked(true);
                break;
            case "Unlink player view to GM":
                SetPlayerViewLinked(false);
                break;
            case "Reset player view to one inch size":
                ResetPlayerViewToOneInch();
                break;
            case "Toggle X Movement Only":
                if (lockPositionState == 1)
                    SetLockPositionState(0);
                else
                    SetLockPositionState(1);
                break;
            case "Toggle Y Movement Only":
                if (lockPositionState == 2)
                    SetLockPositionState(0);
                else
                    SetLockPositionState(2);
                break;
        }
    }

    /// <summary>
    /// The value is not saved, and the event fires even when the value is unchanged; LoadSettings
    /// sets it to true on every load.
    /// </summary>
    public static void SetGridEnabled(bool val)
    {
        gridEnabled = val;
        OnGridEnabledUpdated?.Invoke();
    }

    /// <summary>
    /// Like SetGridDisplay and SetGridColour below, this setter stores the value without saving it
    /// and raises its event on every call, even when the value is the same.
    /// </summary>
    public static void SetGridType(GridType type)
    {
        gridType = type;
        OnGridTypeUpdated?.Invoke();
    }

    public static void SetGridDisplay(GridDisplay display)
    {
        gridDisplay = display;
        OnGridDisplayUpdated?.Invoke();
    }

    public static void SetGridColour(Color color)
    {
        gridColour = color;
        OnGridColourUpdated?.Invoke();
    }

    /// <summary>
    /// Saves the value but raises no event, so code that read the old count keeps it until it reads
    /// the field again.
    /// </summary>
    public static void SetGridSnapPoints(int val)
    {
        gridSnappingPoints = val;
        ConfigFileManager.SetConfigVariable("GridSnappingPoints", gridSnappingPoints);
    }

    /// <summary>
    /// Clears both modes but raises only the UI events, so handlers on OnPlacementTypeChanged and
    /// OnObjectPlacementTypeChanged are not told.
    /// </summary>
    public static void ResetPlacement()
    {
        placementType = MapOptions.PlacementType.None;
        objectPlacementType = MapOptions.ObjectPlacementType.None;
        OnPlacementTypeChangedUI?.Invoke();
        OnObjectPlacementTypeChangedUI?.Invoke();
    }

    /// <summary>
    /// The UI event always fires, but OnPlacementTypeChanged fires only when fireEvent is true.
    /// SetObjectPlacementType never passes true, so a mode change made through it reaches only UI
    /// listeners of the placement type.
    /// </summary>
    public static void SetPlacementType(PlacementType type, bool fireEvent = false, bool overridePosition = true)
    {
        placementType = type;
        if (fireEvent)
            OnPlacementTypeChanged?.Invoke();
        OnPlacementTypeChangedUI?.Invoke();
    }

    /// <summary>
    /// Stores the mode first, then mirrors four modes into placementType: Tile to Tile, Object to
    /// Single, Line to Line, and None (the same value as Select) to None. Every other mode leaves
    /// placementType as it was, so switching from Tile to Eraser keeps placementType at Tile.
    /// OnObjectPlacementTypeChanged fires unless fireEvent is false, and its UI event fires last,
    /// after the nested placement-type UI event.
    /// </summary>
    public static void SetObjectPlacementType(ObjectPlacementType type = ObjectPlacementType.None, bool fireEvent = true, bool overridePosition = true)
    {
        Debug.Log("Setting placement mode: " + type.ToString());
        objectPlacementType = type;
        switch (type)
        {
            case ObjectPlacementType.Tile:
                SetPlacementType(PlacementType.Tile);
                break;
            case ObjectPlacementType.Object:
                SetPlacementType(PlacementType.Single);
                break;
            case ObjectPlacementType.Line:
                SetPlacementType(PlacementType.Line);
                break;
            case ObjectPlacementType.None:
                SetPlacementType(PlacementType.None);
                break;
        }
        if (fireEvent)
            OnObjectPlacementTypeChanged?.Invoke();
        OnObjectPlacementTypeChangedUI?.Invoke();
    }

    /// <summary>
    /// True for the nine modes listed and false for all others, including Eraser, Token, Text,
    /// Bookmark and WEBM. Any new mode meant to count must be added to this list.
    /// </summary>
    public static bool ObjectPlacementTypeIsPlacement
    {
        get
        {
            return 
                objectPlacementType == ObjectPlacementType.Animated ||
                objectPlacementType == ObjectPlacementType.Group ||
                objectPlacementType == ObjectPlacementType.Object ||
                objectPlacementType == ObjectPlacementType.Line ||
                objectPlacementType == ObjectPlacementType.Tile ||
                objectPlacementType == ObjectPlacementType.Video ||
                objectPlacementType == ObjectPlacementType.Replace ||
                objectPlacementType == ObjectPlacementType.Light ||
                objectPlacementType == ObjectPlacementType.ContentLink;
        }
    }

    /// <summary>
    /// The link is not saved, and the event fires on every call.
    /// </summary>
    public static void SetPlayerViewLinked(bool val)
    {
        playerFollowDM = val;
        OnPlayerGMViewLinkChanged?.Invoke();
    }
    /// <summary>
    /// When the view is linked, it is first unlinked through the setter so that
    /// OnPlayerGMViewLinkChanged fires, and then the player camera's orthographic size is set to
    /// DisplayManager.playerMapSetSize. When the view is already unlinked, only the size is set.
    /// </summary>
    public static void ResetPlayerViewToOneInch()
    {
        if (playerFollowDM)
        {
            SetPlayerViewLinked(false);
        }

        CameraManagement.GetCamera(CameraManagement.Cameras.Player).orthographicSize = DisplayManager.playerMapSetSize;
    }
    /// <summary>
    /// The value is not saved here, and no range is checked.
    /// </summary>
    public static void SetGridTransparency(float value)
    {
        gridTransparency = value;
        OnGridTransparencyChanged?.Invoke();
    }

    /// <summary>
    /// A plain store with no event; Start sets the flag back to false on every run.
    /// </summary>
    public static void SetSoftBrush(bool soft)
    {
        softBrush = soft;
    }

    /// <summary>
    /// Raises OnMapLevelChanged even when the level is unchanged. The level-display setters below
    /// rely on this to make level listeners redraw with new options.
    /// </summary>
    public static void SetMapLevel(int level)
    {
        Debug.Log("Setting map level: " + level);
        mapLevel = level;
        OnMapLevelChanged?.Invoke(mapLevel);
    }

    /// <summary>
    /// Flips the flag without saving it or raising an event.
    /// </summary>
    public static void ToggleLockVisibility()
    {
        locksVisible = !locksVisible;
    }

    /// <summary>
    /// Sets or clears the bits in option. Starting from Tiles | Barriers (9), enabling Objects
    /// gives 11 and disabling Tiles gives 8. HasFlag is true only when every bit of option is set.
    /// So for Tiles | Objects with only Tiles set, enabling ORs in both bits, while disabling
    /// leaves both bits untouched. None (0) changes nothing either way.
    /// </summary>
    public static void ChangeEraserOptions(EraserOptions option, bool enabled)
    {
        //add option
        if (enabled)
        {
            if (!eraserOptions.HasFlag(option))
            {
                eraserOptions |= option;
            }
        }
        //remove option
        else
        {
            if (eraserOptions.HasFlag(option))
            {
                eraserOptions &= ~option;
            }
        }
    }

    /// <summary>
    /// Saves the value and raises its own event first, then re-sends the current level through
    /// SetMapLevel so that level listeners redraw. SetDisableLevelShadows, SetUpperLevelVisible and
    /// SetHideLowerLevel follow the same order.
    /// </summary>
    public static void SetDarkenLowerLevels(bool value)
    {
        darkenLowerLevel = value;

        ConfigFileManager.SetConfigVariable("DarkenLowerLevelOption", value);

        OnLowerLevelDarkenChanged?.Invoke();
        SetMapLevel(mapLevel);
    }

    public static void SetDisableLevelShadows(bool value)
    {
        hideLevelShadows = value;

        ConfigFileManager.SetConfigVariable("HideLevelShadowsOption", value);

        OnHideLevelShadowsChanged?.Invoke();
        SetMapLevel(mapLevel);
    }

    public static void SetUpperLevelVisible(bool value)
    {
        upperLevelTransparency = value;

        ConfigFileManager.SetConfigVariable("ShowUpperLevelOption", value);

        OnUpperLevelVisibleChanged?.Invoke();
        SetMapLevel(mapLevel);
    }

    /// <summary>
    /// Invokes OnMapLevelChanged directly with the current level, so level listeners redraw with
    /// the new strength without the log line that SetMapLevel writes.
    /// </summary>
    public static void SetUpperLevelShadowStrength(float value)
    {
        upperLevelShadowStregth = value;
        ConfigFileManager.SetConfigVariable("UpperLevelShadowStrength", value);
        OnMapLevelChanged?.Invoke(mapLevel);
    }

    public static void SetHideLowerLevel(bool value)
    {
        hideLowerLevel = value;

        ConfigFileManager.SetConfigVariable("HideLowerLevelOption", value);

        OnHideLowerLevelChanged?.Invoke();
        SetMapLevel(mapLevel);
    }

    /// <summary>
    /// Saves the value but raises no event.
    /// </summary>
    public static void SetReverseLayerStack(bool value)
    {
        reverseLayerStack = value;
        ConfigFileManager.SetConfigVariable("ReverseLayerStack", value);

    }

    /// <summary>
    /// The field invisibleWallsVisible is saved under the BarriersVisible key, the same key
    /// LoadSettings reads.
    /// </summary>
    public static void SetBarriersVisible(bool value)
    {
        invisibleWallsVisible = value;
        ConfigFileManager.SetConfigVariable("BarriersVisible", value);

        OnShowBarriersChanged?.Invoke();
    }

    /// <summary>
    /// Saves the flag and passes it to listeners. UpdateDynamicLights below is a separate refresh
    /// request that carries no value.
    /// </summary>
    public static void SetDynamicLightsEnabled(bool value)
    {
        Debug.Log("Setting dynamic lights enabled: " + value);
        dynamicLightEnabled = value;
        ConfigFileManager.SetConfigVariable("DynamicLightEnabled", value);


        OnDynamicLightEnabled?.Invoke(value);
    }

    public static void SetDynamicLightsAutoUpdate(bool value)
    {
        dynamicLightAutoUpate = value;
        ConfigFileManager.SetConfigVariable("DynamicLightAutoUpdate", value);

        OnDynamicLightAutoUpdateEnabled?.Invoke(value);
    }

    /// <summary>
    /// Stores nothing; it only asks OnUpdateDynamicLighting listeners to refresh.
    /// </summary>
    public static void UpdateDynamicLights()
    {
        OnUpdateDynamicLighting?.Invoke();
    }

    /// <summary>
    /// Keeps the previous colour so that OnBGColorChanged fires only on a change; setting the same
    /// colour twice notifies once. The colour is not saved to config.
    /// </summary>
    public static void SetBGColor(Color value)
    {

        var last = backgroundColor;
        backgroundColor = value;
        if (backgroundColor != last)
            OnBGColorChanged?.Invoke(value);
    }

    /// <summary>
    /// Adds one handler to all four level-display events; undo it with
    /// UnSubscribeFromMapOptionsEvents and the same delegate. Subscribing twice adds the handler
    /// twice, so it would run twice per change.
    /// </summary>
    public static void SubscribeToMapOptionsEvents(VoidEvent function)
    {
        OnHideLevelShadowsChanged += function;
        OnHideLowerLevelChanged += function;
        OnLowerLevelDarkenChanged += function;
        OnUpperLevelVisibleChanged += function;
    }

    public static void UnSubscribeFromMapOptionsEvents(VoidEvent function)
    {
        OnHideLevelShadowsChanged -= function;
        OnHideLowerLevelChanged -= function;
        OnLowerLevelDarkenChanged -= function;
        OnUpperLevelVisibleChanged -= function;
    }

    /// <summary>
    /// Values of zero or less are dropped without a save or an event. For example, passing 0 after
    /// 5 leaves the timer at 5.
    /// </summary>
    public static void SetAutosaveTimer(int value)
    {
        if (value > 0)
        {
            autosaveTimer = value;
            ConfigFileManager.SetConfigVariable("AutosaveTimerOption", value);

            OnAutosaveTimerChanged?.Invoke();
        }
    }

    public static void SetAutosaveEnabled(bool value)
    {
        autosaveEnabled = value;

        ConfigFileManager.SetConfigVariable("AutosaveEnabledOption", value);

        OnAutosaveEnabledChanged?.Invoke();
    }

    public static void SetGridBehindObjects(bool value)
    {
        gridBehindObjects = value;

        ConfigFileManager.SetConfigVariable("GridBehindObjects", value);

        OnGridLayerChanged?.Invoke(value);
    }

    /// <summary>
    /// Saves the value but raises no event; SnapToGrid picks up the new default on its next read.
    /// </summary>
    public static void SetSnapToGridByDefault(bool value)
    {
        snapByDefault = value;

        ConfigFileManager.SetConfigVariable("SnapToGrid", value);
    }

    public static void SetAutoScroll(bool value)
    {
        autoScroll = value;

        ConfigFileManager.SetConfigVariable("AutoScrollEncounter", value);
    }

    public static void SetCustomMoveValue(float value)
    {
        customMoveValue = value;
        ConfigFileManager.SetConfigVariable("CartCustomMoveValue", value);
    }

    public static void SetWASDMoveValue(float value)
    {
        wasdMoveSpeed = value;
        ConfigFileManager.SetConfigVariable("WASDMoveSpeed", value);
    }

    /// <summary>
    /// Always saves the value, but raises OnImageQualityChanged only when it differs from the old
    /// one. Values outside 0 to 3 are stored as given, and ImageQualityMultiplier treats them like
    /// 3.
    /// </summary>
    public static void SetImageQuality(int value)
    {
        int old = imageQuality;
        imageQuality = value;
        ConfigFileManager.SetConfigVariable("ImageQuality", value);
        if (old != imageQuality)
            OnImageQualityChanged?.Invoke();
    }

    /// <summary>
    /// Uses the same change check as SetImageQuality, but instead of raising an event it calls
    /// MapManagerUpgrade.MapChanged for the current level.
    /// </summary>
    public static void SetLightingQuality(int value)
    {
        int old = lightingQuality;
        lightingQuality = value;
        ConfigFileManager.SetConfigVariable("LightingQuality", value);
        if (old != lightingQuality)
            MapManagerUpgrade.MapChanged(Vector2.zero, 0, mapLevel);
    }

    public static void SetThumbnailPlacementThreshold(float value)
    {
        thumbnailPlacementThreshold = value;
        ConfigFileManager.SetConfigVariable("ThumbnailPlacementThreshold", thumbnailPlacementThreshold);
    }
    /// <summary>
    /// Turning this on forces onlyShowObjectLayer off, while turning it off leaves the other flag
    /// alone. This and SetViewObjectLayerOnly raise the same event, so its handlers need to read
    /// both flags. Neither flag is saved.
    /// </summary>
    public static void SetViewTerrainOnly(bool value)
    {
        onlyShowTerrain = value;
        if (onlyShowTerrain)
            onlyShowObjectLayer = false;
        OnOnlyShowTerrainChanged?.Invoke();
    }

    public static void SetViewObjectLayerOnly(bool value)
    {
        onlyShowObjectLayer = value;
        if (onlyShowObjectLayer)
            onlyShowTerrain = false;
        OnOnlyShowTerrainChanged?.Invoke();
    }

    /// <summary>
    /// Stores value times 2.56 both in config and in MapPlacementOptions.lineWidth, so 0.5 becomes
    /// 1.28. LoadSettings reads the saved number straight back into lineWidth, so what is stored is
    /// already the scaled value.
    /// </summary>
    public static void SetDefaultLineWidth(float value)
    {
        ConfigFileManager.SetConfigVariable("DefaultLinePlacementWidth", value*2.56f);
        MapPlacementOptions.lineWidth = value*2.56f;
    }

    public static void SetUseDefaultLineWidth(bool value)
    {
        ConfigFileManager.SetConfigVariable("UseDefaultLineWidth", value);
        MapPlacementOptions.useDefaultLineWidth = value;
    }

    /// <summary>
    /// The indexer adds an unknown name as a new entry instead of throwing. The config key is the
    /// name plus "OverlayState", so "Light" saves to LightOverlayState. Only names that
    /// LoadSettings adds are read back on the next start.
    /// </summary>
    public static void SetOverlaySetting(string overlay, int value)
    {
        overlayState[overlay] = value;
        ConfigFileManager.SetConfigVariable(overlay + "OverlayState", value);
        OnOverlaySettingsChanged?.Invoke(overlay, value);
    }

    /// <summary>
    /// Works like SetOverlaySetting, with the key built from the name plus "OverlayColor".
    /// </summary>
    public static void SetOverlayColour(string overlay, Color value)
    {
        overlayColor[overlay] = value;
        ConfigFileManager.SetConfigVariable(overlay + "OverlayColor", value);
        OnOverlayColorChanged?.Invoke(overlay, value);
    }

    /// <summary>
    /// Raises no event; the key is the icon name plus "IconColour".
    /// </summary>
    public static void SetDefaultIconColour(string icon, Color value)
    {
        mapIconDefaultColour[icon] = value;
        ConfigFileManager.SetConfigVariable(icon + "IconColour", value);
    }

    public static void SetContentSelectionOverlayOn(bool val)
    {
        contentSelectionOverlaysAlwaysOn = val;
        ConfigFileManager.SetConfigVariable("ContentSelectionOverlaysOn", val);
        OnContentSelectionOverlayChanged?.Invoke();
    }

    public static void SetContentFilenamesVisible(bool val)
    {
        contentFilenamesVisible = val;
        ConfigFileManager.SetConfigVariable("ContentFilenamesVisible", val);
        OnContentShowFilenameChanged?.Invoke();
    }

    public static void SetSelectionBracketColour(Color c)
    {
        selectionBracketColor = c;
        ConfigFileManager.SetConfigVariable("SelectionBracketColor", c);
    }

    public static void SetSubSelectionBracketColour(Color c)
    {
        subSelectionBracketColor = c;
        ConfigFileManager.SetConfigVariable("SubSelectionBracketColor", c);
    }

    public static void SetDoubleClickActivatesContentLinks(bool val)
    {
        doubleClickActivatesContentLinks = val;
        ConfigFileManager.SetConfigVariable("DoubleClickActivatesContentLinks", val);
    }

    public static void SetDoubleClickEndsPlacement(bool val)
    {
        doubleClickEndsPlacement = val;
        ConfigFileManager.SetConfigVariable("DoubleClickEndsPlacement", val);
    }

    public static void SetDuplicateOffset(bool val)
    {
        duplicateOffset = val;
        ConfigFileManager.SetConfigVariable("DuplicateOffset", val);
    }

    public static void SetAltTextColour(Color c)
    {
        altTextColour = c;
        ConfigFileManager.SetConfigVariable("AltTextColour", c);
    }

    /// <summary>
    /// Declared next to its setter rather than with the other fields; loaded from PingSize with
    /// default 1.
    /// </summary>
    public static float pingSize;
    public static void SetPingSize(float val)
    {
        pingSize = val;
        ConfigFileManager.SetConfigVariable("PingSize", val);
    }

    public static void SetMapAmbienceVolume(float val)
    {
        mapAmbienceVolume = val;
        ConfigFileManager.SetConfigVariable("MapAmbienceVolume", val);
        OnMapAmbienceVolumeChanged?.Invoke();
    }

    /// <summary>
    /// Deletes the four saved window-size keys, whose strings must match the keys used to save
    /// them, including the space in "Asset Browser". The event is raised after the keys are gone.
    /// </summary>
    public static void ResetCartographerWindowPositions()
    {
        ConfigFileManager.DeleteVariable("Asset BrowserWindowSizeX");
        ConfigFileManager.DeleteVariable("Asset BrowserWindowSizeY");
        ConfigFileManager.DeleteVariable("CartographerContentSelectionWindowSizeX");
        ConfigFileManager.DeleteVariable("CartographerContentSelectionWindowSizeY");
        OnResetCartographerWindowPositions?.Invoke();
    }

    /// <summary>
    /// Writes to the current map's drop-shadow properties rather than to config, so the setting
    /// belongs to that map and needs MapManagerUpgrade.CurrentMap to be set. Instead of raising an
    /// event, it updates each item in AllContentDirectly itself.
    /// </summary>
    public static void SetDropShadowsEnabled(bool val)
    {
        MapManagerUpgrade.CurrentMap.DropShadowProperties.SetDropShadowEnabled(val);
        foreach(DrasavoMapTileUpgradeBase a in MapManagerUpgrade.CurrentMap.AllContentDirectly)
        {
            a.TileInfo.UpdateDropshadow();
        }
    }

    /// <summary>
    /// The drop-shadow setters from here down write to the current map and then call
    /// DropShadowUpdated. That call raises OnDropShadowDirectionChanged whichever property changed,
    /// including distance, size, strength and the sun options.
    /// </summary>
    public static void SetDropShadowDirection(int val)
    {
        MapManagerUpgrade.CurrentMap.DropShadowProperties.SetDropShadowDirection(val);
        DropShadowUpdated();
    }

    public static void SetDropShadowDistance(float val)
    {
        MapManagerUpgrade.CurrentMap.DropShadowProperties.SetDropShadowDistance(val);
        DropShadowUpdated();
    }

    public static void SetDropShadowSize(float val)
    {
        MapManagerUpgrade.CurrentMap.DropShadowProperties.SetDropShadowSize(val);
        DropShadowUpdated();
    }

    public static void SetDropShadowStrength(float val)
    {
        MapManagerUpgrade.CurrentMap.DropShadowProperties.SetDropShadowStrength(val);
        DropShadowUpdated();
    }

    public static void SetDropShadowFollowsSun(bool val)
    {
        MapManagerUpgrade.CurrentMap.DropShadowProperties.SetDropShadowFollowsSun(val);
        DropShadowUpdated();
    }

    public static void SetDropShadowFollowsSunNorthernHemisphere(bool val)
    {
        MapManagerUpgrade.CurrentMap.DropShadowProperties.SetDropShadowFollowsSunNorthernHemisphere(val);
        DropShadowUpdated();
    }

    public static void DropShadowUpdated()
    {
        OnDropShadowDirectionChanged?.Invoke();
    }

    /// <summary>
    /// Stores nothing; it only passes the flag to listeners.
    /// </summary>
    public static void SetPlayerViewBoxVisible(bool val)
    {
        OnPlayerViewBoxVisible?.Invoke(val);
    }

    public static void SetPlayerMapBorderColour(Color c)
    {
        playerMapColor = c;
        ConfigFileManager.SetConfigVariable("PlayerMapBorderColour", c);
        OnPlayerBorderColourChanged?.Invoke(playerMapColor);
    }


    /// <summary>
    /// LoadSettings also calls this setter, so at load the value is written back and the event is
    /// raised.
    /// </summary>
    public static void SetPlayerScreenOverlayActive(bool val)
    {
        playerMapOverlayActive = val;
        ConfigFileManager.SetConfigVariable("PlayerOverlayActive", val);
        OnPlayerSplashActiveChanged?.Invoke(val);
    }

    /// <summary>
    /// Saves the path, then signals through TriggerPlayerOverlayImageChanged, which can also be
    /// called alone to resend the signal without changing the path.
    /// </summary>
    public static void SetPlayerMapOverlayImage(string val)
    {
        playerMapOverlayImg = val;
        ConfigFileManager.SetConfigVariable("PlayerMapSplashImagePath", val);
        TriggerPlayerOverlayImageChanged();
    }

    public static void TriggerPlayerOverlayImageChanged()
    {
        OnPlayerSplashChanged?.Invoke();
    }

    public static void SetPlayerMapOverlayOpacity(float val)
    {
        playerMapOverlayOpacity = val;
        ConfigFileManager.SetConfigVariable("PlayerMapSplashOpacity", val);
        OnPlayerSplashOpacityChanged?.Invoke(playerMapOverlayOpacity);
    }

    public static void SetPlayerMapOverlayVisibleForGM(bool val)
    {
        playerMapOverlayVisibleForGM = val;
        ConfigFileManager.SetConfigVariable("PlayerMapSplashVisibleForGM", val);
        OnPlayerSplashActiveForGMChanged?.Invoke(playerMapOverlayVisibleForGM);
    }

    public static void SetPlayerMapOverlayVisibleWhenMapLoading(bool val)
    {
        playerMapOverlayVisibleWhenMapLoading = val;
        ConfigFileManager.SetConfigVariable("PlayerMapSplashVisibleWhenMapLoading", val);
    }

    public static void SetPlayerMapFilterEnabled(bool val)
    {
        playerMapFilterEnabled = val;
        ConfigFileManager.SetConfigVariable("PlayerMapFilterEnabled", val);
        OnPlayerFilterEnabledChanged?.Invoke(val);
    }

    public static void SetPlayerMapFilter(int val)
    {
        playerMapFilter = val;
        ConfigFileManager.SetConfigVariable("PlayerMapFilter", val);
        OnPlayerFilterChanged?.Invoke(playerMapFilter);
    }

    public static void SetPlayerMapFilterStrength(float val)
    {
        playerMapFilterStrength = val;
        ConfigFileManager.SetConfigVariable("PlayerMapFilterStrength", val);
        OnPlayerFilterStrengthChanged?.Invoke(playerMapFilterStrength);
    }

    /// <summary>
    /// Neither the frozen nor the hidden flag is saved, so both start false on each run.
    /// </summary>
    public static void SetPlayerMapFrozen(bool val)
    {
        playerMapFrozen = val;
        OnPlayerCameraFrozen?.Invoke(val);
    }

    public static void SetPlayerMapHidden(bool val)
    {
        playerMapHidden = val;
        OnPlayerCameraHidden?.Invoke(val);
    }

    public static void SetShowContentWindowWhenSelecting(bool val)
    {
        showContentWindowWhenSelecting = val;
        ConfigFileManager.SetConfigVariable("ShowContentWindowWhenSelecting", val);
    }



    public static void SetQuickMenuVisibleOptions(int val)
    {
        noOfQuickMenuVisiblebyDefault = val;
        ConfigFileManager.SetConfigVariable("QuickMenuDefaultOptionCount", val);
    }

    public static void SetHiddenContentTransparent(bool val)
    {
        hiddenContentTransparent = val;
        ConfigFileManager.SetConfigVariable("HiddenContentTransparent", val);
        OnHiddenContentTransparentChanged?.Invoke();
    }

    public static void SetContentFadeInOnPlacement(bool val)
    {
        fadeInOnPlacement = val;
        ConfigFileManager.SetConfigVariable("ContentFadeInOnPlacement", val);
    }

    public static void SetContentFadeOutOnDelete(bool val)
    {
        fadeOutOnDelete = val;
        ConfigFileManager.SetConfigVariable("ContentFadeOutOnDelete", val);
    }

    public static void SetContentFadeOnUnhide(bool val)
    {
        fadeOnUnhide = val;
        ConfigFileManager.SetConfigVariable("ContentFadeOnUnhide", val);
    }

    public static void SetLightFadesOnChange(bool val)
    {
        lightsFadeWhenChanged = val;
        ConfigFileManager.SetConfigVariable("LightsFadeOnChange", val);
    }

    public static void SetMiddleMouseMode(int val)
    {
        middleMouseMode = val;
        ConfigFileManager.SetConfigVariable("MiddleMouseMode", val);
    }

    /// <summary>
    /// Reuses OnImageQualityChanged, raised only on an actual change, so image-quality listeners
    /// also reload when the render mode changes.
    /// </summary>
    public static void SetRenderMode(int val)
    {
        int old = renderMode;
        renderMode = val;
        ConfigFileManager.SetConfigVariable("RenderMode", val);
        if (old != renderMode)
            OnImageQualityChanged?.Invoke();
    }

    public static void SetSelectionBoxColour(Color c)
    {
        selectionBoxColor = c;
        ConfigFileManager.SetConfigVariable("SelectionBoxColor", c);
        OnSelectionBoxColorChanged?.Invoke(c);
    }

    /// <summary>
    /// Has no range check and does not save; ProcessCommand passes only 0, 1 or 2.
    /// </summary>
    public static void SetLockPositionState(int val)
    {
        lockPositionState = val;
        OnLockPositionStateChanged?.Invoke(val);
    }

    /// <summary>
    /// Returns early when the value is unchanged, so indicators are not created twice. Turning
    /// bookmarks on creates one MapBookmarkIconIndicator prefab per bookmark of the current map
    /// under CanvasManager.PopunderCanvas and initialises each with its bookmark. Turning them off
    /// only updates the flag and raises the event. Instantiate is reachable from this static method
    /// because the class derives from MonoBehaviour.
    /// </summary>
    public static void SetBookmarksVisible(bool val)
    {
        if (val == bookmarksVisible)
        {
            return;
        }
        bookmarksVisible = val;

        if (bookmarksVisible)
        {
            foreach (MapBookmark bookmark in MapManagerUpgrade.CurrentMap.Bookmarks)
            {
                GameObject o = Instantiate(Resources.Load("Prefabs/Map/MapBookmarkIconIndicator"), CanvasManager.PopunderCanvas) as GameObject;
                o.GetComponent<MapBookmarkIndicatorIcon>().Initialize(bookmark);
            }
        }

        OnBookmarksVisibleChanged?.Invoke(bookmarksVisible);
    }

    /// <summary>
    /// The config key is "BarrierColour" plus the name given, so "Door" saves to BarrierColourDoor.
    /// Any unmatched name updates barrierColourOther.
    /// </summary>
    public static void SetBarrierColour(string barrierType, Color c)
    {
        switch (barrierType)
        {
            case "Wall":
                barrierColourWall = c;
                break;
            case "Door":
                barrierColourDoor = c;
                break;
            case "Window":
                barrierColourWindow = c;
                break;
            default:
                barrierColourOther = c;
                break;
        }

        ConfigFileManager.SetConfigVariable("BarrierColour" + barrierType, c);
        OnBarrierColourChanged?.Invoke();
    }

    /// <summary>
    /// Mirrors the mapping in SetBarrierColour, so names must match exactly, including case; "wall"
    /// returns the Other colour.
    /// </summary>
    public static Color GetBarrierColour(string barrierType)
    {
        switch (barrierType)
        {
            case "Wall":
                return barrierColourWall;
            case "Door":
                return barrierColourDoor;
            case "Window":
                return barrierColourWindow;
            default:
                return barrierColourOther;
        }
    }

    /// <summary>
    /// Stores the texture on the current map first, so listeners that read the map see the new
    /// texture.
    /// </summary>
    public static void SetMapBGTexture(string texture)
    {
        MapManagerUpgrade.CurrentMap.SetBackgroundTexture(texture);
        OnMapBGTextureChanged?.Invoke(texture);
    }

    /// <summary>
    /// Notifies listeners with a texture without storing it on the map.
    /// StopPreviewMapBackgroundTexture ends the preview by re-sending the map's stored texture.
    /// </summary>
    public static void PreviewMapBackgroundTexture(string texture)
    {
        OnMapBGTextureChanged?.Invoke(texture);
    }

    public static void StopPreviewMapBackgroundTexture()
    {
        OnMapBGTextureChanged?.Invoke(MapManagerUpgrade.CurrentMap.BackgroundTexture);
    }

    /// <summary>
    /// Each GetVariable call returns the saved value for its key, or the given default if none is
    /// saved. Most fields are assigned directly, with no event and no write-back. Each call builds
    /// fresh dictionaries, so Add never meets a duplicate key.
    /// </summary>
    private static void LoadSettings()
    {
        //Map
        hideLevelShadows = ConfigFileManager.GetVariable("HideLevelShadowsOption", false);
        hideLowerLevel = ConfigFileManager.GetVariable("HideLowerLevelOption", false);
        darkenLowerLevel = ConfigFileManager.GetVariable("DarkenLowerLevelOption", true);
        upperLevelTransparency = ConfigFileManager.GetVariable("ShowUpperLevelOption", false);

        autosaveEnabled = ConfigFileManager.GetVariable("AutosaveEnabledOption", true);
        autosaveAsSeparateFile = ConfigFileManager.GetVariable("AutosaveAsSeparateFile", true);
        autosaveTimer = ConfigFileManager.GetVariable("AutosaveTimerOption", 5);

        dynamicLightEnabled = ConfigFileManager.GetVariable("DynamicLightEnabled", true);
        dynamicLightAutoUpate = ConfigFileManager.GetVariable("DynamicLightAutoUpdate", true);

        gridBehindObjects = ConfigFileManager.GetVariable("GridBehindObjects", true);
        snapByDefault = ConfigFileManager.GetVariable("SnapToGrid", false);
        autoScroll = ConfigFileManager.GetVariable("AutoScrollEncounter", true);

        customMoveValue = ConfigFileManager.GetVariable("CartCustomMoveValue", 1f);
        wasdMoveSpeed = ConfigFileManager.GetVariable("WASDMoveSpeed", 1f);
        imageQuality = ConfigFileManager.GetVariable("ImageQuality", 3);
        lightingQuality = ConfigFileManager.GetVariable("LightingQuality", 1);
        thumbnailPlacementThreshold = ConfigFileManager.GetVariable("ThumbnailPlacementThreshold", 0f);

        invisibleWallsVisible = ConfigFileManager.GetVariable("BarriersVisible", true);
        contentSelectionOverlaysAlwaysOn = ConfigFileManager.GetVariable("ContentSelectionOverlaysOn", false);
        contentFilenamesVisible = ConfigFileManager.GetVariable("ContentFilenamesVisible", true);

        pingSize = ConfigFileManager.GetVariable("PingSize", 1f);

        hiddenContentTransparent = ConfigFileManager.GetVariable("HiddenContentTransparent", false);

        gridSnappingPoints = ConfigFileManager.GetVariable("GridSnappingPoints", 4);
        selectionBracketColor = ConfigFileManager.GetVariable("SelectionBracketColor", Color.white);
        subSelectionBracketColor = ConfigFileManager.GetVariable("SubSelectionBracketColor", Color.white);
        altTextColour = ConfigFileManager.GetVariable("AltTextColour", Color.white);


        doubleClickActivatesContentLinks = ConfigFileManager.GetVariable("DoubleClickActivatesContentLinks", true);
        doubleClickEndsPlacement = ConfigFileManager.GetVariable("DoubleClickEndsPlacement", false);
        duplicateOffset = ConfigFileManager.GetVariable("DuplicateOffset", true);

        //player view settings
        playerMapColor = ConfigFileManager.GetVariable("PlayerMapBorderColour", new Color32(225, 225, 225, 255));
        // These values go through their setters, so loading also saves them again and raises the
        // player overlay and filter events.
        SetPlayerScreenOverlayActive(ConfigFileManager.GetVariable("PlayerOverlayActive", false));
        SetPlayerMapOverlayImage(ConfigFileManager.GetVariable("PlayerMapSplashImagePath", ""));
        SetPlayerMapOverlayOpacity(ConfigFileManager.GetVariable("PlayerMapSplashOpacity", 1f));
        SetPlayerMapOverlayVisibleForGM(ConfigFileManager.GetVariable("PlayerMapSplashVisibleForGM", true));
        SetPlayerMapOverlayVisibleWhenMapLoading(ConfigFileManager.GetVariable("PlayerMapSplashVisibleWhenMapLoading", false));

        mapAmbienceVolume = ConfigFileManager.GetVariable("MapAmbienceVolume", 1f);

        SetPlayerMapFilter(ConfigFileManager.GetVariable("PlayerMapFilter", 0));
        SetPlayerMapFilterStrength(ConfigFileManager.GetVariable("PlayerMapFilterStrength", 1f));

        noOfQuickMenuVisiblebyDefault = ConfigFileManager.GetVariable("QuickMenuDefaultOptionCount", 9);

        fadeInOnPlacement = ConfigFileManager.GetVariable("ContentFadeInOnPlacement", true);
        fadeOutOnDelete = ConfigFileManager.GetVariable("ContentFadeOutOnDelete", true);
        fadeOnUnhide = ConfigFileManager.GetVariable("ContentFadeOnUnhide", true);

        lightsFadeWhenChanged = ConfigFileManager.GetVariable("LightsFadeOnChange", true);
        selectionBoxColor = ConfigFileManager.GetVariable("SelectionBoxColor", new Color32(0, 224, 255, 255));

        // Default state per overlay name; SetOverlaySetting later changes these entries under the
        // same names.
        overlayState = new Dictionary<string, int>();
        overlayState.Add("Light",ConfigFileManager.GetVariable("LightOverlayState", 1));
        overlayState.Add("Locked", ConfigFileManager.GetVariable("LockedOverlayState", 1));
        overlayState.Add("SuperLocked", ConfigFileManager.GetVariable("SuperLockedOverlayState", 1));
        overlayState.Add("ContentLink", ConfigFileManager.GetVariable("ContentLinkOverlayState", 1));
        overlayState.Add("Hidden", ConfigFileManager.GetVariable("HiddenOverlayState", 2));
        overlayState.Add("Selection", ConfigFileManager.GetVariable("SelectionOverlayState", 0));
        overlayState.Add("Animation", ConfigFileManager.GetVariable("AnimationOverlayState", 1));
        overlayState.Add("Ambience", ConfigFileManager.GetVariable("AmbienceOverlayState", 0));
        overlayState.Add("WallPoints", ConfigFileManager.GetVariable("WallPointsOverlayState", 0));
        overlayState.Add("PolygonTilePoints", ConfigFileManager.GetVariable("PolygonTilePointsOverlayState", 2));
        overlayState.Add("Blocking", ConfigFileManager.GetVariable("BlockingOverlayState", 2));
        overlayState.Add("BlockingDirection", ConfigFileManager.GetVariable("BlockingDirectionOverlayState", 0));
        
        // Besides the overlay names above, this adds AmbienceAlt and BlockingAlt as second
        // colours.
        overlayColor = new Dictionary<string, Color>();
        overlayColor.Add("Light", ConfigFileManager.GetVariable("LightOverlayColor", Color.yellow));
        overlayColor.Add("Locked", ConfigFileManager.GetVariable("LockedOverlayColor", Color.red));
        overlayColor.Add("SuperLocked", ConfigFileManager.GetVariable("SuperLockedOverlayColor", Color.red));
        overlayColor.Add("ContentLink", ConfigFileManager.GetVariable("ContentLinkOverlayColor", Color.green));
        overlayColor.Add("Hidden", ConfigFileManager.GetVariable("HiddenOverlayColor", Color.cyan));
        overlayColor.Add("Selection", ConfigFileManager.GetVariable("SelectionOverlayColor", Color.gray));
        overlayColor.Add("Animation", ConfigFileManager.GetVariable("AnimationOverlayColor", Color.magenta));
        overlayColor.Add("Ambience", ConfigFileManager.GetVariable("AmbienceOverlayColor", new Color32(0, 255, 0, 73)));
        overlayColor.Add("AmbienceAlt", ConfigFileManager.GetVariable("AmbienceAltOverlayColor", new Color32(0, 173, 255, 73)));
        overlayColor.Add("WallPoints", ConfigFileManager.GetVariable("WallPointsOverlayColor", Color.gray));
        overlayColor.Add("PolygonTilePoints", ConfigFileManager.GetVariable("PolygonTilePointsOverlayColor", Color.gray));
        overlayColor.Add("Blocking", ConfigFileManager.GetVariable("BlockingOverlayColor", Color.red));
        overlayColor.Add("BlockingAlt", ConfigFileManager.GetVariable("BlockingAltOverlayColor", Color.green));
        overlayColor.Add("BlockingDirection", ConfigFileManager.GetVariable("BlockingDirectionOverlayColor", Color.red));

        mapIconDefaultColour = new Dictionary<string, Color>();
        mapIconDefaultColour.Add("AmbiencePreset", ConfigFileManager.GetVariable("AmbiencePresetIconColour", Color.green));
        mapIconDefaultColour.Add("Bookmark", ConfigFileManager.GetVariable("BookmarkIconColour", new Color32(255, 165, 0, 255)));
        mapIconDefaultColour.Add("File", ConfigFileManager.GetVariable("FileIconColour", Color.grey));
        mapIconDefaultColour.Add("Folder", ConfigFileManager.GetVariable("FolderIconColour", new Color32(255, 210, 0, 255)));
        mapIconDefaultColour.Add("GenericLink", ConfigFileManager.GetVariable("GenericLinkIconColour", Color.grey));
        mapIconDefaultColour.Add("HotkeyProfile", ConfigFileManager.GetVariable("HotkeyProfileIconColour", Color.grey));
        mapIconDefaultColour.Add("LightSource", ConfigFileManager.GetVariable("LightSourceIconColour", Color.yellow));
        mapIconDefaultColour.Add("Map", ConfigFileManager.GetVariable("MapIconColour", new Color32(255, 165, 0, 255)));
        mapIconDefaultColour.Add("MediaFile", ConfigFileManager.GetVariable("MediaFileIconColour", Color.cyan));
        mapIconDefaultColour.Add("Playlist", ConfigFileManager.GetVariable("PlaylistIconColour", Color.green));
        mapIconDefaultColour.Add("Note", ConfigFileManager.GetVariable("NoteIconColour", new Color32(255, 165, 0, 255)));
        mapIconDefaultColour.Add("ScreenProfile", ConfigFileManager.GetVariable("ScreenProfileIconColour", Color.grey));
        mapIconDefaultColour.Add("SFXPalette", ConfigFileManager.GetVariable("SFXPaletteIconColour", Color.green));
        mapIconDefaultColour.Add("SFX", ConfigFileManager.GetVariable("SFXIconColour", Color.green));
        mapIconDefaultColour.Add("Song", ConfigFileManager.GetVariable("SongIconColour", Color.green));
        mapIconDefaultColour.Add("TimeOfDay", ConfigFileManager.GetVariable("TimeOfDayIconColour", new Color32(255, 215, 0, 255)));
        mapIconDefaultColour.Add("UIWindow", ConfigFileManager.GetVariable("UIWindowIconColour", Color.grey));
        mapIconDefaultColour.Add("WebLink", ConfigFileManager.GetVariable("WebLinkIconColour", new Color32(255, 165, 0, 255)));

        //This makes sure the conversion goes off once, to avoid issues where these are added in the future
        if (ConfigFileManager.VariableExists("BarrierOverlayColor"))
        {
            // Copies the old single colour into the wall key and deletes the old key, so later
            // loads find no old key and skip this block. It must stay before the read of
            // BarrierColourWall below so that the migrated value is the one read.
            ConfigFileManager.SetConfigVariable("BarrierColourWall", ConfigFileManager.GetVariable("BarrierOverlayColor", Color.red));
            ConfigFileManager.DeleteVariable("BarrierOverlayColor");


        }
        barrierColourWall = ConfigFileManager.GetVariable("BarrierColourWall", new Color(1, 0, 0));
        barrierColourDoor = ConfigFileManager.GetVariable("BarrierColourDoor", new Color(0, 1, 0));
        barrierColourWindow = ConfigFileManager.GetVariable("BarrierColourWindow", new Color(0, 0, 1));
        barrierColourOther = ConfigFileManager.GetVariable("BarrierColourOther", new Color(0, 1, 1));

        // The line width is read straight into MapPlacementOptions. SetDefaultLineWidth saves it
        // already multiplied, so it is not scaled again here.
        MapPlacementOptions.useDefaultLineWidth = ConfigFileManager.GetVariable("UseDefaultLineWidth", true);
        MapPlacementOptions.lineWidth = ConfigFileManager.GetVariable("DefaultLinePlacementWidth", 0.1875f);

        // No setter in this class writes these random placement keys; they are only read here.
        MapPlacementOptions.randomRotation = ConfigFileManager.GetVariable("RotationRandomVal", 180);
        MapPlacementOptions.randomScaleMin = ConfigFileManager.GetVariable("ScaleMinRandomVal", 0.75f);
        MapPlacementOptions.randomScaleMax = ConfigFileManager.GetVariable("ScaleMaxRandomVal", 1.25f);
        MapPlacementOptions.randomHue = ConfigFileManager.GetVariable("HueRandomVal", 0.04f);
        MapPlacementOptions.randomSaturation = ConfigFileManager.GetVariable("SaturationRandomVal", 0.04f);
        MapPlacementOptions.randomBrightness = ConfigFileManager.GetVariable("BrightnessRandomVal", 0.03f);

        showContentWindowWhenSelecting = ConfigFileManager.GetVariable("ShowContentWindowWhenSelecting", false);

        middleMouseMode = ConfigFileManager.GetVariable("MiddleMouseMode", 1);

        renderMode = ConfigFileManager.GetVariable("RenderMode", 0);

        // Runs last, so OnGridEnabledUpdated listeners see every other setting already loaded.
        SetGridEnabled(true);

    }
}
