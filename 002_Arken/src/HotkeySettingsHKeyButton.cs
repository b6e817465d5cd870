/*
 * One assigned key shown under a hotkey function row. Removing it calls DefaultProfileTest first,
 * then removes the key from the current profile, raises the removed notice only when that removal
 * succeeded, and always asks the parent row to rebuild its key list.
 */
using UnityEngine;
using TMPro;

public class HotkeySettingsHKeyButton : MonoBehaviour
{
    string myFunction;
    public DrasavoText myText;
    HotkeyManager.Hotkey myHotkey;
    HotkeySettingsButton myParentBtn;

    public void Initialize(string function, HotkeyManager.Hotkey hotkey, HotkeySettingsButton p)
    {
        myFunction = function;
        myHotkey = hotkey;
        myParentBtn = p;
        // The label is the hotkey's ToString text, set once here.
        myText.Text = hotkey.ToString();
    }

    public void RemoveHotkey()
    {
        // Editing Default first switches to a numbered copy, as AssignHotkey does.
        HotkeyManager.DefaultProfileTest();
        if(HotkeyManager.Profile.RemoveHotkey(myFunction, myHotkey))
        {
            HotkeyManager.TriggerHotkeyRemoved(myFunction);
        }
        myParentBtn.Refresh();
    }
}
