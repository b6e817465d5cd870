/*
 * Drives one on-screen window from a shared ArkenWindow state object that holds its name, type,
 * size, position, and its fullscreen and minimised flags. Initialize finds or builds that state
 * and registers it with WindowManager, so it must run before any other method that reads the
 * window field. From then on, resizing, moving and fullscreen toggles write to both the
 * RectTransform and the state. Size and position are also saved to the config under keys built
 * from windowName. Sibling order keeps the active window on top, and closing goes through the
 * state rather than destroying the object here.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class ArkenWindowUI : MonoBehaviour, IPointerDownHandler
{
    /// <summary>
    /// Shared state for this window; it stays null until Initialize runs.
    /// </summary>
    ArkenWindow window;

    RectTransform myTransform;
    public ArkenText headerText;
    public ArkenUIRawImage headerIcon;
    public RectTransform resizer;
    public ArkenUIImage resizerIcon;
    public ArkenUIImage fullscreenImage;
    public Sprite fullscreenIcon;
    public Sprite windowedIcon;

    public string windowName;
    public string windowType;
    /// <summary>
    /// Indexed by UISettings.UISize, so both size lists need an entry for every UI size index in
    /// use.
    /// </summary>
    public List<Vector2> minSize;
    public List<Vector2> defaultSize;

    public bool startsFullscreen = false;

    /// <summary>
    /// When set, its saved position replaces the config position in a newly created window state.
    /// </summary>
    public PersistentMovableUI uiPositionIndicator;

    /// <summary>
    /// Raised only after a drag-resize finishes, not on programmatic size changes.
    /// </summary>
    public event VoidEvent OnWindowSizeChanged;

    public void Initialize(string fileName = "")
    {
        Debug.Log("Window opened: " + this.windowName + " -- " + fileName);
        // A window opened from a file is keyed by the file name, so reopening it picks up the
        // state it kept earlier.
        window = WindowManager.GetWindowStateForWindowName(string.IsNullOrEmpty (fileName) ? this.windowName : fileName, this.windowType);
        if (window == null)
        {
            // With nothing saved, the config falls back to (-1000, 950) and to the default size
            // for the current UI size.
            Vector3 position = new Vector3 (ConfigFileManager.GetVariable (this.windowName + "WindowPosX", -1000f), ConfigFileManager.GetVariable (this.windowName + "WindowPosY", 950f));
            transform.position = position;
            if(uiPositionIndicator != null)
            {
                // The transform has already been placed at the config position; only the stored
                // state takes the indicator's position.
                position = uiPositionIndicator.SavedPosition;
            }
            window = new ArkenWindow (string.IsNullOrEmpty(fileName) ? this.windowName : fileName, this.windowType, startsFullscreen, position, new Vector2(ConfigFileManager.GetVariable(this.windowName + "WindowSizeX", defaultSize[UISettings.UISize].x), ConfigFileManager.GetVariable(this.windowName + "WindowSizeY", defaultSize[UISettings.UISize].y)), minSize);
        }

        if (headerText != null)
        {
            headerText.Text = window.WindowName;
        }

        // The icon is looked up by windowName; if no icon exists with that name, the window type
        // picks a fallback and anything else gets the generic icon.
        var resource = Resources.Load("Textures/WindowIcons/" + this.windowName) as Texture2D;
        if(resource == null)
        {
            if (windowType == "note")
            {
                resource = Resources.Load("Textures/WindowIcons/Notes") as Texture2D;
            }
            else if (windowType == "sfx palette")
            {
                resource = Resources.Load("Textures/WindowIcons/SFX Palettes") as Texture2D;
            }
            else
            {
                resource = Resources.Load("Textures/WindowIcons/Generic Window") as Texture2D;
            }
        }


        if (headerIcon != null)
        {
            headerIcon.texture = resource;
        }

        myTransform = GetComponent<RectTransform> ();

        WindowManager.RegisterWindow(this.window, this.gameObject);

        // OnDestroy removes this handler again, so a destroyed window never receives the static
        // event.
        UISettings.OnUISizeChanged += ResizeUI;

        // Both branches set anchors, the stored fullscreen flag, the icon and the tooltip text, so
        // the stored flag decides the first layout.
        if (!window.IsFullScreen)
        {
            UnFullScreen();
        }
        else
        {
            FullScreen();
        }

        BringToFront();

        // Deferred so that child layouts built during instantiation are settled before the
        // rebuild.
        StartCoroutine(RefreshLayout());
    }

    private IEnumerator RefreshLayout()
    {
        // Waits two frames before rebuilding the layout.
        yield return null;
        yield return null;

        LayoutRebuilder.ForceRebuildLayoutImmediate(transform as RectTransform);
    }

    public ArkenWindow Window
    {
        get
        {
            return this.window;
        }
    }

    /// <summary>
    /// With no state yet, this only hides the object; with a state, the close is passed to the
    /// state.
    /// </summary>
    public void CloseWindow()
    {
        if (window != null)
        {
            window.CloseWindow();
        }
        else
        {
            this.gameObject.SetActive(false);
        }
    }

    public void ToggleWindowFullScreen()
    {
        if (!window.IsFullScreen)
        {
            FullScreen();
        }
        else
        {
            UnFullScreen();
        }
    }

    /// <summary>
    /// Moving to the first sibling places the hidden window behind all the others, so BringToFront
    /// has to lift it again when it is restored.
    /// </summary>
    public void Minimise()
    {
        window.SetMinimised(true);
        this.gameObject.SetActive(false);
        transform.SetAsFirstSibling();
    }

    public void UnFullScreen()
    {
        RectTransform rt = GetComponent<RectTransform>();

        // Centred anchors make sizeDelta equal to the real pixel size, which the stored size
        // assumes.
        rt.anchorMin = new Vector2(0.5f, 0.5f);
        rt.anchorMax = new Vector2(0.5f, 0.5f);

        // FullScreen adds this component to stretch the window between attach points; leaving it
        // on would keep stretching the window.
        AnchoredPanel anchorPanel = GetComponent<AnchoredPanel>();
        if (anchorPanel != null)
        {
            Destroy(anchorPanel);
            anchorPanel = null;
        }
        window.SetFullScreen(false);
        // Restores the size and position the window had before it went fullscreen.
        rt.sizeDelta = window.Size.ToVector2();
        rt.localPosition = window.Position.ToVector3();

        if (this.fullscreenImage != null)
        {
            fullscreenImage.sprite = fullscreenIcon;
            fullscreenImage.GetComponent<TooltipTextObject>().highlightText = "Set fullscreen";
        }

        BringToFront();

        // Unity cannot start a coroutine on an inactive object, so a hidden window skips the
        // delayed resize.
        if (this.gameObject.activeInHierarchy && this.gameObject.activeSelf)
        {
            StartCoroutine(SetSize());
        }
    }

    private void ResizeUI(float percentage)
    {
        if (this.gameObject.activeInHierarchy && this.gameObject.activeSelf)
        {
            // Resets to the default size for the new UI size index; any size the user dragged is
            // dropped from the state.
            window.SetSize(new SVector2(defaultSize[UISettings.UISize].x, defaultSize[UISettings.UISize].y));
            StartCoroutine(SetSize());
        }
    }

    private IEnumerator SetSize()
    {
        // Waits one frame so the anchor change has taken effect before the size is applied.
        yield return null;
        RectTransform rt = this.GetComponent<RectTransform>();
        
        // The size is clamped to 200..10000 and then floored; for example, a stored (150.7, 812.9)
        // becomes (200, 812).
        rt.sizeDelta = window.Size.ToVector2();

        //Clamp vector
        rt.sizeDelta = new Vector2(Mathf.Clamp(rt.sizeDelta.x, 200, 10000), Mathf.Clamp(rt.sizeDelta.y, 200, 10000));

        //Round down to whole numbers
        rt.sizeDelta = new Vector2(Mathf.FloorToInt(rt.sizeDelta.x), Mathf.FloorToInt(rt.sizeDelta.y));
        
        rt.localPosition = window.Position.ToVector3();
        UIUtilities.DoubleLayoutRefresh(transform as RectTransform);

        // Puts the resize handle back at its anchor after the window size changes.
        resizer.anchoredPosition = Vector2.zero;
    }

    public void FullScreen()
    {
        RectTransform rt = GetComponent<RectTransform> ();

        // Stretched anchors fill the parent; the AnchoredPanel then pulls the bottom and right
        // edges in to the attach points.
        rt.anchorMin = new Vector2 (0, 0);
        rt.anchorMax = new Vector2 (1, 1);

        AnchoredPanel anchorPanel = GetComponent<AnchoredPanel> ();
        if (anchorPanel == null)
        {
            anchorPanel = gameObject.AddComponent<AnchoredPanel> ();
        }
        // The z of the stored position is used as a screen number; only screen 0 has attach
        // points, and other screens get null.
        anchorPanel.bottomAnchor = WindowManager.BottomAttachPoint((int)window.Position.ToVector3().z);
        anchorPanel.rightAnchor = WindowManager.RightAttachPoint((int)window.Position.ToVector3().z);
        anchorPanel.useBottomAnchor = true;
        anchorPanel.useRightAnchor = true;
        anchorPanel.useLeftAnchor = true;
        anchorPanel.useTopAnchor = true;
        anchorPanel.ForceRefresh();

        window.SetFullScreen (true);
        if (this.fullscreenImage != null)
        {
            fullscreenImage.sprite = windowedIcon;
            fullscreenImage.GetComponent<TooltipTextObject>().highlightText = "Set windowed";
        }

        BringToFront();

        UIUtilities.RefreshLayoutOneFrameDelay((transform as RectTransform));
    }

    /// <summary>
    /// Returns true only when the window was already active and in its front slot. A true result
    /// leaves sibling order untouched, and the taskbar reads it as a request to minimise.
    /// </summary>
    public bool BringToFront()
    {
        if (window == null)
        {
            return false;
        }
        // On screen 0 the front slot is four from the end, so the last three siblings always stay
        // above any window there.
        if (window.Position.ToVector3().z == 0)
        {
            if (transform.GetSiblingIndex() == transform.parent.childCount - 4 && base.gameObject.activeSelf)
            {
                return true;
            }
            // With 10 children, for example, the window moves to index 6.
            transform.SetSiblingIndex(transform.parent.childCount - 4);
        }
        else
        {
            if (transform.GetSiblingIndex() == transform.parent.childCount - 1 && base.gameObject.activeSelf)
            {
                return true;
            }
            transform.SetAsLastSibling();
        }
        // False means the window was moved or is inactive, whether or not it was already in place.
        return false;
    }

    public void UpdateSize ()
    {
        // Called while the resize handle is dragged; fullscreen windows ignore it because their
        // size comes from the anchors.
        if (!window.IsFullScreen)
        {
            SetWindowScale(resizer.position);
            BringToFront();
            resizerIcon.color = UISettings.UISelectedColor;
            CursorManager.SetCursor(CursorManager.CursorHovering.ResizeableTopLeft);
        }
    }

    public void UpdateSizeComplete ()
    {
        if (!window.IsFullScreen)
        {
            UIUtilities.DoubleLayoutRefresh(myTransform);
        }
        // Snaps the dragged handle back to its anchor, because the window has now grown or shrunk
        // around it.
        resizer.anchoredPosition = Vector3.zero;
        SetResizeCursor(false);
        resizerIcon.color = UISettings.UIHighlightColor;

        //Save it to config (sort of a hack)
        ConfigFileManager.SetConfigVariable(this.windowName + "WindowSizeX", this.myTransform.sizeDelta.x);
        // The keys come from windowName, so every window opened from the same prefab shares one
        // saved size.
        ConfigFileManager.SetConfigVariable(this.windowName + "WindowSizeY", this.myTransform.sizeDelta.y);

        Debug.Log("Setting window size: " + myTransform.sizeDelta);

        if (OnWindowSizeChanged != null)
        {
            OnWindowSizeChanged();
        }
    }

    public void SetResizeCursor (bool resizeHovered)
    {
        CursorManager.SetCursor(resizeHovered ? CursorManager.CursorHovering.ResizeableTopLeft : CursorManager.CursorHovering.Normal);
        resizerIcon.color = resizeHovered ? UISettings.UIHighlightColor : UISettings.UILightColor;
    }

    public void SetWindowScale (Vector2 resizePosition)
    {
        // The handle sits at the lower edge, so its local y is negative and is flipped to get a
        // height.
        Vector2 pos = transform.InverseTransformPoint(resizePosition);
        // For example, a local point of (350, -220) with a minimum of (200, 150) gives a size of
        // (350, 220); smaller drags stop at the minimum.
        pos = new Vector2(Mathf.Max(pos.x, this.window.MinimumSize.x), Mathf.Max(-pos.y, this.window.MinimumSize.y));
        myTransform.sizeDelta = pos;
        window.SetSize(new SVector2(pos));
    }

    /// <summary>
    /// Sets the size on both the transform and the state without applying the minimum size or the
    /// clamping.
    /// </summary>
    public void SetWindowSizeDirectly(Vector2 size)
    {
        myTransform.sizeDelta = size;
        window.SetSize(new SVector2(size));
    }

    public void SetWindowPosition (Vector2 position)
    {
        if(window == null)
        {
            return;
        }
        if (!window.IsFullScreen)
        {
            // The current mouse screen index is stored as z, which BringToFront and FullScreen
            // later read.
            window.SetPosition (new SVector3 (new Vector3 (position.x, position.y, InputManager.MouseScreen)));
            BringToFront();
            //Save it to config (sort of a hack)
            ConfigFileManager.SetConfigVariable (this.windowName + "WindowPosX", position.x);
            ConfigFileManager.SetConfigVariable (this.windowName + "WindowPosY", position.y);
        }
    }

    public void OnPointerDown(PointerEventData eventData)
    {
        BringToFront();
    }

    public void CreateLink()
    {
        UIUtilities.CreateDraggable(new ContentItem("WINDOW|" + window.WindowName, window, false));
    }

    private void OnDestroy()
    {
        // The handler list is static, so it has to be unhooked before this object goes away.
        UISettings.OnUISizeChanged -= ResizeUI;
        if (window != null)
        {
            window.CloseWindow();
        }
    }
}
