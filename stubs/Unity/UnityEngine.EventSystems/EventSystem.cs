// Stand-in for UnityEngine.EventSystems.EventSystem: the current selection and the UI raycast over every enabled raycaster.
using System.Collections.Generic;

namespace UnityEngine.EventSystems
{
    /// <summary>
    /// Unity's EventSystem drives its input modules from Update to send pointer and navigation
    /// events; this stub has no input modules, so it only keeps the selection and runs raycasts
    /// when asked.
    /// </summary>
    public class EventSystem : UIBehaviour
    {
        static readonly List<EventSystem> systems = new List<EventSystem>();
        static EventSystem overrideCurrent;

        /// <summary>The screen point IsPointerOverGameObject tests: Input.mousePosition.</summary>
        internal static Vector2 pointerPosition { get { return Input.mousePosition; } }

        GameObject m_CurrentSelected;
        bool m_SelectionGuard;

        public static EventSystem current
        {
            get
            {
                if (overrideCurrent != null) return overrideCurrent;
                systems.RemoveAll(s => s == null);
                return systems.Count > 0 ? systems[0] : null;
            }
            set { overrideCurrent = value; }
        }

        public GameObject firstSelectedGameObject;
        public int pixelDragThreshold = 10;

        public GameObject currentSelectedGameObject { get { return m_CurrentSelected; } }
        public bool alreadySelecting { get { return m_SelectionGuard; } }

        protected override void OnEnable()
        {
            base.OnEnable();
            if (!systems.Contains(this)) systems.Add(this);
        }

        protected override void OnDisable()
        {
            systems.Remove(this);
            if (overrideCurrent == this) overrideCurrent = null;
            base.OnDisable();
        }

        protected override void Start()
        {
            base.Start();
            if (firstSelectedGameObject != null && m_CurrentSelected == null) SetSelectedGameObject(firstSelectedGameObject);
        }

        public void SetSelectedGameObject(GameObject selected) { SetSelectedGameObject(selected, new BaseEventData(this)); }

        /// <summary>Sends deselect to the old selection and select to the new one; a call made while selecting is refused.</summary>
        public void SetSelectedGameObject(GameObject selected, BaseEventData pointer)
        {
            // Unity logs an error when a selection is attempted while one is already under way;
            // this stub returns silently.
            if (m_SelectionGuard) return;
            if (selected == m_CurrentSelected) return;
            m_SelectionGuard = true;
            ExecuteEvents.Execute(m_CurrentSelected, pointer, ExecuteEvents.deselectHandler);
            m_CurrentSelected = selected;
            ExecuteEvents.Execute(m_CurrentSelected, pointer, ExecuteEvents.selectHandler);
            m_SelectionGuard = false;
        }

        /// <summary>Every hit of every enabled raycaster, front to back: higher sorting order first, then deeper/later drawn, then nearer.</summary>
        public void RaycastAll(PointerEventData eventData, List<RaycastResult> raycastResults)
        {
            raycastResults.Clear();
            foreach (BaseRaycaster module in BaseRaycaster.All())
            {
                if (module == null || !module.IsActive()) continue;
                module.Raycast(eventData, raycastResults);
            }
            raycastResults.Sort(Compare);
        }

        static int Compare(RaycastResult a, RaycastResult b)
        {
            if (a.module != b.module && a.module != null && b.module != null)
            {
                int ap = a.module.sortOrderPriority, bp = b.module.sortOrderPriority;
                if (ap != bp) return bp.CompareTo(ap);
                ap = a.module.renderOrderPriority; bp = b.module.renderOrderPriority;
                if (ap != bp) return bp.CompareTo(ap);
            }
            if (a.sortingLayer != b.sortingLayer) return b.sortingLayer.CompareTo(a.sortingLayer);
            if (a.sortingOrder != b.sortingOrder) return b.sortingOrder.CompareTo(a.sortingOrder);
            if (a.depth != b.depth && a.module != null && a.module.rootRaycaster == (b.module != null ? b.module.rootRaycaster : null)) return b.depth.CompareTo(a.depth);
            if (a.distance != b.distance) return a.distance.CompareTo(b.distance);
            if (a.depth != b.depth) return b.depth.CompareTo(a.depth);
            return a.index.CompareTo(b.index);
        }

        public bool IsPointerOverGameObject() { return IsPointerOverGameObject(-1); }

        /// <summary>Whether a UI raycast at the pointer position hits anything.</summary>
        public bool IsPointerOverGameObject(int pointerId)
        {
            // Unity asks the current input module, which tests that pointer's last raycast; this
            // stub raycasts afresh at Input.mousePosition, so pointerId does not change the
            // result.
            var data = new PointerEventData(this) { pointerId = pointerId, position = pointerPosition };
            var hits = new List<RaycastResult>();
            RaycastAll(data, hits);
            return hits.Count > 0;
        }

        public override string ToString() { return "EventSystem: selected " + m_CurrentSelected; }
    }
}
