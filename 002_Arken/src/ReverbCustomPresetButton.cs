/*
 * Button row for one saved reverb preset: Initialize stores the preset and its window and shows
 * the name, and SelectPreset passes the preset to the window. A right-click opens a menu whose
 * Select and Delete entries carry the preset as command data for handlers elsewhere.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;
using TMPro;

public class ReverbCustomPresetButton : MonoBehaviour, IPointerClickHandler
{
    DrasavoReverbPreset myPreset;

    ReverbWindowUI myWindow;

    public void Initialize(DrasavoReverbPreset preset, ReverbWindowUI window)
    {
        myPreset = preset;
        myWindow = window;
        GetComponent<TextButton>().Text = preset.Name;
    }

    public void SelectPreset()
    {
        myWindow.SelectPreset(myPreset);
    }

    #region Right Clicking
    public void OnPointerClick(PointerEventData eventData)
    {
        if (eventData.button == PointerEventData.InputButton.Right)
        {

            RightClickMenu2 c = UIUtilities.RightClickMenu( "Reverb options");
            c.SetCustomButton("Select", new RightClickProperty("select reverb preset", new ContentItem("", myPreset, false)));
            c.SetCustomButton("Delete", new RightClickProperty("delete reverb preset", new ContentItem("", myPreset, false)));
        }
    }
    #endregion
}
