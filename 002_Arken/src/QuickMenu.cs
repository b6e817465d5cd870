/*
 * Floating quick-access menu that appears beside the map while content is selected. Its visibility
 * follows the selection and the Ctrl and Shift keys. Update keeps it next to the top-left of the
 * map and out of the open side menus. The menu starts collapsed: ResetMenu shows a set number of
 * visible items plus a start button. ActivateMenu expands it to every visible item. The n-th child
 * lines up with the settings panel's entry for order n.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;

public class QuickMenu : MonoBehaviour
{
    public GameObject menuStart;
    public MapQuickAccessMenuSettingsPanel settingsMenu;

    [Header("Menu Items")]
    public List<GameObject> menuItems;
    public GameObject shortcutBtn;
    public GameObject linkBtn;

    private void Start()
    {
        // Starts collapsed and hidden; it first appears when the selection changes or a modifier
        // key is released.
        ResetMenu();
        SelectedContentManager.OnContentSelectionListUpdated += ContentSelectedChanged;

        //Shortcut binds
        InputManager.OnCtrlDown += HideMenu;
        // Holding Ctrl or Shift hides the menu; releasing either re-checks the selection rather
        // than simply showing it.
        InputManager.OnShiftDown += HideMenu;
        InputManager.OnCtrlUp += ShowMenu;
        InputManager.OnShiftUp += ShowMenu;
        T3ShortcutManager.OnUpdateShortcuts += ShowShortcutBtn;
        HideMenu();
    }

    private void Update()
    {
        try
        {
            if (CanvasManager.PopupCanvas == null)
            {
                // Without the popup canvas it just sits at the screen centre.
                transform.position = new Vector3(Screen.width / 2, Screen.height / 2, 0);
                return;
            }
            // Projects the map's top-left corner to the screen and lifts it by 150 canvas units
            // scaled by the canvas.
            Vector2 tileHolderToScreenCoords = MapRaycast.MapToScreen(TileHolder.instance.TopLeftExtents, CameraManagement.GetCamera(CameraManagement.Cameras.Main)) + new Vector2(0f, 150f * CanvasManager.PopupCanvas.localScale.x);

            float xToUse = 0;
            // Left limit is the width of the open side menus: e.g. tier 1 expanded (450), tier 2
            // open and collapsed (150) and tier 3 open (800) give 1400.
            xToUse += ExpandContractSideMenu.instance.t1Collapsed ? 150 : 450;
            if (ExpandContractSideMenu.instance.T2MenuOpen)
            {
                xToUse += ExpandContractSideMenu.instance.t2Collapsed ? 150 : 450;
            }
            if (ExpandContractSideMenu.instance.T3MenuOpen)
            {
                xToUse += 800f;
            }

            // x is kept between the side menus and 940 units short of the canvas's right edge; y
            // between 200 and 2000. All limits are scaled by the canvas.
            float newX = Mathf.Clamp(tileHolderToScreenCoords.x, xToUse * CanvasManager.PopupCanvas.localScale.x, (CanvasManager.PopupCanvas.transform.GetComponent<RectTransform>().sizeDelta.x - 940f) * CanvasManager.PopupCanvas.localScale.x);
            float newY = Mathf.Clamp(tileHolderToScreenCoords.y, 200f * CanvasManager.PopupCanvas.localScale.x, 2000f * CanvasManager.PopupCanvas.localScale.x);
            transform.position = new Vector2(newX, newY);
        }
        catch (Exception ex)
        {
            // Logs the objects this method depends on before rethrowing, to show which one was
            // missing.
            Debug.Log("Quick Access menu crash!");
            Debug.Log("Tileholder: " + TileHolder.instance);
            Debug.Log("Main cam: " + CameraManagement.GetCamera(CameraManagement.Cameras.Main));
            Debug.Log("Side menu: " + ExpandContractSideMenu.instance);
            Debug.Log("Popup canvas: " + CanvasManager.PopupCanvas);
            Debug.Log("Mouse screen: " + InputManager.MouseScreen);
            Debug.Log("This object: " + gameObject);
            Debug.Log("STACK: " + ex.StackTrace);
            throw ex;
        }
    }

    void HideMenu()
    {
        gameObject.SetActive(false);
    }

    void ShowMenu()
    {
        ContentSelectedChanged();
    }

    void ShowShortcutBtn()
    {
        shortcutBtn.SetActive(T3ShortcutManager.Shortcuts.Count > 0);
    }

    void ContentSelectedChanged()
    {
        // Shown only with something selected, Ctrl not held, and neither build mode nor tile
        // placement active.
        gameObject.SetActive(SelectedContentManager.NoOfSelectedContent != 0 && !InputManager.CtrlHeld && !SelectedContentManager.BuildMode && !PlaceMapTile.isPlacingTile);
        if (!gameObject.activeSelf)
        {
            // Hiding also collapses it, so it reopens in its start state.
            ResetMenu();
        }

        // The link button is for a single selection that is not a built-in asset.
        linkBtn.SetActive(SelectedContentManager.NoOfSelectedContent == 1 && !LoadedTiles.IsBuiltInAsset(SelectedContentManager.CurrentlySelectedPreset));
    }

    public void ActivateMenu()
    {
        StartCoroutine(ActivateMenuOneFrameDelay());
    }

    /// <summary>
    /// Waits one frame, then hides the start button and shows every child whose setting is visible;
    /// the last child is never touched by the loop.
    /// </summary>
    IEnumerator ActivateMenuOneFrameDelay()
    {
        yield return null;
        menuStart.SetActive(false);
        for (int i = 0; i < transform.childCount - 1; i++)
        {
            if (settingsMenu.SettingForOrder(i) == null)
            {
                continue;
            }
            if (!settingsMenu.SettingForOrder(i).Visible)
            {
                continue;
            }

            transform.GetChild(i).gameObject.SetActive(true);
        }
        shortcutBtn.SetActive(T3ShortcutManager.Shortcuts.Count > 0);
    }

    /// <summary>
    /// Shows the first noOfQuickMenuVisiblebyDefault visible items. Each hidden setting stretches
    /// the loop by one, so the count counts only visible ones.
    /// </summary>
    public void ResetMenu()
    {
        menuStart.SetActive(true);
        foreach (GameObject o in menuItems)
        {
            o.SetActive(false);
        }

        int count = 0;
        // Example: with 3 by default and the setting for 1 hidden, count becomes 1 and children 0,
        // 2 and 3 are shown. The end leaves out the last child, or the last two while the link
        // button is active.
        for (int i = 0; i < Mathf.Min(MapOptions.noOfQuickMenuVisiblebyDefault + count, transform.childCount - (linkBtn.activeSelf ? 2 : 1)); i++)
        {
            if (settingsMenu.SettingForOrder(i) == null)
            {
                continue;
            }
            if (settingsMenu.SettingForOrder(i).Visible)
            {
                transform.GetChild(i).gameObject.SetActive(true);
            }
            else
            {
                count++;
            }
        }

        // When the default count already covers all items there is nothing left to expand, so the
        // start button goes.
        if (MapOptions.noOfQuickMenuVisiblebyDefault >= menuItems.Count)
        {
            menuStart.SetActive(false);
        }

        shortcutBtn.SetActive(T3ShortcutManager.Shortcuts.Count > 0);
    }
}
