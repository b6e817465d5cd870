/*
 * Settings row that binds one overlay name to a dropdown and up to two colour pickers stored in
 * MapOptions, where the second colour uses the name with "Alt" appended, e.g. "Blocking" and
 * "BlockingAlt".
 */
using UnityEngine;
using TMPro;
using UnityEngine.UI;

public class MapOverlayOption : MonoBehaviour {

    public string myOverlay;
    public DrasavoDropdown selectedOption;

    public DrasavoColourSelector iconColour;
    public DrasavoColourSelector icon2Colour;
    public DrasavoUIImage myIcon;
    public DrasavoUIImage myIcon2;
    
    /// <summary>
    /// Reloads the stored values each time the row is shown, skipping any optional field left
    /// unassigned.
    /// </summary>
    void OnEnable() {
        int c = MapOptions.overlayState[myOverlay];
        selectedOption.value = c;
        if (iconColour != null)
        {
            iconColour.SetColour(MapOptions.overlayColor[myOverlay]);
        }

        if (icon2Colour != null)
        {
            icon2Colour.SetColour(MapOptions.overlayColor[myOverlay + "Alt"]);
        }

        if (myIcon != null)
        {
            myIcon.color = MapOptions.overlayColor[myOverlay];
        }

        if (myIcon2 != null)
        {
            myIcon2.color = MapOptions.overlayColor[myOverlay + "Alt"];
        }
    }

    public void OptionSelected(int val) {
        MapOptions.SetOverlaySetting(myOverlay, val);
    }

    public void SetOverlayColor()
    {
        // Opens the picker at the current colour; the chosen colour arrives in
        // ConfirmOverlayColor.
        iconColour.SelectColour(ConfirmOverlayColor, MapOptions.overlayColor[myOverlay]);
    }
    void ConfirmOverlayColor(Color c) {
        // Stores the colour under the overlay name and updates the preview icon if one is set.
        MapOptions.SetOverlayColour(myOverlay, c);
        if (myIcon != null)
        {
            myIcon.color = c;
        }
    }

    public void SetAltOverlayColour()
    {
        icon2Colour.SelectColour(ConfirmAltOverlayColour, MapOptions.overlayColor[myOverlay + "Alt"]);
    }
    void ConfirmAltOverlayColour(Color c)
    {
        MapOptions.SetOverlayColour(myOverlay + "Alt", c);
        if (myIcon2 != null)
        {
            myIcon2.color = c;
        }
    }


}
