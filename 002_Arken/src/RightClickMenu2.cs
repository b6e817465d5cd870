/*
 * Builds and manages one level of a cascading right-click menu whose entry names are paths
 * separated by |. SetCustomButton creates a RightClickButton2 only for names whose | count equals
 * this menu's level. Deeper names are stored in buttonNames, where buttons later find their
 * submenu entries through GetSubOptions. Menus coordinate through static events: opening a menu
 * closes unhovered menus at the same or deeper level, clicks outside or cancel close a menu, and
 * CloseMenuExternal closes all of them. OnDestroy unsubscribes everything and raises OnMenuClosed.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

/// <summary>
/// It's not advised to use this directly unless you need a right click menu made up on the fly in specific situations.
/// Try using <see cref="UIUtilities.RightClickMenu(string)"/> instead.
/// </summary>
public class RightClickMenu2 : MonoBehaviour, IPointerEnterHandler, IPointerExitHandler
{
    public static event StringEvent OnButtonPressed;
    /// <summary>Closes all menus</summary>
    private static event VoidEvent OnCloseMenu;
    private static event IntEvent OnOpenMenu;
    public event VoidEvent OnMenuClosed;
    /// <summary>The launcher's name for RightClickMenuOpen.RCMenuOpen.</summary>
    public static bool rightClickMenuOpen => RightClickMenuOpen.RCMenuOpen;

    public Transform buttonList;
    public DrasavoText myHeadingText;

    /// <summary>
    /// Names added at this level or deeper, mapped to their content; for a repeated name the first
    /// content is kept.
    /// </summary>
    private Dictionary<string, RightClickProperty> buttonNames;
    private int level;
    public bool hovered;

    /// <summary>
    /// Must run before SetCustomButton, since it creates buttonNames. Announcing the level closes
    /// already open menus at this level or deeper unless they are hovered. This menu subscribes to
    /// events only a frame later, in EventSubscribe.
    /// </summary>
    public void Initialize(string headingText, int menuLevel = 0)
    {
        buttonNames = new Dictionary<string, RightClickProperty>();
        level = menuLevel;
        myHeadingText.Text = headingText;

        if (OnOpenMenu != null)
        {
            OnOpenMenu(level);
        }

        RefreshLayout();
        StartCoroutine(EventSubscribe());
    }

    public int MenuLevel
    {
        get
        {
            return level;
        }
    }
    
    private System.Collections.IEnumerator AdjustPosition()
    {
        yield return null;
        var size = GetComponent<RectTransform>().sizeDelta;
        // Clamps the menu in unscaled units within the display under the mouse: x from 0 to
        // display width minus menu width, y from menu height to display height. E.g. a 300-wide
        // menu at x 1800 on a 1920-wide display at scale 1 moves to 1620.
        float xPos = Mathf.Clamp(transform.position.x / CanvasManager.CanvasRaycaster.transform.localScale.x, 0, Display.displays[InputManager.MouseScreen].renderingWidth / CanvasManager.CanvasRaycaster.transform.localScale.x - size.x);
        float yPos = Mathf.Clamp(transform.position.y / CanvasManager.CanvasRaycaster.transform.localScale.y, size.y, Display.displays[InputManager.MouseScreen].renderingHeight / CanvasManager.CanvasRaycaster.transform.localScale.y);
        transform.position = new Vector3(xPos, yPos, 0) * CanvasManager.CanvasRaycaster.transform.localScale.x;
    }

    private System.Collections.IEnumerator EventSubscribe()
    {
        yield return null;
        // Removing before adding keeps exactly one subscription of each handler, even if
        // EventSubscribe runs more than once.
        InputManager.OnLeftClickDown -= TestMouseClick;
        InputManager.OnRightClickDown -= TestMouseClick;
        InputManager.OnCancel -= CloseMenu;
        OnCloseMenu -= CloseMenu;
        OnOpenMenu -= TestNewMenuOpen;
        InputManager.OnLeftClickDown += TestMouseClick;
        InputManager.OnRightClickDown += TestMouseClick;
        InputManager.OnCancel += CloseMenu;
        OnCloseMenu += CloseMenu;
        OnOpenMenu += TestNewMenuOpen;
    }

    public void RefreshLayout()
    {
        StartCoroutine(RefreshLayoutDelay());
    }

    /// <summary>
    /// Waiting a frame lets buttons added right after Initialize in the same frame be included
    /// before the layout is rebuilt and the position clamped.
    /// </summary>
    private System.Collections.IEnumerator RefreshLayoutDelay()
    {
        yield return null;
        LayoutRebuilder.ForceRebuildLayoutImmediate(this.transform as RectTransform);
        StartCoroutine(AdjustPosition());
    }

    /// <summary>
    /// Close this menu if something else is being opened and this menu is on the same level.
    /// </summary>
    private void TestNewMenuOpen(int val)
    {
        // E.g. opening a level-1 submenu closes other unhovered level-1 and level-2 menus but
        // keeps the level-0 root.
        if (val <= level && !hovered)
        {
            CloseMenu();
        }
    }

    /// <summary>
    /// Announces this menu's level again, closing other unhovered menus at the same or deeper
    /// level.
    /// </summary>
    public void SendMenuTest()
    {
        if (OnOpenMenu != null)
        {
            OnOpenMenu(level);
        }
    }
    
    public RightClickMenu2 AddDivider()
    {
        var item = Instantiate(GameObjectReference.instance.rightClickDivider, buttonList);
        item.transform.SetAsLastSibling();
        return this;
    }

    public void AddHeading(string headingText)
    {
        var item = Instantiate(GameObjectReference.instance.drasavoText, buttonList);
        var text = item.GetComponent<DrasavoText>();
        text.selectedTextSize = 2;
        text.Text = headingText;
        item.transform.SetAsLastSibling();
        AddDivider();
    }

    private void SetCustomButtonProperties(GameObject button, string buttonText, RightClickProperty content)
    {
        button.GetComponentInChildren<TMPro.TextMeshProUGUI>().text = buttonText;
        button.transform.SetAsLastSibling();

        // A repeated name destroys the new button, so the first content registered under that name
        // wins.
        if (buttonNames.ContainsKey(buttonText))
        {
            Destroy(button);
            return;
        }
        else
        {
            buttonNames.Add(buttonText, content);
        }

        //So some really flippin' odd stuff happens if this is in the GenericRightClick class rather than here.
        button.GetComponent<RightClickButton2>().Initialize(buttonText, content, this);
    }

    public RightClickMenu2 SetCustomButton(string buttonName, RightClickProperty content = null)
    {
        // E.g. in a level-0 menu "Edit|Copy" has one | and is only stored; its button appears when
        // the Edit button opens a level-1 submenu.
        if (Utilities.NoOfCharactersInText(buttonName, '|') != level && buttonNames.ContainsKey(buttonName) == false)
        {
            buttonNames.Add(buttonName, content);
            return this;
        }

        // Any name containing DIVIDER becomes a divider; dividers and headings never enter
        // buttonNames, so they can repeat.
        if (buttonName.Contains("DIVIDER"))
        {
            AddDivider();
            return this;
        }

        if (buttonName.StartsWith("--HEADING--"))
        {
            AddHeading(buttonName.Substring("--HEADING--".Length));
            return this;
        }

        var item = Instantiate(GameObjectReference.instance.rightClickButton, buttonList);
        SetCustomButtonProperties(item, buttonName, content);
        return this;
    }

    /// <summary>
    /// Without content, the button keeps its default interactive state.
    /// </summary>
    public void SetNonInteractiveButton(string buttonName, RightClickProperty content)
    {
        if (content != null)
        {
            content.SetInteractive(false);
        }

        SetCustomButton(buttonName, content);
    }

    public Dictionary<string, RightClickProperty> GetSubOptions(string name)
    {
        Dictionary<string, RightClickProperty> result = new Dictionary<string, RightClickProperty>();

        foreach(var key in buttonNames.Keys)
        {
            // E.g. for "Edit", the keys "Edit|Copy" and "Edit|Copy|Plain" match, while
            // "Editor|Open" fails because the text after "Edit" starts with "o".
            if(key.StartsWith(name))
            {
                //The associated charcters need to match, and the second discovered key should have the character | after this name.
                if ((Utilities.NoOfCharactersInText(key, '|') >= Utilities.NoOfCharactersInText(name, '|') + 1) && (key.Substring(name.Length).StartsWith("|")))
                {
                    result.Add(key, buttonNames[key]);
                }
            }
        }

        return result;
    }

    private void TestMouseClick()
    {
        var results = new List<RaycastResult>();
        if (CanvasManager.PopupCanvas == null)
        {
            Debug.Log("No popup canvas");
            return;
        }
        if (CanvasManager.PopupCanvas.GetComponent<GraphicRaycaster>() == null)
        {
            Debug.Log("No raycaster", CanvasManager.PopupCanvas.gameObject);
            return;
        }
        if (InputManager.PointerData() == null)
        {
            Debug.Log("No pointer data");
            return;
        }
        // A hit on this object, or on any object with the same name such as another clone of the
        // same menu prefab, keeps the menu open; any other click closes it.
        CanvasManager.PopupCanvas.GetComponent<GraphicRaycaster>().Raycast(InputManager.PointerData(), results);

        foreach (var raycast in results)
        {
            if (raycast.gameObject == gameObject || raycast.gameObject.name == gameObject.name)
            {
                return;
            }
        }

        CloseMenu();
    }

    public static void CloseMenuExternal()
    {
        if (OnCloseMenu != null)
        {
            OnCloseMenu();
        }
    }

    private void CloseMenu()
    {
        StartCoroutine(DestroyAfterOneFrame());
    }

    /// <summary>
    /// This is to play nicely with the button system, specifically the onclick event being invoked after the
    /// menu is destroyed due to mouse moving, as well as multiple events trying to fire at the same time.
    /// </summary>
    private System.Collections.IEnumerator DestroyAfterOneFrame()
    {
        yield return null;
        Destroy(gameObject);
    }

    private bool SubMenuOpen()
    {
        foreach(var button in buttonList.GetComponentsInChildren<RightClickButton2>())
        {
            if(button.SubMenuOpen())
            {
                return true;
            }
        }

        return false;
    }

    private void OnDestroy()
    {
        InputManager.OnLeftClickDown -= TestMouseClick;
        InputManager.OnRightClickDown -= TestMouseClick;
        InputManager.OnCancel -= CloseMenu;
        OnCloseMenu -= CloseMenu;
        OnOpenMenu -= TestNewMenuOpen;
        buttonNames = new Dictionary<string, RightClickProperty>();

        // Only the root menu clears the global open flag, so closing a submenu leaves it set.
        if (level == 0)
        {
            RightClickMenuOpen.RCMenuOpen = false;
        }

        // Raised last, after unsubscribing, so a parent button's SubMenuClosed can react.
        if (OnMenuClosed != null)
        {
            OnMenuClosed();
        }
    }

    /// <summary>
    /// hovered shields this menu from TestNewMenuOpen and lets RightClickButton2 keep a submenu
    /// open while the pointer is on it.
    /// </summary>
    public void OnPointerEnter(PointerEventData eventData)
    {
        hovered = true;
    }

    public void OnPointerExit(PointerEventData eventData)
    {
        hovered = false;
    }

    System.Collections.IEnumerator SubMenuCheck()
    {
        yield return null;
        yield return null;
        if (!SubMenuOpen())
        {
            Destroy(gameObject);
        }
    }
}
