/*
 * One row in the hotkey settings list for a single hotkey function, showing the keys assigned to
 * it. Initialize stores the function, shows its label, builds the key buttons, and subscribes to
 * HotkeyManager's changed and removed events. Each change for this function rebuilds the key
 * buttons, and a removal of this function destroys the row. OnDestroy unsubscribes, and since each
 * Initialize call adds another subscription it should run only once per row.
 */
using System.Collections.Generic;
using UnityEngine;
using TMPro;
using UnityEngine.EventSystems;

public class HotkeySettingsButton : MonoBehaviour, IPointerClickHandler, IDragHandler
{
    public DrasavoText functionText;
    public Transform hotkeysHolder;

    string myFunction;

    public void Initialize(string function)
    {
        myFunction = function;
        functionText.Text = FunctionText(function);
        HotkeyChanged(function);
        HotkeyManager.OnHotkeyChanged += HotkeyChanged;
        HotkeyManager.OnHotkeyRemoved += HotkeyRemoved;

    }

    string FunctionText(string function)
    {
        // Slider functions are read as parts separated by "|": for "SLIDER|Volume|0.5" the label
        // is "Volume: 50". The value part is read with float.Parse, so a function string with
        // fewer than three parts or with text that is not a number throws.
        if (function.StartsWith("SLIDER"))
        {
            string[] split = function.Split('|');
            return split[1] + ": " + (float.Parse(split[2]) * 100).ToString();
        }

        return function;
    }

    void HotkeyChanged(string function)
    {
        if(function == myFunction)
        {
            // The child named "AddHotkeyBtn" is passed to ClearButtons along with the holder
            // before the key buttons are rebuilt.
            UIUtilities.ClearButtons(hotkeysHolder, "AddHotkeyBtn");
            List<HotkeyManager.Hotkey> keys = HotkeyManager.HotkeysForFunction(function);
            if (keys.Count == 0)
            {
                // With no keys assigned, the method returns before the layout refresh at the end.
                return;
            }

            foreach (HotkeyManager.Hotkey currentKey in keys)
            {
                if(currentKey == null)
                {
                    continue;
                }
                GameObject keyGO = Instantiate(Resources.Load("Prefabs/UI/Settings/HotkeySettingsHotkeyButton"), hotkeysHolder) as GameObject;
                // Each key button gets this row, so removing a key can call Refresh on it.
                keyGO.GetComponent<HotkeySettingsHKeyButton>().Initialize(myFunction, currentKey, this);
            }
        }

        // Any hotkey change, even for another function, queues a layout refresh of the parent
        // list.
        UIUtilities.RefreshLayoutOneFrameDelay(transform.parent as RectTransform);
    }

    void HotkeyRemoved(string function)
    {
        if(function == myFunction)
        {
            Destroy(gameObject);
        }
    }

    public void RemoveHotkey()
    {
        // Protected functions are cleared at once with no prompt; other functions ask for
        // confirmation first.
        if (HotkeyManager.IsProtected(myFunction))
        {
            ClearHotkey();
            return;
        }

        PromptManager.YesNoPrompt("Would you like to permanently delete the hotkey function:\n" + 
            myFunction, DeleteHotkey);
    }

    void ClearHotkey()
    {
        HotkeyManager.ClearHotkey(myFunction);
    }

    void DeleteHotkey(bool confirm)
    {
        if (confirm)
        {
            HotkeyManager.ClearHotkey(myFunction);
        }
    }

    public void AddNewHotkey()
    {
        PromptManager.HotkeyPrompt(myFunction);
    }

    public void Refresh()
    {
        HotkeyChanged(myFunction);
    }

    public void OnPointerClick(PointerEventData eventData)
    {
        if(eventData.button == PointerEventData.InputButton.Right)
        {
            RightClickMenu2 menu = UIUtilities.RightClickMenu("Hotkey");
            // The function is passed as the item's object with an empty path.
            menu.SetCustomButton("Copy URI string", new RightClickProperty("Get URI",
                new ContentItem("", myFunction)));

        }
    }

    private void OnDestroy()
    {
        HotkeyManager.OnHotkeyChanged -= HotkeyChanged;
        HotkeyManager.OnHotkeyRemoved -= HotkeyRemoved;
    }

    public void OnDrag(PointerEventData eventData)
    {
        // Any pointer button can start the drag; the payload is the function string with an
        // "HKEY|" prefix.
        UIUtilities.CreateDraggable("HKEY|" + myFunction);
    }
}
