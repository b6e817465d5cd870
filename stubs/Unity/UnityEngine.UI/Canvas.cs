// Stand-in for UnityEngine.Canvas, CanvasGroup, RenderMode and ICanvasRaycastFilter: the UI root's settings (nothing is drawn).
namespace UnityEngine
{
    public enum RenderMode { ScreenSpaceOverlay = 0, ScreenSpaceCamera = 1, WorldSpace = 2 }

    /// <summary>Lets a component refuse a UI raycast at a screen point.</summary>
    public interface ICanvasRaycastFilter
    {
        bool IsRaycastLocationValid(Vector2 sp, Camera eventCamera);
    }

    /// <summary>
    /// A UI root. A nested canvas takes render mode and camera from its root, and its sorting from its parent
    /// canvas unless overrideSorting is set.
    /// </summary>
    public sealed class Canvas : Behaviour
    {
        RenderMode m_RenderMode;
        Camera m_WorldCamera;
        int m_SortingOrder;
        int m_SortingLayerID;
        string m_SortingLayerName = "Default";
        float m_ScaleFactor = 1;
        float m_ReferencePixelsPerUnit = 100;

        public bool overrideSorting { get; set; }
        public int targetDisplay { get; set; }

        internal Canvas parentCanvas
        {
            get
            {
                Transform p = transform != null ? transform.parent : null;
                for (; p != null; p = p.parent)
                {
                    Canvas c = p.GetComponent<Canvas>();
                    if (c != null && c.enabled) return c;
                }
                return null;
            }
        }

        public bool isRootCanvas { get { return parentCanvas == null; } }
        public Canvas rootCanvas { get { Canvas c = this; for (Canvas p = parentCanvas; p != null; p = p.parentCanvas) c = p; return c; } }

        public RenderMode renderMode { get { return isRootCanvas ? m_RenderMode : rootCanvas.m_RenderMode; } set { m_RenderMode = value; } }
        public Camera worldCamera { get { return isRootCanvas ? m_WorldCamera : rootCanvas.m_WorldCamera; } set { m_WorldCamera = value; } }
        bool ownsSorting { get { return isRootCanvas || overrideSorting; } }
        public int sortingOrder { get { return ownsSorting ? m_SortingOrder : parentCanvas.sortingOrder; } set { m_SortingOrder = value; } }
        public int sortingLayerID { get { return ownsSorting ? m_SortingLayerID : parentCanvas.sortingLayerID; } set { m_SortingLayerID = value; } }
        public string sortingLayerName { get { return ownsSorting ? m_SortingLayerName : parentCanvas.sortingLayerName; } set { m_SortingLayerName = value ?? "Default"; } }
        /// <summary>Set by a CanvasScaler on a root canvas; a nested canvas uses its root's.</summary>
        public float scaleFactor { get { return isRootCanvas ? m_ScaleFactor : rootCanvas.m_ScaleFactor; } set { m_ScaleFactor = value; } }
        public float referencePixelsPerUnit { get { return isRootCanvas ? m_ReferencePixelsPerUnit : rootCanvas.m_ReferencePixelsPerUnit; } set { m_ReferencePixelsPerUnit = value; } }

        /// <summary>Drawing and layout are not run by the stand-in.</summary>
        public static void ForceUpdateCanvases() { }
    }

    /// <summary>Alpha, interactability and raycast blocking for a UI subtree.</summary>
    public sealed class CanvasGroup : Behaviour, ICanvasRaycastFilter
    {
        float m_Alpha = 1;

        public float alpha { get { return m_Alpha; } set { m_Alpha = value < 0 ? 0 : value > 1 ? 1 : value; } }
        public bool interactable { get; set; } = true;
        public bool blocksRaycasts { get; set; } = true;
        public bool ignoreParentGroups { get; set; }

        public bool IsRaycastLocationValid(Vector2 sp, Camera eventCamera) { return blocksRaycasts; }
    }
}
