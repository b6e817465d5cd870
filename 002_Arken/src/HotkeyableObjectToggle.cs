using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Events;

/// <summary>
/// Toggles a set of GameObjects when its DrasavoButton is clicked or when InputManager sends a
/// hotkey command. It keeps the button's toggled state matching the first object's active state.
/// The click listener and the hotkey subscription are added in OnEnable and removed in OnDisable.
/// </summary>
public class HotkeyableObjectToggle : MonoBehaviour
{
    public GameObject[] objects;
    public string myHotkey;

    private void OnEnable()
    {
        // Requires a DrasavoButton on this object; without one this line throws before the null
        // check below.
        GetComponent<DrasavoButton>().onClick.AddListener(SetObjectStates);

        // If the objects differ in state, the button reflects only the first one.
        if(GetComponent<DrasavoButton>() && objects.Length > 0)
        {
            GetComponent<DrasavoButton>().toggledOn = objects[0].activeSelf;
            GetComponent<DrasavoButton>().RefreshButton();
        }

        InputManager.OnHotkeyPressed += ProcessHotkey;
    }

    private void OnDisable()
    {
        GetComponent<DrasavoButton>().onClick.RemoveListener(SetObjectStates);

        InputManager.OnHotkeyPressed -= ProcessHotkey;
    }

    void ProcessHotkey(string command)
    {
        // Commands must match exactly: with myHotkey set to "Map", only "Open Map", "Close Map" or
        // "Toggle Map" act, and anything else is ignored.
        if(command == "Open " + myHotkey)
        {
            foreach(GameObject o in objects)
            {
                o.SetActive(true);
            }

            SetButtonState();
        }
        else if (command == "Close " + myHotkey)
        {
            foreach (GameObject o in objects)
            {
                o.SetActive(false);
            }

            SetButtonState();
        }
        else if (command == "Toggle " + myHotkey)
        {
            foreach (GameObject o in objects)
            {
                // Each object flips on its own, so objects that started in different states stay
                // in different states.
                o.SetActive(!o.activeSelf);
            }

            SetButtonState();
        }
    }

    /// <summary>
    /// This is the click listener; it behaves the same as a Toggle command.
    /// </summary>
    public void SetObjectStates()
    {
        for (int i = 0; i < objects.Length; i++)
        {
            objects[i].SetActive(!objects[i].activeSelf);
        }

        SetButtonState();
    }

    void SetButtonState()
    {
        if (GetComponent<DrasavoButton>() && objects.Length > 0)
        {
            GetComponent<DrasavoButton>().toggledOn = objects[0].activeSelf;
            GetComponent<DrasavoButton>().RefreshButton();
        }
    }
}
