/*
 * Scales the object by expandAmount while the pointer is over it and divides it back out on exit.
 * When a Button is attached, hovering a non-interactable button leaves its scale alone, and
 * leaving one snaps it to the scale captured in Start.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class ExpandOnHover : MonoBehaviour, IPointerEnterHandler, IPointerExitHandler
{
    private Vector3 baseScale = Vector3.one;
    public float expandAmount = 1.2f;

    private Button myButton;

    private void Start()
    {
        // Captured once, so exit and disable can restore this exact scale.
        baseScale = transform.localScale;
        myButton = GetComponent<Button>();
    }

    public void OnPointerEnter(PointerEventData eventData)
    {
        if (myButton != null)
        {
            if (myButton.interactable)
            {
                transform.localScale *= expandAmount;
            }
        }
        else
        {
            transform.localScale *= expandAmount;
        }
    }

    public void OnPointerExit(PointerEventData eventData)
    {
        // A zero factor would make the division invalid, so it is skipped.
        if (expandAmount != 0f)
        {
            if (myButton != null)
            {
                if (!myButton.interactable)
                {
                    // Snapping here avoids dividing a scale that was never multiplied on enter.
                    transform.localScale = baseScale;
                    return;
                }
                transform.localScale /= expandAmount;
            }
            else
            {
                transform.localScale /= expandAmount;
            }
        }
    }

    private void OnDisable()
    {
        transform.localScale = baseScale;
    }
}
