/*
 * Sends its configured hotkey string to InputManager whenever Pressed is called, for example from
 * a button.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Events;
using UnityEngine.EventSystems;

public class HotkeyFunctionButton : MonoBehaviour
{
    public string hotkey;

    public void Pressed()
    {
        InputManager.ExternalHotkeyPress(hotkey);
    }
}
