// Stand-in for UnityEngine.RectTransformUtility: screen points against UI rectangles, from the RectTransform's world placement.
namespace UnityEngine
{
    /// <summary>
    /// With no camera (a ScreenSpaceOverlay canvas) world space is screen space: a screen point is the ray
    /// (x, y, z) along +z. A camera's projection is the camera stand-in's; until it is wired, a camera is treated the same way.
    /// </summary>
    public static class RectTransformUtility
    {
        static float Dot(Vector3 a, Vector3 b) { return a.x * b.x + a.y * b.y + a.z * b.z; }

        public static bool ScreenPointToWorldPointInRectangle(RectTransform rect, Vector2 screenPoint, Camera cam, out Vector3 worldPoint)
        {
            worldPoint = new Vector3(screenPoint.x, screenPoint.y, 0);
            if (rect == null) return false;
            Vector3 normal = rect.rotation * new Vector3(0, 0, -1);
            Vector3 dir = new Vector3(0, 0, 1);
            float denom = Dot(normal, dir);
            if (denom > -1e-6f && denom < 1e-6f) return false;
            Vector3 origin = new Vector3(screenPoint.x, screenPoint.y, 0);
            Vector3 onPlane = rect.position;
            float t = Dot(normal, onPlane - origin) / denom;
            worldPoint = new Vector3(origin.x + dir.x * t, origin.y + dir.y * t, origin.z + dir.z * t);
            return true;
        }

        public static bool ScreenPointToLocalPointInRectangle(RectTransform rect, Vector2 screenPoint, Camera cam, out Vector2 localPoint)
        {
            localPoint = Vector2.zero;
            Vector3 world;
            if (!ScreenPointToWorldPointInRectangle(rect, screenPoint, cam, out world)) return false;
            Vector3 local = rect.InverseTransformPoint(world);
            localPoint = new Vector2(local.x, local.y);
            return true;
        }

        public static bool RectangleContainsScreenPoint(RectTransform rect, Vector2 screenPoint, Camera cam)
        {
            Vector2 local;
            if (!ScreenPointToLocalPointInRectangle(rect, screenPoint, cam, out local)) return false;
            Rect r = rect.rect;
            return local.x >= r.x && local.x <= r.x + r.width && local.y >= r.y && local.y <= r.y + r.height;
        }
    }
}
