/*
 * Tracks every output the app can draw to and switches each one between a GM, extended GM or
 * player role. Initialize builds a static list of ActiveDisplay records: one per Unity display,
 * plus a record numbered -1 for local streaming. Every other static method looks records up in
 * that list by number or name, so Initialize must run first. The activation methods activate or
 * resize the Unity display, point the player cameras and canvases at it, update its record, create
 * an ExtendedCanvas for it once, and then raise the static events. Screen profiles are loaded from
 * file, confirmed through a yes/no prompt and replayed record by record through those same
 * activation methods.
 */
using System.Collections.Generic;
using UnityEngine;

public class DisplayManager
{
    /// <summary>
    /// Null until Initialize runs. It is ordered as the main display 0, then extended displays 1 to
    /// n-1, then the streaming record -1. The lookups below return the first match, so this order
    /// decides which record wins.
    /// </summary>
    private static List<ActiveDisplay> _displays;

    /// <summary>
    /// One record per output. Names are compared exactly, so the names written by the activation
    /// methods ("GMScreen", "PlayerScreen") are what ActivateScreenProfile and the name lookups
    /// rely on.
    /// </summary>
    [System.Serializable]
    public class ActiveDisplay
    {
        private string _displayName;
        private DisplayType _displayType;
        private int _displayNo;
        private bool _active;
        /// <summary>
        /// For a GM screen these hold the pixel resolution. For a player screen they hold the
        /// physical width and height in the unit given by _units.
        /// </summary>
        private float _xSize, _ySize;
        /// <summary>
        /// Holds two meanings. For a player screen, 0 means centimetres and 1 means inches. For a
        /// GM screen, 0 means windowed and 1 means fullscreen, which is why Fullscreen and
        /// ScreenSizeUnit both read this field.
        /// </summary>
        private int _units;
        /// <summary>
        /// Size of one grid square in inches. It is divided into the screen size to get the number
        /// of squares shown.
        /// </summary>
        private float _squareSize = 1;

        /// <summary>
        /// An option index rather than a pixel count; StreamResolutionVector turns it into a size.
        /// </summary>
        private int _streamResolution = 1;
        private int _streamFramerate = 30;

        public ActiveDisplay(int display, string name)
        {
            // Names from the constructor are upper-cased, so "Screen 2" is stored as "SCREEN 2".
            // Names set later by SetName, ActivateDisplay or DeactivateDisplay keep their case.
            _displayName = name.ToUpper();
            _displayNo = display;
            _active = false;
            _squareSize = 1;
            _streamResolution = 1;
            _streamFramerate = 30;
        }

        public string Name
        {
            get { return _displayName; }
        }

        public DisplayType DisplayType
        {
            get { return _displayType; }
        }

        public int DisplayNo
        {
            get { return _displayNo; }
        }

        public bool Active
        {
            get { return _active; }
        }

        public float XSize
        {
            get { return _xSize; }
        }

        public float YSize
        {
            get { return _ySize; }
        }

        public int Units
        {
            get { return _units; }
        }

        public UnitConversion.DistanceUnit ScreenSizeUnit
        {
            get
            {
                if (_units == 0)
                    return UnitConversion.DistanceUnit.centimeter;
                return UnitConversion.DistanceUnit.inch;
            }
        }

        public float SquareSize
        {
            get { return _squareSize; }
        }

        public bool Fullscreen
        {
            get { return _units == 1; }
        }

        public int StreamResolution
        {
            get { return _streamResolution; }
        }

        public Vector2 StreamResolutionVector
        {
            get
            {
                // Option 0 gives 3840x2160, 1 gives 1920x1080, 2 gives 1280x720 and 3 gives
                // 1024x576. Any other value, for example 7, falls back to 1920x1080, the same as
                // option 1.
                switch (_streamResolution)
                {
                    case 0:
                        return new Vector2(3840, 2160);
                    case 1:
                        return new Vector2(1920, 1080);
                    case 2:
                        return new Vector2(1280, 720);
                    case 3:
                        return new Vector2(1024, 576);
                    default:
                        return new Vector2(1920, 1080);
                }
            }
        }

        public void SetStreamResolution(int val)
        {
            _streamResolution = val;
        }

        public int StreamFramerate
        {
            get { return _streamFramerate; }
        }

        public void SetStreamFramerate(int val)
        {
            _streamFramerate = val;
        }

        /// <summary>
        /// Unlike the constructor, this stores the name without upper-casing it.
        /// </summary>
        public void SetName(string name)
        {
            _displayName = name;
        }

