/*
 * One button in the screen list: Initialize labels it with the 1-based display number (no label
 * for the stream, -1) and disables it if the display is already active; clicking reports the
 * display number to the panel.
 */
using UnityEngine;
using UnityEngine.UI;

public class ScreenSelectionButton : MonoBehaviour
{
    DisplayManager.ActiveDisplay myDisplay;
    AddNewScreenPanel newScreenPanel;
    
    public DrasavoButton btn;
    public DrasavoText screenNumber;
    
    public void Initialize(DisplayManager.ActiveDisplay d, AddNewScreenPanel panel)
    {
        myDisplay = d;
        newScreenPanel = panel;

        if (d.DisplayNo != -1)
        {
            screenNumber.Text = (d.DisplayNo + 1).ToString();
        }

        if (d.Active)
        {
            btn.interactable = false;
        }
    }

    public void Selected()
    {
        newScreenPanel.SetSelectedScreen(myDisplay.DisplayNo);
    }
}
