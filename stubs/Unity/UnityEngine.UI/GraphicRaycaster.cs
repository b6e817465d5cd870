// Stand-in for UnityEngine.UI.GraphicRaycaster: finds the canvas's graphics under a screen point, front to back.
using System.Collections.Generic;
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
    public class GraphicRaycaster : BaseRaycaster
    {

        public bool ignoreReversedGraphics { get; set; } = true;

        Canvas canvas { get { return GetComponent<Canvas>(); } }

        public override Camera eventCamera
        {
            get
            {
                Canvas c = canvas;
                if (c == null || c.renderMode == RenderMode.ScreenSpaceOverlay) return null;
                if (c.renderMode == RenderMode.ScreenSpaceCamera && c.worldCamera == null) return null;
                return c.worldCamera != null ? c.worldCamera : Camera.main;
            }
        }

        public override int sortOrderPriority
        {
            get { Canvas c = canvas; return c != null && c.renderMode == RenderMode.ScreenSpaceOverlay ? c.sortingOrder : base.sortOrderPriority; }
        }

        public override int renderOrderPriority
        {
            // Unity returns the root canvas's renderOrder here, not its sortingOrder.
            get { Canvas c = canvas; return c != null && c.renderMode == RenderMode.ScreenSpaceOverlay ? c.rootCanvas.sortingOrder : base.renderOrderPriority; }
        }

        /// <summary>
        /// Appends every active, enabled raycastTarget graphic of this canvas (not of a nested canvas) whose rectangle
        /// holds the point and whose raycast filters accept it; deeper in drawing order (later in the hierarchy) comes first.
        /// </summary>
        public override void Raycast(PointerEventData eventData, List<RaycastResult> resultAppendList)
        {
            Canvas c = canvas;
            if (c == null || !c.isActiveAndEnabled) return;
            Camera cam = eventCamera;
            Vector2 pos = eventData.position;
            Graphic[] graphics = c.GetComponentsInChildren<Graphic>();
            var hits = new List<KeyValuePair<Graphic, int>>();
            for (int i = 0; i < graphics.Length; i++)
            {
                Graphic g = graphics[i];
                if (g.canvas != c || !g.raycastTarget || !g.isActiveAndEnabled) continue;
                if (!RectTransformUtility.RectangleContainsScreenPoint(g.rectTransform, pos, cam)) continue;
                if (ignoreReversedGraphics)
                {
                    // Unity compares against the event camera's forward direction when there is
                    // one; this stub always uses world forward.
                    Vector3 facing = g.transform.rotation * new Vector3(0, 0, 1);
                    if (facing.z <= 0) continue;
                }
                if (!g.Raycast(pos, cam)) continue;
                hits.Add(new KeyValuePair<Graphic, int>(g, i));
            }
            hits.Sort((a, b) => b.Value.CompareTo(a.Value));
            foreach (KeyValuePair<Graphic, int> hit in hits)
            {
                Vector3 world;
                RectTransformUtility.ScreenPointToWorldPointInRectangle(hit.Key.rectTransform, pos, cam, out world);
                // Unity measures distance along the camera ray to the graphic's plane and uses
                // drawing depth; here they are world z and hierarchy index.
                resultAppendList.Add(new RaycastResult
                {
                    gameObject = hit.Key.gameObject,
                    module = this,
                    distance = cam == null ? 0 : world.z,
                    screenPosition = pos,
                    worldPosition = world,
                    index = resultAppendList.Count,
                    depth = hit.Value,
                    sortingLayer = c.sortingLayerID,
                    sortingOrder = c.sortingOrder
                });
            }
        }
    }
}