        public void ActivateDisplay(string name)
        {
            _active = true;
            // A null or empty name keeps the current one. Either way the record becomes an
            // extended GM screen.
            if (!string.IsNullOrEmpty(name))
                _displayName = name;
            _displayType = DisplayType.ExtendedGMScreen;
        }

        public void ActivatePlayerDisplay(float x, float y, int units, float squareSize)
        {
            _xSize = x;
            _ySize = y;
            // Callers pass 0 for centimetres and 1 otherwise, which matches what ScreenSizeUnit
            // reads back.
            _units = units;
            _squareSize = squareSize;
            _displayName = "PlayerScreen";
            _active = true;
            _displayType = DisplayType.PlayerScreen;
        }

        public void ActivatePlayerDisplayStream(int resolution, int framerate)
        {
            _streamResolution = resolution;
            _streamFramerate = framerate;
        }

        public void DeactivateDisplay()
        {
            _active = false;
            // Only the streaming record gets its default name back. That name no longer equals
            // "PlayerScreen", so name lookups stop finding it.
            if (_displayNo == -1)
            {
                _displayName = "Local Streaming";
            }
        }

        public void SetGMScreenProperties(int x, int y, bool fullScreen)
        {
            _active = true;
            _xSize = x;
            _ySize = y;
            // A fullscreen flag is stored in _units as 1, which Fullscreen and ToString read back.
            _units = fullScreen ? 1 : 0;
            _squareSize = 1f;
            _displayType = DisplayType.GMSCreen;
        }

        public override string ToString()
        {
            if (_displayType == DisplayType.GMSCreen)
                return string.Format("Screen {0}\nType: GM Screen\nRes: {1}x{2}\nWindowed mode: {3}", _displayNo, _xSize, _ySize, _units == 1 ? "Fullscreen" : "Windowed");
            if (_displayType == DisplayType.PlayerScreen)
                return string.Format("Screen {0}\nType: Player Screen\nWidth: {1}{2}, Height{3}{2}", _displayNo, _xSize, _units == 0 ? "cm" : "in", _ySize);
            else
                return string.Format("Screen {0}\nType: Extended GM Screen\nName: {1}", _displayNo, _displayName);
        }

        /// <summary>
        /// Runs before the serialized fields are filled in, so any of these three fields that is
        /// absent from the stored data keeps this default.
        /// </summary>
        [System.Runtime.Serialization.OnDeserializing]
        public void FixScreenProfile(System.Runtime.Serialization.StreamingContext context)
        {
            _squareSize = 1;
            _streamResolution = 1;
            _streamFramerate = 30;
        }

        [System.Runtime.Serialization.OnDeserialized]
        public void FixScreenProfileFinal(System.Runtime.Serialization.StreamingContext context)
        {
            // Runs after the fields are filled in. A stored square size below 0.25, including 0,
            // is replaced by 1.
            if (_squareSize < 0.25f)
                _squareSize = 1;
        }
    }

    public enum DisplayType
    {
        GMSCreen,
        PlayerScreen,
        ExtendedGMScreen,
    }

    /// <summary>
    /// Copy of the player camera's orthographic size as set by the last player-screen activation.
    /// </summary>
    public static float playerMapSetSize;

    public static event VoidEvent OnDisplayUpdated;
    public static event VoidEvent OnPlayerScreenActivated;
    public static event VoidEvent OnPlayerScreenDeactivated;
    public static event VoidEvent OnScreenProfileSaved;

    public static void Initialize()
    {
        _displays = new List<ActiveDisplay>();
        ActiveDisplay main = new ActiveDisplay(0, "GMScreen");
        // Restores the mixed-case "GMScreen" name after the constructor upper-cased it, so
        // ActiveDisplayForDisplayName("GMScreen") can find this record. The record stays typed as
        // an extended GM screen until SetMainDisplayProperties calls SetGMScreenProperties.
        main.ActivateDisplay("GMScreen");
        _displays.Add(main);
        // Unity lists the main display at index 0, so the loop starts at 1. With three monitors
        // this adds "SCREEN 2" and "SCREEN 3" as displays 1 and 2.
        for (int i = 1; i < Display.displays.Length; i++) //extended displays
        {
            _displays.Add(new ActiveDisplay(i, "Screen " + (i + 1)));
        }
        // The streaming record uses -1 because 0 and up are physical displays. -2 is the "not
        // found" value of the lookups below.
        _displays.Add(new ActiveDisplay(-1, "Local Streaming"));
    }

