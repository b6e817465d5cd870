/*
 * Switches every object in objs on or off together using one local flag, and mirrors that flag on
 * an attached DrasavoButton.
 */
using UnityEngine;

public class ToggleObjects : MonoBehaviour
{
    public GameObject[] objs;
    /// <summary>
    /// Starts true whatever the objects' real state is, so the first Toggle deactivates them all.
    /// </summary>
    bool isActive = true;
    private void Start()
    {
        if (GetComponent<DrasavoButton>())
        {
            // The button's initial state is read from the first object, so objs needs at least one
            // entry when a DrasavoButton is present.
            GetComponent<DrasavoButton>().toggledOn = objs[0].activeSelf;
            GetComponent<DrasavoButton>().RefreshButton();
        }
    }

    public void Toggle()
    {
        isActive = !isActive;
        foreach (var item in objs)
        {
            item.SetActive(isActive);
        }

        if (GetComponent<DrasavoButton>())
        {
            GetComponent<DrasavoButton>().toggledOn = isActive;
            GetComponent<DrasavoButton>().RefreshButton();
            Debug.Log("Button state: " + GetComponent<DrasavoButton>().toggledOn.ToString());
        }
    }
}
