/*
 * Hides a DrasavoUIImage by setting its alpha to 0 at Start and on pointer exit, and sets it to
 * finalAlpha while hovered; the RGB channels are kept each time.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class RevealOnHover : MonoBehaviour, IPointerEnterHandler, IPointerExitHandler
{
    /// <summary>
    /// Alpha in Unity's 0 to 1 range, used while hovered.
    /// </summary>
    public float finalAlpha;

    void Start()
    {
        var currentCol = GetComponent<DrasavoUIImage>().color;
        GetComponent<DrasavoUIImage>().color = new Color(currentCol.r, currentCol.g, currentCol.b, 0);
    }

    public void OnPointerEnter(PointerEventData eventData)
    {
        var currentCol = GetComponent<DrasavoUIImage>().color;
        GetComponent<DrasavoUIImage>().color = new Color(currentCol.r, currentCol.g, currentCol.b, finalAlpha);
    }

    public void OnPointerExit(PointerEventData eventData)
    {
        var currentCol = GetComponent<DrasavoUIImage>().color;
        GetComponent<DrasavoUIImage>().color = new Color(currentCol.r, currentCol.g, currentCol.b, 0);
    }
}
