/*
 * Forwards every pointer click on this UI element to the linked bannerManager's
 * BannerRightclicked.
 */
using UnityEngine;
using UnityEngine.EventSystems;

public class BannerManagerRightClick : MonoBehaviour, IPointerClickHandler
{
    public BannerManager bannerManager;

    public void OnPointerClick(PointerEventData eventData) {
        bannerManager.BannerRightclicked(eventData);
    }
}
