/*
 * Shows one saved colour as a swatch tied to a colour picker. Right-clicking the swatch opens a
 * menu whose Select button applies the colour to the picker and whose Delete button removes it
 * from the picker's presets and destroys the swatch. A static field keeps only one swatch
 * listening to the menu's buttons at a time.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class ColourPromptPreset : MonoBehaviour, IPointerDownHandler
{
    public Image i;
    Color myColor;
    AColorPicker picker;
    /// <summary>
    /// The one preset whose ProcessRightClick is attached to RightClickButton2.OnButtonPressed, so
    /// a menu button press reaches only the swatch that opened the menu.
    /// </summary>
    static ColourPromptPreset subscribed;

    public void Initialize(Color c, AColorPicker p)
    {
        myColor = c;
        i.color = c;
        picker = p;
    }

    public void SelectColour()
    {
        picker.SetColor(myColor);
    }

    public void Delete()
    {
        picker.RemoveColourPreset(myColor);
        Destroy(gameObject);
    }

    void ProcessRightClick(RightClickProperty p)
    {
        if (p.Command == "selectcolour")
        {
            SelectColour();
        }
        else if (p.Command == "deletecolour")
        {
            Delete();
        }

        // Detached after any command, including unrecognised ones, so each menu opening is
        // answered once.
        RightClickButton2.OnButtonPressed -= ProcessRightClick;
        if (subscribed == this) subscribed = null;
    }

    public void OnPointerDown(PointerEventData eventData)
    {
        if (eventData.button == PointerEventData.InputButton.Right)
        {
            var menu = UIUtilities.RightClickMenu("Colour options");
            menu.SetCustomButton("Select", new RightClickProperty("selectcolour"));
            menu.SetCustomButton("Delete", new RightClickProperty("deletecolour"));
            // Removes the earlier swatch's handler, then this swatch's own before re-adding it, so
            // repeated right-clicks never stack handlers.
            if (subscribed != null) RightClickButton2.OnButtonPressed -= subscribed.ProcessRightClick;
            RightClickButton2.OnButtonPressed -= ProcessRightClick;
            RightClickButton2.OnButtonPressed += ProcessRightClick;
            subscribed = this;
        }
    }

    private void OnDestroy()
    {
        RightClickButton2.OnButtonPressed -= ProcessRightClick;
        if (subscribed == this) subscribed = null;
    }
}
