/*
 * Runs one entry of a RightClickMenu2. It labels itself with the last |-separated segment of its
 * name and marks checked entries with a checkmark and bold text. On click it raises the static
 * OnButtonPressed with its RightClickProperty. At the end of the frame of Initialize it asks its
 * menu for deeper entries under its name. If there are any, hovering opens a child menu one level
 * down, and leaving removes it after a short delay unless the child is hovered.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.EventSystems;
using TMPro;

public class RightClickButton2 : MonoBehaviour, IPointerEnterHandler, IPointerExitHandler
{
    private string myName;
    private RightClickProperty myContent;
    private RightClickMenu2 myMenu;
    private TextMeshProUGUI myText;
    public GameObject subOptionsButton;
    public GameObject checkmark;
    /// <summary>
    /// Menu entries whose names extend myName with more | segments; null until CheckSubOptions
    /// runs.
    /// </summary>
    private Dictionary<string, RightClickProperty> mySubOptions;
    private GameObject mySubMenu;

    public static event RightClickPropertyEvent OnButtonPressed;
    public static event StringBoolEvent OnCheckmarkChange;

    public void Initialize(string name, RightClickProperty content, RightClickMenu2 menu)
    {
        myName = name;
        myMenu = menu;
        myContent = content;

        // The label is the text after the last |, e.g. "View|Sort|Name" shows Name; with no |,
        // LastIndexOf gives -1 and the whole name is used.
        var lastIndex = name.LastIndexOf('|') + 1;

        myText = GetComponent<TextMeshProUGUI>();
        GetComponent<TextButton>().Text = name.Substring(lastIndex);

        if (content == null)
        {
            checkmark.SetActive(false);
        }
        else
        {
            checkmark.SetActive(content.Checked);
            if (content.Checked)
            {
                GetComponent<TextButton>().textComponent.fontStyle |= FontStyles.Bold;
            }
        }
        
        if (content != null)
        {
            if (content.Tooltip != null)
            {
                gameObject.AddComponent<TooltipTextObject>().highlightText = content.Tooltip;
            }
            GetComponent<TextButton>().interactable = content.Interactive;
        }

        // Each instance subscribes to this static event, so OnDestroy must unsubscribe or
        // destroyed buttons would still receive checkmark changes.
        OnCheckmarkChange += SetCheckmarkStateInternal;

        StartCoroutine(CheckSubOptions()); //Delay 1 frame so that everything else gets filled first
    }

    private System.Collections.IEnumerator CheckSubOptions()
    {
        yield return new WaitForEndOfFrame();

        mySubOptions = myMenu.GetSubOptions(myName);
        subOptionsButton.SetActive(mySubOptions.Count > 0);

        if (mySubOptions.Count > 0 && myContent != null)
        {
            //If this button has suboptions, then it should be a multiselect, because you won't get any suboptions by clicking it
            myContent.SetMultiSelectable(true);
        }

        // Entries without content get no click listener, so clicking them neither raises
        // OnButtonPressed nor closes the menu.
        if (myContent != null)
        {
            GetComponent<DrasavoButton>().onClick.AddListener(Clicked);
        }
    }

    public void OnPointerEnter(PointerEventData eventData)
    {
        // mySubOptions is only filled at end of frame, so hovering before then finds it null and
        // opens nothing.
        if (mySubOptions == null || mySubOptions.Count == 0)
        {
            return;
        }

        if (mySubMenu != null)
        {
            mySubMenu.GetComponent<RightClickMenu2>().OnMenuClosed -= SubMenuClosed;
            Destroy(mySubMenu);
        }

        mySubMenu = Instantiate(GameObjectReference.instance.rightClickMenu, CanvasManager.PopupCanvas);
        // E.g. a 200-wide button at x 1700 with canvas scale 1 on a 1920-wide screen gives 1700 +
        // 300 = 2000 > 1920, so the submenu is placed left by 200 + 350 × UI percentage. Otherwise
        // it goes 320 × UI percentage to the right.
        if (transform.position.x + GetComponent<RectTransform>().sizeDelta.x * 1.5f * CanvasManager.PopupCanvas.GetComponent<Canvas>().scaleFactor > Screen.width)
        {
            mySubMenu.transform.position = transform.position + new Vector3((-GetComponent<RectTransform>().sizeDelta.x - 350.0f * UISettings.UIPercentage) * CanvasManager.PopupCanvas.GetComponent<Canvas>().scaleFactor, 60 * UISettings.UIPercentage, 0);
        }
        else
        {
            mySubMenu.transform.position = transform.position + new Vector3(320.0f * UISettings.UIPercentage * CanvasManager.PopupCanvas.GetComponent<Canvas>().scaleFactor, 60 * UISettings.UIPercentage, 0);
        }

        var subMenu = mySubMenu.GetComponent<RightClickMenu2>();
        // The level is one more than the number of | in myName, e.g. "View|Sort" gives 2, so only
        // names with two | become buttons there and deeper ones are stored.
        subMenu.Initialize(myName.Substring(myName.LastIndexOf('|') + 1), Utilities.NoOfCharactersInText(myName, '|') + 1);
        foreach (var key in mySubOptions.Keys)
        {
            subMenu.SetCustomButton(key, mySubOptions[key]);
        }

        mySubMenu.GetComponent<RightClickMenu2>().OnMenuClosed += SubMenuClosed;
        subMenu.RefreshLayout();
    }

    /// <summary>
    /// When a child submenu closes while the mouse is outside this button's menu, a menu at level 1
    /// or deeper destroys itself too, so nested submenus collapse while the root stays open.
    /// </summary>
    private void SubMenuClosed()
    {
        Vector2 v = myMenu.transform.InverseTransformPoint(InputManager.MousePosition);
        if (!((RectTransform)myMenu.transform).rect.Contains(v))
        {
            if (myMenu.MenuLevel >= 1)
            {
                Debug.Log(((RectTransform)myMenu.transform).rect.ToString() + " - " + v.ToString());
                Debug.Log(((RectTransform)myMenu.transform).rect.Contains(v));
                Debug.Log("Not in correct area");
                Destroy(myMenu.gameObject);
            }
        }
    }

    public void OnPointerExit(PointerEventData eventData)
    {
        if (mySubOptions.Count == 0)
        {
            return;
        }

        StartCoroutine(RemoveSubmenu());
    }

    private System.Collections.IEnumerator RemoveSubmenu()
    {
        // The 0.25 s wait lets the pointer move onto the submenu, whose hovered flag then keeps it
        // open.
        yield return new WaitForSeconds(0.25f);
        if (mySubMenu != null)
        {
            if (!mySubMenu.GetComponent<RightClickMenu2>().hovered)
            {
                mySubMenu.GetComponent<RightClickMenu2>().OnMenuClosed -= SubMenuClosed;
                Destroy(mySubMenu);
            }
        }
    }

    private void Clicked()
    {
        if (OnButtonPressed != null)
        {
            OnButtonPressed(myContent);
        }
        if (myContent != null)
        {
            // Multi-selectable entries leave the menu open so several options can be toggled in a
            // row; the others close every open menu through RightClickMenu2's static close event.
            if (!myContent.MultiSelectable)
            {
                RightClickMenu2.CloseMenuExternal();
            }
        }
        else
        {
            RightClickMenu2.CloseMenuExternal();
        }
    }

    /// <summary>
    /// Forces a right click menu button's action to be triggered without a click.
    /// </summary>
    public static void TriggerButtonClickedExternal(RightClickProperty item)
    {
        if (OnButtonPressed != null)
        {
            OnButtonPressed(item);
        }
    }
    
    /// <summary>
    /// Only buttons whose content Command matches change: they store the value and set the
    /// checkmark and bold flag to match, leaving other font styles untouched.
    /// </summary>
    private void SetCheckmarkStateInternal(string command, bool value)
    {
        if (myContent == null)
        {
            return;
        }
        if (command == myContent.Command)
        {
            myContent.SetCheckValue(value);
            checkmark.SetActive(value);
            if (value)
            {
                GetComponent<TextButton>().textComponent.fontStyle |= FontStyles.Bold;
            }
            else
            {
                GetComponent<TextButton>().textComponent.fontStyle &= ~FontStyles.Bold;
            }
        }
    }

    public static void SetCheckmarkState(string command, bool value)
    {
        if (OnCheckmarkChange != null)
        {
            OnCheckmarkChange(command, value);
        }
    }

    /// <summary>
    /// Returns true if this button has a submenu and that menu is open.
    /// </summary>
    public bool SubMenuOpen()
    {
        return mySubMenu != null;
    }

    /// <summary>
    /// Destroying a button also destroys its open submenu, unsubscribing first so SubMenuClosed is
    /// not called on this destroyed button.
    /// </summary>
    private void OnDestroy()
    {
        OnCheckmarkChange -= SetCheckmarkStateInternal;
        
        if (mySubMenu != null)
        {
            mySubMenu.GetComponent<RightClickMenu2>().OnMenuClosed -= SubMenuClosed;
            Destroy(mySubMenu);
        }
    }
}
