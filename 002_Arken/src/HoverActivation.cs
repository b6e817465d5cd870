/*
 * Shows the object g while the pointer is over this element and hides it hoverLeaveTime seconds
 * after the pointer leaves. A matching hotkey toggles it instead. Entering also hides the targets
 * of the listed sibling hovers and flags the listed dropdowns, so only one hover menu is open at a
 * time.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using System.Collections;
using System.Collections.Generic;

public class HoverActivation : MonoBehaviour, IPointerEnterHandler, IPointerExitHandler
{
    public GameObject g;

    public bool hoverEnabled = true;

    /// <summary>
    /// The delay is in seconds before the menu closes after the pointer leaves.
    /// </summary>
    public float hoverLeaveTime = 0.75f;

    public bool hideOriginalButton;

    public string hoverOpenHotkey;

    public List<HoverActivation> otherHovers;
    public List<DrasavoDropdown> dropdownsInHover;

    public void OnPointerEnter(PointerEventData eventData)
    {
        if (!hoverEnabled)
        {
            return;
        }

        g.SetActive(true);

        if (hideOriginalButton && GetComponent<Image>() != null)
        {
            GetComponent<Image>().enabled = false;
        }

        foreach (HoverActivation h in otherHovers)
        {
            h.g.SetActive(false);
        }

        foreach (DrasavoDropdown d in dropdownsInHover)
        {
            d.dropdownHoverProtection = true;
        }

        // Cancels a pending CloseMenu, so re-entering within hoverLeaveTime keeps the menu open.
        this.StopAllCoroutines();
    }

    public void OnPointerExit(PointerEventData eventData)
    {
        // Runs even when hover is disabled, so a menu opened earlier still closes.
        StartCoroutine(CloseMenu());
    }

    /// <summary>
    /// Toggles the menu. When it is open it is hidden at once with no delay, and when it is closed
    /// the normal enter logic runs.
    /// </summary>
    private void ManualHover()
    {
        if (g.activeSelf)
        {
            g.SetActive(false);

            if (GetComponent<Image>() != null)
            {
                GetComponent<Image>().enabled = true;
            }
        }
        else
        {
            OnPointerEnter(InputManager.PointerData());
        }
    }

    IEnumerator CloseMenu()
    {
        yield return new WaitForSeconds(hoverLeaveTime);

        g.SetActive(false);

        if (GetComponent<Image>() != null)
        {
            GetComponent<Image>().enabled = true;
        }
    }

    private void ProcessHotkey(string hotkey)
    {
        if (hotkey == hoverOpenHotkey)
        {
            ManualHover();
        }
    }

    private void OnEnable()
    {
        // Subscribes only when a hotkey is set, and OnDisable unsubscribes under the same
        // condition, so the two always pair.
        if (!string.IsNullOrEmpty(hoverOpenHotkey))
        {
            InputManager.OnHotkeyPressed += ProcessHotkey;
        }
    }

    private void OnDisable()
    {
        // Disabling always hides the menu and restores the button image, so nothing stays open
        // once this element is gone.
        g.SetActive(false);

        if (GetComponent<Image>() != null)
        {
            GetComponent<Image>().enabled = true;
        }

        if (!string.IsNullOrEmpty(hoverOpenHotkey))
        {
            InputManager.OnHotkeyPressed -= ProcessHotkey;
        }
    }
}
