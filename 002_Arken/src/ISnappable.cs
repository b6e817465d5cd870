using UnityEngine;

/// <summary>
/// Something a dragged UI element can snap to.
/// </summary>
public interface ISnappable
{
    Rect GetRect();
    bool IsActive();
    Vector2 CanSnap(float xmin, float xmax, float ymin, float ymax);
}
