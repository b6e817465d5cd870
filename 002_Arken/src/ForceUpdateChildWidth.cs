using UnityEngine;

/// <summary>
/// Keeps each child rect as wide as this one, so the note fields in an opened folder's nest follow
/// the note window's width when it is resized.
/// </summary>
public class ForceUpdateChildWidth : MonoBehaviour
{
    void LateUpdate()
    {
        RectTransform rt = transform as RectTransform;
        if (rt == null) return;

        float width = rt.rect.width;

        foreach (Transform child in transform)
        {
            RectTransform c = child as RectTransform;
            if (c != null) c.sizeDelta = new Vector2(width, c.sizeDelta.y);
        }
    }
}
