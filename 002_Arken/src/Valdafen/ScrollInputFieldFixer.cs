/*
 * Forwards scroll events from this UI object to a ScrollRect, by default the nearest ancestor that
 * has one, so the surrounding view keeps scrolling under the pointer.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;

namespace Valdafen
{
    public class ScrollInputFieldFixer : MonoBehaviour, IScrollHandler
    {
        ScrollRect _scrollRect;

        void Start()
        {
            // Skips the search when SetScrollRect was called before Start.
            if (_scrollRect == null)
            {
                Transform tx = transform.parent;

                while (tx.GetComponent<ScrollRect>() == null)
                {
                    tx = tx.parent;
                }

                _scrollRect = tx.GetComponent<ScrollRect>();
            }
        }

        public void SetScrollRect(ScrollRect r)
        {
            _scrollRect = r;
        }

        public void OnScroll(PointerEventData eventData)
        {
            _scrollRect.OnScroll(eventData);
        }
    }
}
