/*
 * While the pointer is over this label, the map background named by its text is previewed, and the
 * preview stops on exit.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using TMPro;

public class MapBackgroundSelectionPreview : MonoBehaviour,IPointerEnterHandler, IPointerExitHandler
{
    public TextMeshProUGUI myText;

    public void OnPointerEnter(PointerEventData eventData)
    {
        MapOptions.PreviewMapBackgroundTexture(myText.text);
    }

    public void OnPointerExit(PointerEventData eventData)
    {
        MapOptions.StopPreviewMapBackgroundTexture();
    }
}