    public static void SetMainDisplayProperties(int display, int screenXRes, int screenYRes, bool fullscreen)
    {
        // Each axis is clamped separately, so a request of 1280x720 becomes 1366x768 and 1920x600
        // becomes 1920x768.
        screenXRes = Mathf.Max(screenXRes, 1366);
        screenYRes = Mathf.Max(screenYRes, 768);
        Screen.SetResolution(screenXRes, screenYRes, fullscreen);
        ActiveDisplayForDisplayName("GMScreen").SetGMScreenProperties(screenXRes, screenYRes, fullscreen);
        if (OnDisplayUpdated != null)
            OnDisplayUpdated.Invoke();
    }

    public static void SetPlayerCamProperties(int screen, float xSize, float ySize, UnitConversion.DistanceUnit sizeUnit, float squareSize, bool triggerUpdate = false)
    {
        // The main window's size and mode are read before the secondary display is activated, then
        // written back with Screen.SetResolution once activation is done.
        int prevGMResX = Screen.width, prevGMResY = Screen.height;

        bool fullScreen = Screen.fullScreen;

        // For example, 0.1 becomes 0.25 and the user is told. Values of 0.25 or more pass through
        // unchanged.
        if (squareSize < 0.25f)
        {
            squareSize = 0.25f;
            PromptManager.AlertPrompt("Square size can not be less than 0.25 inches\nSize set to 0.25 inches.");
        }

        Debug.Log("Opening screen: " + screen);
        // -1 is the streaming record, which has no physical display to activate.
        if (screen != -1)
        {
            Display.displays[screen].SetRenderingResolution(Display.displays[screen].renderingWidth, Display.displays[screen].renderingHeight);
            Display.displays[screen].Activate(Display.displays[screen].renderingWidth, Display.displays[screen].renderingHeight, 60);
            Screen.SetResolution(prevGMResX, prevGMResY, fullScreen);
            WindowHandler wh = new WindowHandler();
            wh.WindowedMode();
        }

        Debug.Log(sizeUnit + " Horizontal: " + (UnitConversion.ConvertDistanceUnit(xSize, sizeUnit, UnitConversion.DistanceUnit.inch) / squareSize));
        // Both sizes are converted to inches and divided by the square size to give a count of
        // squares. For example, a 32 x 18 inch screen with 1-inch squares gives 32 x 18 squares.
        float squareX = UnitConversion.ConvertDistanceUnit(xSize, sizeUnit, UnitConversion.DistanceUnit.inch) / squareSize;
        float squareY = UnitConversion.ConvertDistanceUnit(ySize, sizeUnit, UnitConversion.DistanceUnit.inch) / squareSize;
        // With no height, a 16:9 shape is assumed: 32 squares across gives 32 * 9 / 16 = 18
        // squares down.
        if (squareY == 0) //no sizeY -> don't support wide views
            squareY = squareX * 9f / 16f;
        // The orthographic size is half the visible height. So 18 squares of 1 inch become 9
        // inches, converted to scene units.
        CameraManagement.GetCamera(CameraManagement.Cameras.Player).orthographicSize = UnitConversion.ConvertDistanceUnit(squareY / 2, UnitConversion.DistanceUnit.inch, UnitConversion.DistanceUnit.unity);
        playerMapSetSize = CameraManagement.GetCamera(CameraManagement.Cameras.Player).orthographicSize;
        secondScreenDefaultOrtho = CameraManagement.GetCamera(CameraManagement.Cameras.Player).orthographicSize;

        CameraManagement.GetCamera(CameraManagement.Cameras.Player).targetDisplay = screen;
        CameraManagement.GetCamera(CameraManagement.Cameras.PlayerUI).targetDisplay = screen;

        ActiveDisplay playerDisplay = ActiveDisplayForDisplayNo(screen);
        // Records the size in the caller's unit, and renames the record "PlayerScreen" so name
        // lookups find it.
        playerDisplay.ActivatePlayerDisplay(xSize, ySize, sizeUnit == UnitConversion.DistanceUnit.centimeter ? 0 : 1, squareSize);

        // A canvas is created and registered only the first time a display number is used; later
        // calls reuse it.
        if (CanvasManager.ExtendedCanvasForDisplay(screen) == null)
        {
            GameObject newCanvas = MonoBehaviour.Instantiate(GameObjectReference.instance.extendedCanvas);
            newCanvas.GetComponent<ExtendedCanvas>().Initialize(playerDisplay);
            CanvasManager.RegisterExtendedCanvas(screen, newCanvas.GetComponent<ExtendedCanvas>());
        }

        GameObject.FindGameObjectWithTag("PlayerCanvas").GetComponent<Canvas>().targetDisplay = screen;
        UISoundManager.PlaySound(UISoundManager.SoundType.ExtendedScreenActivated, Screen.width / 2);

        // The display accessed here is the physical screen passed in, which was just activated as
        // the player display above.
        Debug.Log("Attempting to access display: " + screen);
        Debug.Log("Display count: " + Display.displays.Length);
        Debug.Log("Display: " + Display.displays[screen]);
        // The texture uses the chosen display's physical resolution, not its rendering resolution.
        RenderTexture playerTex = new RenderTexture(new RenderTexture(Display.displays[screen].systemWidth, Display.displays[screen].systemHeight, 32));
        Debug.Log("Player tex set");
        // From here on the player camera renders into this texture, and the RawImage tagged
        // PlayerMapCanvasTarget shows it.
        CameraManagement.GetCamera(CameraManagement.Cameras.Player).targetTexture = playerTex;
        Debug.Log("Camera set");
        GameObject.FindGameObjectWithTag("PlayerMapCanvasTarget").GetComponent<UnityEngine.UI.RawImage>().texture = playerTex;
        Debug.Log("Player map canvas found and set");
        // A portrait texture means the screen is mounted sideways. Each call adds 90 degrees to
        // the dice canvas's current rotation.
        if (playerTex.width < playerTex.height) //more vertical than horizontal - rotated by 90 degree
        {
            Debug.Log("player tex exists");
            GameObject.FindGameObjectWithTag("PlayerDiceCanvasTarget").transform.eulerAngles += new Vector3(0f, 0f, 90f);
            Debug.Log("Dice canvas set");
        }

        // OnPlayerScreenActivated always fires. triggerUpdate only controls OnDisplayUpdated.
        if (OnPlayerScreenActivated != null)
            OnPlayerScreenActivated.Invoke();

        if (triggerUpdate)
            if (OnDisplayUpdated != null)
                OnDisplayUpdated.Invoke();
    }

