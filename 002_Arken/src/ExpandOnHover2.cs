/*
 * Grows a UI element while the pointer is over it and restores it on exit, by changing its
 * RectTransform sizeDelta rather than its scale. Start records the starting size once and
 * subscribes to UISettings.OnUISizeChanged, so each UI size change recomputes baseScale from that
 * fixed size. Hover multiplies the current baseScale by expandAmount. Exit and disable write
 * baseScale back.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class ExpandOnHover2 : MonoBehaviour, IPointerEnterHandler, IPointerExitHandler
{
    /// <summary>Factor by which to expand relative to original panel size.</summary>
    public float expandAmount = 1.2f;

    /// <summary>
    /// Unscaled size captured in Start; rescaling always starts from it, so repeated UI size
    /// changes never compound.
    /// </summary>
    private Vector3 fullBaseScale;
    private Vector3 baseScale = Vector3.one;
    private Button myButton;
    /// <summary>
    /// Guards OnDisable: before Start runs, baseScale still holds Vector3.one and must not be
    /// written to the element.
    /// </summary>
    private bool started;

    void Start()
    {
        baseScale = new Vector3(((RectTransform)transform).sizeDelta.x, ((RectTransform)transform).sizeDelta.y);

        fullBaseScale = baseScale;
        started = true;

        myButton = GetComponent<Button>();

        UISettings.OnUISizeChanged += UISizeChanged;
        // Applied at once so the element starts at the current UI percentage; e.g. 0.8 turns a
        // 200x50 size into 160x40.
        UISizeChanged(UISettings.UIPercentage);
    }

    private void UISizeChanged(float percentage)
    {
        baseScale = fullBaseScale * percentage;
        ((RectTransform)transform).sizeDelta = baseScale;
    }

    /// <summary>
    /// Whenever the mouse enters the game object's collider.
    /// </summary>
    public void OnPointerEnter(PointerEventData eventData)
    {
        if (myButton != null)
        {
            if (myButton.interactable)
            {
                ((RectTransform)transform).sizeDelta = baseScale * expandAmount;
            }
        }
    }

    /// <summary>
    /// Whenever the mouse exits the collider.
    /// </summary>
    public void OnPointerExit(PointerEventData eventData)
    {
        if (expandAmount != 0 && myButton != null)
        {
            if (!myButton.interactable)
            {
                ((RectTransform)transform).sizeDelta = baseScale;
            }
            else
            {
                ((RectTransform)transform).sizeDelta = baseScale;
            }
        }
    }

    private void OnDisable()
    {
        if (!started)
        {
            return;
        }
        ((RectTransform)transform).sizeDelta = baseScale;
    }

    private void OnDestroy()
    {
        UISettings.OnUISizeChanged -= UISizeChanged;
    }
}
