// Stand-in for UnityEngine.EventSystems' input modules: BaseInputModule, PointerInputModule and StandaloneInputModule (no device is read).
using System.Collections.Generic;

namespace UnityEngine.EventSystems
{
    public abstract class BaseInputModule : UIBehaviour
    {
        protected List<RaycastResult> m_RaycastResultCache = new List<RaycastResult>();

        protected EventSystem eventSystem { get { return GetComponent<EventSystem>(); } }

        protected static RaycastResult FindFirstRaycast(List<RaycastResult> candidates)
        {
            foreach (RaycastResult r in candidates)
                if (r.gameObject != null) return r;
            return new RaycastResult();
        }
    }

    public abstract class PointerInputModule : BaseInputModule
    {
        protected Dictionary<int, PointerEventData> m_PointerData = new Dictionary<int, PointerEventData>();

        /// <summary>
        /// The pointer data for an id, brought up to date with the pointer position: the first UI hit under it
        /// (pointerCurrentRaycast, pointerEnter) and the hovered objects from that hit up to its root. No buttons are read.
        /// </summary>
        protected PointerEventData GetLastPointerEventData(int id)
        {
            PointerEventData data;
            if (!m_PointerData.TryGetValue(id, out data))
            {
                data = new PointerEventData(eventSystem) { pointerId = id };
                m_PointerData[id] = data;
            }
            Vector2 position = EventSystem.pointerPosition;
            data.delta = new Vector2(position.x - data.position.x, position.y - data.position.y);
            data.position = position;
            EventSystem system = eventSystem;
            if (system != null)
            {
                system.RaycastAll(data, m_RaycastResultCache);
                data.pointerCurrentRaycast = FindFirstRaycast(m_RaycastResultCache);
                m_RaycastResultCache.Clear();
            }
            GameObject enter = data.pointerCurrentRaycast.gameObject;
            data.pointerEnter = enter;
            data.hovered.Clear();
            for (Transform t = enter != null ? enter.transform : null; t != null; t = t.parent)
                data.hovered.Add(t.gameObject);
            return data;
        }
    }

    public class StandaloneInputModule : PointerInputModule
    {
    }
}