    public static void ActivatePlayerStreamDisplay(float xSize, float ySize, UnitConversion.DistanceUnit sizeUnit, float squareSize, int resolutionOption, int framerate)
    {
        // The streaming canvas is initialized with the player camera instead of a display record.
        if (CanvasManager.ExtendedCanvasForDisplay(-1) == null)
        {
            GameObject newCanvas = MonoBehaviour.Instantiate(GameObjectReference.instance.extendedCanvas);
            newCanvas.GetComponent<ExtendedCanvas>().Initialize(CameraManagement.GetCamera(CameraManagement.Cameras.Player));
            CanvasManager.RegisterExtendedCanvas(-1, newCanvas.GetComponent<ExtendedCanvas>());
        }

        int prevGMResX = Screen.width, prevGMResY = Screen.height;

        if (squareSize < 0.25f)
        {
            squareSize = 0.25f;
            PromptManager.AlertPrompt("Square size can not be less than 0.25 inches\nSize set to 0.25 inches.");
        }

        float squareX = UnitConversion.ConvertDistanceUnit(xSize, sizeUnit, UnitConversion.DistanceUnit.inch) / squareSize;
        // No 16:9 fallback is applied here, so the height drives the orthographic size directly.
        float squareY = UnitConversion.ConvertDistanceUnit(ySize, sizeUnit, UnitConversion.DistanceUnit.inch) / squareSize;
        Debug.Log(sizeUnit + " Horizontal: " + squareX);

        CameraManagement.GetCamera(CameraManagement.Cameras.Player).orthographicSize = UnitConversion.ConvertDistanceUnit(squareY / 2, UnitConversion.DistanceUnit.inch, UnitConversion.DistanceUnit.unity);
        playerMapSetSize = CameraManagement.GetCamera(CameraManagement.Cameras.Player).orthographicSize;
        secondScreenDefaultOrtho = CameraManagement.GetCamera(CameraManagement.Cameras.Player).orthographicSize;

        // -1 is the streaming record's number. It is passed on as each camera's target display.
        CameraManagement.GetCamera(CameraManagement.Cameras.Player).targetDisplay = -1;
        CameraManagement.GetCamera(CameraManagement.Cameras.PlayerUI).targetDisplay = -1;

        ActiveDisplay playerDisplay = ActiveDisplayForDisplayNo(-1);
        playerDisplay.ActivatePlayerDisplay(xSize, ySize, sizeUnit == UnitConversion.DistanceUnit.centimeter ? 0 : 1, squareSize);
        // Stores the stream option index and framerate on the same record, so a saved profile can
        // replay them.
        playerDisplay.ActivatePlayerDisplayStream(resolutionOption, framerate);
        UISoundManager.PlaySound(UISoundManager.SoundType.ExtendedScreenActivated, Screen.width / 2);

        if (OnPlayerScreenActivated != null)
            OnPlayerScreenActivated.Invoke();
        if (OnDisplayUpdated != null)
            OnDisplayUpdated.Invoke();
    }

