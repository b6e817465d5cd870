/*
 * Turns raw Unity mouse, touch, keyboard and OSC input into static events and flags for the rest
 * of the program. It tracks click timing to tell single, double and triple clicks, holds and drags
 * apart. Awake loads thresholds from ConfigFileManager and binds the OSC hotkey address.
 * Initialize must run afterwards, since it uses instance to hook ManualUpdate onto
 * EverythingManager.OnUpdate. ManualUpdate does all polling once per update and returns at once
 * unless the active scene is named "MainMenu2". Hotkeys from keys, the scroll wheel, OSC or
 * ExternalHotkeyPress all leave through OnHotkeyPressed with the assigned function name.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.SceneManagement;


public class InputManager : MonoBehaviour
{
    public static InputManager instance;

    /// <summary>
    /// Raised on release of a quick left click: one released within the double-click time of its
    /// press and not part of a double or triple click.
    /// </summary>
    public static event  VoidEvent OnLeftClick;
    public static event  VoidEvent OnLeftClickDown;
    public static event  VoidEvent OnLeftClickHold;      //Updates every frame
    public static event  VoidEvent OnLeftDoubleClick;  
    public static event VoidEvent OnLeftTripleClick;
    public static event  VoidEvent OnLeftClickRelease;
    /// <summary>
    /// Raised every frame that the held pointer is more than clickDragThreshold pixels from the
    /// press position, not only on the first such frame.
    /// </summary>
    public static event VoidEvent OnLeftClickStartDrag;
    public static event VoidEvent OnLeftClickDrag;
    public static event VoidEvent OnLeftClickEndDrag;
    public static event VoidEvent OnRightClick;
    public static event VoidEvent OnRightClickDown;
    public static event VoidEvent OnRightClickHold;         //Updates every frame
    public static event VoidEvent OnRightDoubleClick;
    public static event VoidEvent OnRightClickRelease;
    public static event VoidEvent OnRightClickDrag;      //Updates every frame
    public static event VoidEvent OnMiddleClick;

    public static event VoidEvent OnMouseMoved;

    /// <summary>
    /// Receives the button index, 0 to 4, for each mouse button pressed this frame.
    /// </summary>
    public static event  IntEvent OnMouseButtonDownEvent;

    /// <summary>
    /// Raised on Escape and on every frame in which exactly two touches are present.
    /// </summary>
    public static event VoidEvent OnCancel;
    public static event VoidEvent OnDelete;
    public static event VoidEvent OnEnter;

    public static event VoidEvent OnShiftDown;
    public static event VoidEvent OnShiftUp;

    public static event VoidEvent OnCtrlDown;
    public static event VoidEvent OnCtrlUp;

    public static event StringEvent OnHotkeyPressed;



    /// <summary>
    /// Seconds since the last press of that button, grown by Time.deltaTime each update and set to
    /// 0 on press.
    /// </summary>
    private float timeSinceLastLeftClick;
    private float timeSinceLastRightClick;
    /// <summary>
    /// Presses counted within the threshold window, reset to 0 once the time since the last press
    /// exceeds it.
    /// </summary>
    private int leftClickCountSinceThreshold;
    private int rightClickCountSinceThreshold;

    /// <summary>
    /// Both thresholds come from the same "DoubleClickTiming" config value (default 0.33 seconds),
    /// and SetDoubleClickTiming sets both.
    /// </summary>
    static float leftClickThreshold;
    static float rightClickThreshold;

    /// <summary>
    /// Distance in pixels, used both for mouseMoved and for starting drags, and copied to
    /// EventSystem.pixelDragThreshold. Awake replaces the initial 3 with the config value, default
    /// 8.
    /// </summary>
    static int clickDragThreshold = 3;

    /// <summary>
    /// True after a double or triple click until the click timer passes the threshold or the mouse
    /// moves. It stops the release from also raising OnLeftClick or OnRightClick.
    /// </summary>
    public static bool doubleLeftClicked;
    public static bool doubleRightClicked;

    static Vector3 prevMousePosition;

    /// <summary>
    /// Modifier flags refreshed every ManualUpdate. Hotkey matching needs them to equal the
    /// binding's flags exactly.
    /// </summary>
    public static bool AltHeld;
    public static bool CtrlHeld;
    public static bool ShiftHeld;

    public static Vector3 mousePosition;
    public static Vector3 mouseMovement;

    /// <summary>
    /// Position at the last left or right press, set to Vector3.one on any release.
    /// </summary>
    public static Vector3 mouseStartClickPosition;


    

    /// <summary>
    /// Single-touch state. oneTouchDown and oneTouchUp last one frame and stand in for left press
    /// and release; oneTouch stays true between them and acts as a held button.
    /// </summary>
    static bool oneTouchDown;
    static bool oneTouchUp;
    static bool oneTouch = false;
    static bool touchZoomin;
    static bool touchZoomOut;

    static bool mouseMoved;
    static bool dragging;


    /// <summary>
    /// Latched left button driven by the middle button when MapOptions.middleMouseMode is 2.
    /// </summary>
    static bool lockLeftClick;

    static Vector2 secondTouchPrevpos;
    /// <summary>
    /// Finger distance recorded at the last pinch update, 0 when fewer than two touches are down.
    /// </summary>
    static float touchDistanceApart;


    void Awake()
    {
        instance = this;
        dragging = false;
        lockLeftClick = false;

        HotkeyManager.Initialize();

        // Hotkey buttons from an external app arrive as OSC messages on "/HKEYAPP" and are handled
        // by ProcessHotkeyAppButton.
        extOSC.OSCReceiver.instance.Bind("/HKEYAPP", ProcessHotkeyAppButton);

        leftClickThreshold = ConfigFileManager.GetVariable("DoubleClickTiming", 0.33f);
        rightClickThreshold = ConfigFileManager.GetVariable("DoubleClickTiming", 0.33f);

        clickDragThreshold = ConfigFileManager.GetVariable("ClickDragThreshold", 8);

        // Keeps UI drag detection in the EventSystem at the same pixel distance this class uses.
        EventSystem.current.pixelDragThreshold = clickDragThreshold;
    }

    public static void Initialize()
    {
        // Needs instance, so it must be called after Awake has run. Without this call ManualUpdate
        // never runs and no event fires.
        EverythingManager.OnUpdate += instance.ManualUpdate;
    }

    public static PointerEventData PointerData()
    {

        if (EventSystem.current == null)
            return null;


        // Returns null when the current EventSystem has no CustomStandaloneInputModule, so callers
        // get no pointer data from other input modules.
        if (EventSystem.current.GetComponent<CustomStandaloneInputModule>() == null)
            return null;


        return EventSystem.current.GetComponent<CustomStandaloneInputModule>().GetPointerData(-1);
    }


    public static Event KeyboardEvent()
    {
        return Event.current;
    }

    public static Vector3 MousePosition
    {
        get
        {
            return mousePosition;
        }
    }

    public static Vector3 MousePositionRelative
    {
        get
        {
            return Display.RelativeMouseAt(mousePosition);
        }
    }

    public static int MouseScreen
    {
        get
        {
            // Display.RelativeMouseAt puts the display index in z, and this returns that index.
            return (int)Display.RelativeMouseAt(mousePosition).z;
        }
    }



	public static GameObject CursorHover()	//returns which object the cursor is hovering over
	{
        if (EventSystem.current.IsPointerOverGameObject())
        {
            PointerEventData p = PointerData();

            // Returns the last entry of the hovered list, whereas CursorHoverReverse below returns
            // the first.
            if (p != null)
                return p.hovered[p.hovered.Count - 1];

        }

        return null;

        
    }

    public static GameObject CursorHoverReverse()	//returns which object the cursor is hovering over
    {
        if (EventSystem.current.IsPointerOverGameObject())
        {
            PointerEventData p = PointerData();

            if (p != null)
            {
                if (p.hovered.Count > 0)
                    return p.hovered[0];
            }
        }

       
        return null;
    }


    public static bool ObjectHovered(GameObject obj)
    {
        if (EventSystem.current.IsPointerOverGameObject())
        {
            // True when obj appears anywhere in the hovered list, not just at one end.
            foreach (GameObject hoveredObj in PointerData().hovered)
            {
                if (hoveredObj == obj)
                    return true;
            }

            return false;
        }

        return false;
    }


    public static void SetDoubleClickTiming(float value)
    {
        leftClickThreshold = value;
        rightClickThreshold = value;

        // Also saved to config so the next Awake loads it again.
        ConfigFileManager.SetConfigVariable("DoubleClickTiming", value);
    }

    public static float DoubleClickTiming
    {
        get
        {
            return leftClickThreshold;
        }
    }


    public static void SetClickDragThreshold(int value)
    {
        clickDragThreshold = value;

        // The value is stored and saved even when there is no current EventSystem to update.
        if (EventSystem.current != null)
            EventSystem.current.pixelDragThreshold = clickDragThreshold;

        ConfigFileManager.SetConfigVariable("ClickDragThreshold", value);

    }

    public static int ClickDragThreshold
    {
        get
        {
            return clickDragThreshold;
        }
    }




    static void TestTouchInput()
    {
        int touchCounts = Input.touchCount;

        // The one-frame flags are cleared first, so a touch event is reported only in the frame it
        // happens.
        oneTouchDown = false;
        oneTouchUp = false;
        touchZoomOut = false;
        touchZoomin = false;

        if (touchCounts > 0)
        {
            Touch touch_0 = Input.touches[0];

            if (touchCounts == 1)
            {
                // One touch drives mousePosition directly; Began counts as a press and Ended as a
                // release.
                mousePosition = touch_0.position;

                if (touch_0.phase == TouchPhase.Began)
                {
                    oneTouchDown = true;
                    oneTouch = true;
                }
                else
                {
                    if (touch_0.phase == TouchPhase.Ended)
                    {
                        oneTouch = false;
                        oneTouchUp = true;
                    }
                }

                touchDistanceApart = 0;
            }

            if (touchCounts == 2)
            {
                Touch touch_1 = Input.touches[1];


                // With two touches, the pointer is their midpoint.
                mousePosition = Vector2.Lerp(touch_0.position, touch_1.position, 0.5f);

                float d =  Vector2.Distance(touch_1.position, touch_0.position);
              

                // Only distance changes above 0.05 pixels count as a pinch, and zoom flags are set
                // only while the second touch is moving. A growing distance sets touchZoomOut and
                // a shrinking one sets touchZoomin. The stored distance updates even when the
                // second touch is still.
                if (Mathf.Abs(d - touchDistanceApart) > 0.05f)
                {
                    float prevDistance = touchDistanceApart;
                    touchDistanceApart = d;
                   
                    if (touch_1.phase != TouchPhase.Moved)
                    {
                        
                    }
                    else
                    {
                        if (d > prevDistance)
                        {
                            touchZoomOut = true;
                            return;
                        }
                            
                        else if (d < prevDistance)
                        {
                            touchZoomin = true;
                            return;
                        }
                            
                    }
                }
              
               
            }

        } 
        else
        {
             touchDistanceApart = 0;
        }
    }

    


    private void ManualUpdate()
    {
        if (SceneManager.GetActiveScene().name != "MainMenu2")
        {
           
            return;

        }


        // While any finger is down, touch input replaces the mouse position. Otherwise the touch
        // flags are cleared so a stale touch press or release isn't seen.
        if (Input.touchCount > 0)
        {
            TestTouchInput();
        }
        else
        {
           mousePosition = Input.mousePosition;

            oneTouchDown = false;
            oneTouchUp = false;
            touchZoomOut = false;
            touchZoomin = false;
        }

       
        // Compares movement since the previous update with clickDragThreshold. With a threshold of
        // 8, a 10-pixel jump in one frame counts, while slow movement of a few pixels per frame
        // never does.
        mouseMoved = Vector2.Distance(mousePosition, prevMousePosition) > clickDragThreshold;


        mouseMovement = mousePosition - prevMousePosition;


        timeSinceLastLeftClick += Time.deltaTime;

        if (timeSinceLastLeftClick > leftClickThreshold)
        {
            leftClickCountSinceThreshold = 0;
        }

        timeSinceLastRightClick += Time.deltaTime;

        if (timeSinceLastRightClick > rightClickThreshold)
        {
            rightClickCountSinceThreshold = 0;
        }


        if (timeSinceLastLeftClick > leftClickThreshold)
        {
            doubleLeftClicked = false;
        }

        if (timeSinceLastRightClick > rightClickThreshold)
        {
            doubleRightClicked = false;
        }

        // Movement ends any double-click window. Setting the timers to the threshold makes every
        // "< threshold" test fail until the next press.
        if (mouseMoved)
        {
            timeSinceLastLeftClick = leftClickThreshold;
            timeSinceLastRightClick = rightClickThreshold;
            doubleLeftClicked = false;
            doubleRightClicked = false;

        }

        bool middleClickDown = false;

        if (Input.GetMouseButtonDown(2))
        {

            // In middle-mouse mode 2, each middle press toggles the latch; in other modes a middle
            // press only clears it.
            if (MapOptions.middleMouseMode == 2)
            {
                lockLeftClick = !lockLeftClick;
                middleClickDown = true;
            }
            else
            {
                lockLeftClick = false;
                middleClickDown = false;
            }
            

        }
               
            

      
        // A left press can also come from a new single touch, or from a middle press that just
        // switched the latch on. Clearing middleClickDown here stops that same press from also
        // counting as a release below.
        if (Input.GetMouseButtonDown(0) || oneTouchDown || (middleClickDown && lockLeftClick))
        {
            middleClickDown = false;

            leftClickCountSinceThreshold++;

            if (OnLeftClickDown != null)
                OnLeftClickDown();


            // Example with the 0.33 s default: presses at 0.0 s and 0.2 s raise OnLeftDoubleClick
            // (count 2). Since the timer restarts at each press, a third press 0.2 s later raises
            // OnLeftTripleClick (count 3) and resets the count.
            if (timeSinceLastLeftClick < leftClickThreshold && !mouseMoved && leftClickCountSinceThreshold == 2)
            {
                if (OnLeftDoubleClick != null)
                    OnLeftDoubleClick();


                doubleLeftClicked = true;
            }
            else
            {
                if (timeSinceLastLeftClick < leftClickThreshold && !mouseMoved && leftClickCountSinceThreshold == 3)
                {
                    if (OnLeftTripleClick != null)
                        OnLeftTripleClick();

                    doubleLeftClicked = true;
                    leftClickCountSinceThreshold = 0;
                }
            }

            timeSinceLastLeftClick = 0;
            mouseStartClickPosition = mousePosition;
        }

        if (Input.GetMouseButton(0) || oneTouch || lockLeftClick)
        {

            // Fires only once the press is older than the double-click time, so the first 0.33 s
            // of a hold raises nothing.
            if (timeSinceLastLeftClick >= leftClickThreshold && OnLeftClickHold != null)
            {
                OnLeftClickHold();
            }

            // Dragging starts when the pointer is more than clickDragThreshold pixels from the
            // press position, and stays on until a left or right release.
            if (Vector2.Distance(mousePosition, mouseStartClickPosition) > clickDragThreshold)
            {
                if (OnLeftClickStartDrag != null)
                    OnLeftClickStartDrag();

                dragging = true;

            }

            if (dragging)
            {
                if (OnLeftClickDrag != null)
                    OnLeftClickDrag();
            }
        }





        // A release comes from the button itself, from a single touch ending, or from a middle
        // press that switched the latch off.
        if (Input.GetMouseButtonUp(0) || oneTouchUp || (middleClickDown && !lockLeftClick))
        {
            mouseMoved = false;
            mouseStartClickPosition = Vector3.one;
            // Fires only for a press released within the double-click time and not already counted
            // as a double or triple click. A longer press raises only OnLeftClickRelease.
            if (timeSinceLastLeftClick < leftClickThreshold && !doubleLeftClicked)
            {
                if (OnLeftClick != null)
                    OnLeftClick();
            }
            


            if (OnLeftClickRelease != null)
                OnLeftClickRelease();

            dragging = false;
            lockLeftClick = false;
        }

        // Right clicks follow the left-click rules but have no triple click, because the count
        // resets after a double. A right press also clears the middle-button latch without raising
        // a left release.
        if (Input.GetMouseButtonDown(1))
        {
            rightClickCountSinceThreshold++;

            if (OnRightClickDown != null)
                OnRightClickDown();


            if (timeSinceLastRightClick < rightClickThreshold && !mouseMoved && rightClickCountSinceThreshold == 2)
            {
                if (OnRightDoubleClick != null)
                    OnRightDoubleClick();

                doubleRightClicked = true;
                rightClickCountSinceThreshold = 0;
            }

            timeSinceLastRightClick = 0;
            mouseStartClickPosition = mousePosition;
            lockLeftClick = false;
        }

        if (Input.GetMouseButton(1))
        {

            if (timeSinceLastRightClick >= rightClickThreshold && OnRightClickHold != null)
            {
                OnRightClickHold();
            }

            if (Vector2.Distance(mousePosition, mouseStartClickPosition) > clickDragThreshold)
            {
                // Shares the dragging flag with the left button, so either release ends it.
                dragging = true;

            }

            if (dragging)
            {
                if (OnRightClickDrag != null)
                    OnRightClickDrag();
            }
        }

        if (Input.GetMouseButtonUp(1))
        {
            mouseMoved = false;
            mouseStartClickPosition = Vector3.one;
            if (timeSinceLastRightClick < rightClickThreshold && !doubleRightClicked)
            {
                if (OnRightClick != null)
                    OnRightClick();
            }


            if (OnRightClickRelease != null)
                OnRightClickRelease();

            dragging = false;

        }

        if (Input.GetMouseButtonUp(2))
        {
            mouseMoved = false;
            mouseStartClickPosition = Vector3.one;

            if (OnMiddleClick != null)
                OnMiddleClick();
        }


        // Buttons 0 to 4 are checked every frame, independently of the click logic above.
        for (int i = 0; i < 5; i++)
        {
            if (Input.GetMouseButtonDown(i))
            {
                if (OnMouseButtonDownEvent != null)
                    OnMouseButtonDownEvent(i);
            }
        }

        // The scroll wheel is sent out as the named hotkeys "Zoom In MouseWheel" and "Zoom Out
        // MouseWheel".
        if (Input.mouseScrollDelta.y > 0)
        {
            if (OnHotkeyPressed != null)
                OnHotkeyPressed("Zoom In MouseWheel");
        }

        if (Input.mouseScrollDelta.y < 0)
        {
            if (OnHotkeyPressed != null)
                OnHotkeyPressed("Zoom Out MouseWheel");
        }

        if (Input.GetKeyDown(KeyCode.Escape) || Input.touchCount == 2)
        {
            if (OnCancel != null)
                OnCancel();
        }


        if (Input.GetKeyDown(KeyCode.Delete))
        {
            if (OnDelete != null)
                OnDelete();

            if (OnHotkeyPressed != null)
                OnHotkeyPressed("Delete");
        }

        // Read before the hotkey matching below, which compares these flags with each binding.
        CtrlHeld = Input.GetKey(KeyCode.LeftControl) || Input.GetKey(KeyCode.RightControl);
        ShiftHeld = Input.GetKey(KeyCode.LeftShift) || Input.GetKey(KeyCode.RightShift);
        AltHeld = Input.GetKey(KeyCode.LeftAlt) || Input.GetKey(KeyCode.RightAlt) || Input.GetKey(KeyCode.AltGr);

        if (Input.GetKeyDown(KeyCode.LeftShift) || Input.GetKeyDown(KeyCode.RightShift))
        {
            if (OnShiftDown != null)
                OnShiftDown();
        }

        if (Input.GetKeyUp(KeyCode.LeftShift) || Input.GetKeyUp(KeyCode.RightShift))
        {
            if (OnShiftUp != null)
                OnShiftUp();
        }

        if (Input.GetKeyDown(KeyCode.LeftControl) || Input.GetKeyDown(KeyCode.RightControl))
        {
            if (OnCtrlDown != null)
                OnCtrlDown();
        }

        if (Input.GetKeyUp(KeyCode.LeftControl) || Input.GetKeyUp(KeyCode.RightControl))
        {
            if (OnCtrlUp != null)
                OnCtrlUp();
        }

        if (Input.GetKeyDown(KeyCode.KeypadEnter) || Input.GetKeyDown(KeyCode.Return))
        {
            if (OnEnter != null)
                OnEnter();
        }

        if (mouseMoved)
        {
            if (OnMouseMoved != null)
                OnMouseMoved();
        }


        // Tests each binding of each assigned function. While a text box is active, only bindings
        // marked WorksInTextField are tested. Holdable bindings fire every frame the key is held,
        // others only in the frame the key goes down. Modifiers must match exactly, so Ctrl+S
        // doesn't fire while Ctrl+Shift+S is held.
        if (Input.anyKey)
        {
            foreach (string hkeyCode in HotkeyManager.AssignedHotkeys)
            {
                foreach (var hotkey in HotkeyManager.HotkeysForFunction(hkeyCode))
                {
                    if (hotkey == null)
                        continue;

                    if (!TextBoxActive.isInTextbox || (TextBoxActive.isInTextbox && hotkey.WorksInTextField))
                    {

                        if (hotkey.Holdable)
                        {
                            if (Input.GetKey(hotkey.Key) && CtrlHeld == hotkey.Ctrl && ShiftHeld == hotkey.Shift && AltHeld == hotkey.Alt)
                            {
                                if (OnHotkeyPressed != null)
                                    OnHotkeyPressed(hkeyCode);
                            }
                        }
                        else
                        {
                            if (Input.GetKeyDown(hotkey.Key) && CtrlHeld == hotkey.Ctrl && ShiftHeld == hotkey.Shift && AltHeld == hotkey.Alt)
                            {
                                Debug.Log("Hotkey pressed! " + hkeyCode);
                                if (OnHotkeyPressed != null)
                                    OnHotkeyPressed(hkeyCode);
                            }
                        }
                        
                    }
                }
            }
        }

        // Saved last, so the next update measures movement against this frame's position.
        prevMousePosition = mousePosition;
    }

   


    /// <summary>
    /// Finds the first assigned function with this name and returns true if any of its bindings is
    /// held with exactly matching modifiers. Text box state is not considered here.
    /// </summary>
    public static bool HotkeyHeldDown(string hotkey)
    {
        foreach (string hkeyCode in HotkeyManager.AssignedHotkeys)
        {
            if (hkeyCode == hotkey)
            {
                foreach (var hkey in HotkeyManager.HotkeysForFunction(hkeyCode))
                {
                    if (Input.GetKey(hkey.Key) && CtrlHeld == hkey.Ctrl && ShiftHeld == hkey.Shift && AltHeld == hkey.Alt)
                    {
                        return true;
                    }
                }

                return false;
            }
        }

        return false;
    }

    void ProcessHotkeyAppButton(extOSC.OSCMessage message)
    {
        Debug.Log("Processing input: ");
        // requireConfirmation is turned off only for the dispatch below and turned back on
        // afterwards.
        ContentLinkManager.requireConfirmation = false;

        // Matches the message's string value against each binding's AppID. Every matching binding
        // raises OnHotkeyPressed, under the same text box rule as keyboard hotkeys.
        if (extOSC.OSCUtilities.ToString(message, out string value))
        {
            foreach (string hkeyCode in HotkeyManager.AssignedHotkeys)
            {
                foreach (var hkey in HotkeyManager.HotkeysForFunction(hkeyCode))
                {
                    if (!TextBoxActive.isInTextbox || (TextBoxActive.isInTextbox && hkey.WorksInTextField))
                    {
                        if (hkey.AppID == value)
                        {
                            if (OnHotkeyPressed != null)
                                OnHotkeyPressed(hkeyCode);
                        }
                    }
                }
            }
            
        }


        ContentLinkManager.requireConfirmation = true;
    }

    /// <summary>
    /// Raises OnHotkeyPressed with data as the function name, with ContentLinkManager confirmation
    /// turned off while the handlers run.
    /// </summary>
    public static void ExternalHotkeyPress(string data)
    {
        ContentLinkManager.requireConfirmation = false;
        if (OnHotkeyPressed != null)
            OnHotkeyPressed(data);

        ContentLinkManager.requireConfirmation = true;

    }
    
}
