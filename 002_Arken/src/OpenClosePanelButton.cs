/*
 * On click, finds a GameObject by name and enables or disables its Canvas according to open. If
 * openAtOrigin is set, it also moves the panel to the screen centre.
 */
using UnityEngine;
using UnityEngine.UI;

public class OpenClosePanelButton : MonoBehaviour
{
    public bool open;
    public string panelName;
    public bool openAtOrigin;

    // Start is called before the first frame update
    void Start()
    {
        GetComponent<Button>().onClick.AddListener(SetPanelState);
    }

    private void SetPanelState()
    {
        GameObject panel = GameObject.Find(panelName);
        if (panel != null)
        {
            panel.GetComponent<Canvas>().enabled = open;
            if (openAtOrigin)
            {
                // Screen.width / 2 is integer division, so on an odd width such as 1921 the centre
                // x is 960.
                panel.transform.position = new Vector2(Screen.width / 2, Screen.height / 2);
            }
        }
    }
}