    public static void ActivateDisplay(int display, string name)
    {
        Display.displays[display].Activate();
        ActiveDisplay disp = ActiveDisplayForDisplayNo(display);
        disp.ActivateDisplay(name);

        // An existing canvas is renamed instead of being recreated.
        if (CanvasManager.ExtendedCanvasForDisplay(display) == null)
        {
            GameObject newCanvas = MonoBehaviour.Instantiate(GameObjectReference.instance.extendedCanvas);
            newCanvas.GetComponent<ExtendedCanvas>().Initialize(disp);
            CanvasManager.RegisterExtendedCanvas(display, newCanvas.GetComponent<ExtendedCanvas>());
        }
        else
        {
            CanvasManager.ExtendedCanvasForDisplay(display).ChangeName(name);
        }

        UISoundManager.PlaySound(UISoundManager.SoundType.ExtendedScreenActivated, Screen.width / 2);

        if (OnDisplayUpdated != null)
            OnDisplayUpdated.Invoke();
    }

    public static void ActivateScreenProfile(ScreenProfile profile)
    {
        foreach (ActiveDisplay disp in profile.Displays)
        {
            Debug.Log(Display.displays.Length + " - " + disp.DisplayNo);
            // Entries for displays this machine lacks are skipped. A profile saved with three
            // monitors loses display 2 on a two-monitor machine. The -1 streaming entry always
            // passes this check.
            if (Display.displays.Length > disp.DisplayNo)
            {
                // Dispatch is by the role name stored in the record, so the upper-cased names of
                // records that were never activated fall through to ActivateDisplay.
                if (disp.Name == "GMScreen")
                {
                    SetMainDisplayProperties(0, (int)disp.XSize, (int)disp.YSize, disp.Fullscreen);
                }
                else if (disp.Name == "PlayerScreen")
                {
                    Debug.Log("Display no: " + disp.DisplayNo);
                    if (disp.DisplayNo == -1)
                    {
                        Debug.Log("Activating local stream");
                        // The stream settings are applied and the stream started before the
                        // display record is activated.
                        PlayerScreenStreaming.instance.SetStreamResolution(disp.StreamResolution);
                        PlayerScreenStreaming.instance.SetStreamFramerate(disp.StreamFramerate);
                        PlayerScreenStreaming.instance.StartStream();
                        ActivatePlayerStreamDisplay(disp.XSize, disp.YSize, disp.ScreenSizeUnit, disp.SquareSize, disp.StreamResolution, disp.StreamFramerate);
                    }
                    else
                    {
                        Debug.Log("Activating player screen");
                        SetPlayerCamProperties(disp.DisplayNo, disp.XSize, disp.YSize, disp.ScreenSizeUnit, disp.SquareSize, true);
                    }
                }
                else
                {
                    ActivateDisplay(disp.DisplayNo, disp.Name);
                }
            }
        }
    }

    private static ScreenProfile proposedProfile;
    public static void SetScreenProfile(string profileName)
    {
        // Placeholder entry for "no profile chosen"; nothing is loaded.
        if (profileName == "<None selected>")
            return;

        Debug.Log("Attempting to load profile: " + profileName);
        // The file name is sanitized and given the .rwsp extension. A file that is not a
        // ScreenProfile yields null from the cast.
        proposedProfile = FilesManager.LoadFile(FilePathLocation.miscPath + Utilities.AllowableFilenameString(profileName) + ".rwsp", false) as ScreenProfile;
        // The profile is kept in proposedProfile until the prompt answers through
        // ConfirmScreenProfile, which replays it only on "yes".
        PromptManager.YesNoPrompt("This profile contains the following screen settings:\n" + proposedProfile.ToString() + "\nWould you like to select this profile?", ConfirmScreenProfile);
    }

