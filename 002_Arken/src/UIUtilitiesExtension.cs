using UnityEngine;

/// <summary>
/// The extension forms of UIUtilities helpers, e.g. rect.RefreshLayoutOneFrameDelay() and
/// gameObject.ObjectTrueRadius(). UIUtilities is a MonoBehaviour and cannot hold extension
/// methods itself; each of these forwards to it.
/// </summary>
public static class UIUtilitiesExtension
{
    public static void RefreshLayoutOneFrameDelay(this RectTransform t)
    {
        UIUtilities.RefreshLayoutOneFrameDelay(t);
    }

    public static float ObjectTrueRadius(this GameObject g)
    {
        return UIUtilities.ObjectTrueRadius(g);
    }

    public static Vector2 MousePointToGridFullCorner(this Vector2 mousePoint)
    {
        return UIUtilities.MousePointToGridFullCorner(mousePoint);
    }

    public static Vector2 MousePointToGridHalfCorner(this Vector2 mousePoint)
    {
        return UIUtilities.MousePointToGridHalfCorner(mousePoint);
    }

    public static T As<T>(this Transform t) where T : Transform
    {
        return (T)t;
    }
}
