/*
 * A right-click on a slider opens a menu with an "Assign Hotkey" entry. The entry carries a
 * ContentItem holding the slider name and current value.
 */
using UnityEngine;
using UnityEngine.EventSystems;

public class SliderValueHotkey : MonoBehaviour, IPointerClickHandler
{
    public string sliderName;
    
    public void OnPointerClick(PointerEventData eventData)
    {
        if (eventData.button == PointerEventData.InputButton.Right)
        {
            // The item string is pipe-separated, for example "SLIDER|Volume|0.5" for a slider
            // named Volume at 0.5.
            UIUtilities.RightClickMenu("Slider: " + sliderName).SetCustomButton("Assign Hotkey", new RightClickProperty("Assign Hotkey", new ContentItem(null, "SLIDER|" + sliderName + "|" + GetComponent<DrasavoSlider>().value, false)));
        }
    }
}