    public static void ConfirmScreenProfile(bool confirm)
    {
        if (confirm)
            ActivateScreenProfile(proposedProfile);
    }

    /// <summary>
    /// Sizes the main window to a share of its display (0.5 = half the width or height), keeping
    /// the current screen mode.
    /// </summary>
    public static void SetScreenSizeByPercentage(float xPercent, float yPercent)
    {
        // For example, a 1920x1080 display with 0.5 and 0.75 gives a 960x810 window.
        Screen.SetResolution(Mathf.RoundToInt(Display.main.systemWidth * xPercent), Mathf.RoundToInt(Display.main.systemHeight * yPercent), Screen.fullScreenMode);
    }

    /// <summary>
    /// Stores the main window's size as a share of its display for SetScreenSizeByPercentage.
    /// </summary>
    public static void StoreCurrentScreenSizeByPercentage()
    {
        // The float cast keeps the division from truncating to 0. A 960-wide window on a 1920
        // display stores 0.5.
        ConfigFileManager.SetConfigVariable("ScreenSizeXPercent", (float)Screen.width / Display.main.systemWidth);
        ConfigFileManager.SetConfigVariable("ScreenSizeYPercent", (float)Screen.height / Display.main.systemHeight);
    }

    public static Vector2 ScreenResolution
    {
        get { return new Vector2(Display.displays[0].renderingWidth, Display.displays[0].renderingHeight); }
    }

    public static bool PlayerScreenActivated
    {
        // Checks for a record named "PlayerScreen" rather than the Active flag, or an active
        // stream.
        get { return ActiveDisplayForDisplayName("PlayerScreen") != null || PlayerScreenStreaming.instance.isStreaming; }
    }

    public static int PlayerScreenNumber
    {
        get
        {
            ActiveDisplay playerDisplay = ActiveDisplayForDisplayName("PlayerScreen");
            if (playerDisplay == null)
                return -2;
            return playerDisplay.DisplayNo;
        }
    }

    public static List<ActiveDisplay> AvailableDisplays
    {
        get { return _displays; }
    }

    public static List<ActiveDisplay> ActiveDisplays
    {
        get
        {
            List<ActiveDisplay> result = new List<ActiveDisplay>();

            foreach (ActiveDisplay display in _displays)
                if (display.DisplayNo != 0)
                    if (display.Active)
                        result.Add(display);

            return result;
        }
    }

    public static int DisplayNoForScreen(string screenName)
    {
        foreach (ActiveDisplay display in _displays)
        {
            if (display.Name == screenName)
                return display.DisplayNo;
        }
        // -2 signals "not found", since -1 is a valid streaming display number.
        return -2;
    }

    public static ActiveDisplay ActiveDisplayForDisplayNo(int displayNo)
    {
        foreach (ActiveDisplay display in _displays)
        {
            if (display.DisplayNo == displayNo)
                return display;
        }

        return null;
    }

    public static ActiveDisplay ActiveDisplayForDisplayName(string displayName)
    {
        // While streaming, "PlayerScreen" always resolves to the -1 record, whatever names other
        // records hold.
        if (displayName == "PlayerScreen" && PlayerScreenStreaming.instance.isStreaming)
        {
            return ActiveDisplayForDisplayNo(-1);
        }

        foreach (ActiveDisplay display in _displays)
        {
            if (display.Name == displayName)
                return display;
        }

        return null;
    }

    public static void DeactivateDisplay(int display)
    {
        Debug.Log("Deactivating display: " + display);
        ActiveDisplay disp = ActiveDisplayForDisplayNo(display);
        // Unknown display numbers are ignored without raising any event.
        if (disp == null)
            return;
        disp.DeactivateDisplay();

        // Only ending the stream raises OnPlayerScreenDeactivated. Physical displays just have
        // their record marked inactive.
        if (display == -1)
        {
            Debug.Log("Calling player screen deactivated: " + display);
            if (OnPlayerScreenDeactivated != null)
                OnPlayerScreenDeactivated.Invoke();
        }
    }

    public static bool DisplayActivated(int display)
    {
        ActiveDisplay disp = ActiveDisplayForDisplayNo(display);
        if (disp == null)
            return false;
        return disp.Active;
    }

    /// <summary>
    /// Written by both player activation paths; holds 20 until one of them runs.
    /// </summary>
    private static float secondScreenDefaultOrtho = 20f;
}
