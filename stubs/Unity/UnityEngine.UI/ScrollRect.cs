// Stand-in for UnityEngine.UI.ScrollRect: the content's place inside the viewport as normalised positions, moved by scrolling and dragging (no inertia or elastic animation).
using System;
using UnityEngine.Events;
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
    public class ScrollRect : UIBehaviour, IInitializePotentialDragHandler, IBeginDragHandler, IEndDragHandler, IDragHandler, IScrollHandler
    {
        public enum MovementType { Unrestricted, Elastic, Clamped }

        [Serializable]
        public class ScrollRectEvent : UnityEvent<Vector2> { }

        public RectTransform content { get; set; }
        public RectTransform viewport { get; set; }
        public bool horizontal { get; set; } = true;
        public bool vertical { get; set; } = true;
        public MovementType movementType { get; set; } = MovementType.Elastic;
        public float scrollSensitivity { get; set; } = 1;
        public Vector2 velocity { get; set; }
        public ScrollRectEvent onValueChanged { get; set; } = new ScrollRectEvent();

        RectTransform viewRect { get { return viewport != null ? viewport : EnsureRectTransform(); } }

        /// <summary>The content's and the view's rectangles as min/max corners in the view's local space.</summary>
        void Bounds(out Vector2 contentMin, out Vector2 contentMax, out Vector2 viewMin, out Vector2 viewMax)
        {
            RectTransform view = viewRect;
            Rect v = view.rect;
            viewMin = new Vector2(v.x, v.y);
            viewMax = new Vector2(v.x + v.width, v.y + v.height);
            if (content == null) { contentMin = viewMin; contentMax = viewMax; return; }
            Rect c = content.rect;
            Vector3 a = view.InverseTransformPoint(content.TransformPoint(new Vector3(c.x, c.y, 0)));
            Vector3 b = view.InverseTransformPoint(content.TransformPoint(new Vector3(c.x + c.width, c.y + c.height, 0)));
            contentMin = new Vector2(Math.Min(a.x, b.x), Math.Min(a.y, b.y));
            contentMax = new Vector2(Math.Max(a.x, b.x), Math.Max(a.y, b.y));
        }

        static float Axis(Vector2 v, int axis) { return axis == 0 ? v.x : v.y; }

        float GetNormalizedPosition(int axis)
        {
            Vector2 cMin, cMax, vMin, vMax;
            Bounds(out cMin, out cMax, out vMin, out vMax);
            float hidden = (Axis(cMax, axis) - Axis(cMin, axis)) - (Axis(vMax, axis) - Axis(vMin, axis));
            if (hidden <= 0) return Axis(vMin, axis) > Axis(cMin, axis) ? 1 : 0;
            return (Axis(vMin, axis) - Axis(cMin, axis)) / hidden;
        }

        /// <summary>Moves the content so the view shows the given fraction (0..1) of its hidden length on that axis.</summary>
        protected virtual void SetNormalizedPosition(float value, int axis)
        {
            if (content == null) return;
            value = Slider.Clamp01(value);
            Vector2 cMin, cMax, vMin, vMax;
            Bounds(out cMin, out cMax, out vMin, out vMax);
            float hidden = (Axis(cMax, axis) - Axis(cMin, axis)) - (Axis(vMax, axis) - Axis(vMin, axis));
            float newMin = Axis(vMin, axis) - value * hidden;
            float delta = newMin - Axis(cMin, axis);
            // Unity also zeroes that axis's velocity here.
            if (Math.Abs(delta) < 0.01f) return;
            MoveContent(axis == 0 ? new Vector3(delta, 0, 0) : new Vector3(0, delta, 0));
            Changed();
        }

        /// <summary>Moves the content by a distance given in the view's local space.</summary>
        void MoveContent(Vector3 viewDelta)
        {
            RectTransform view = viewRect;
            Vector3 world = view.TransformPoint(viewDelta) - view.TransformPoint(Vector3.zero);
            content.position = content.position + world;
        }

        void Changed()
        {
            // Unity raises onValueChanged from LateUpdate once per frame when the position
            // changed; this stub raises it at once on every move.
            onValueChanged.Invoke(normalizedPosition);
        }

        public float horizontalNormalizedPosition { get { return GetNormalizedPosition(0); } set { SetNormalizedPosition(value, 0); } }
        public float verticalNormalizedPosition { get { return GetNormalizedPosition(1); } set { SetNormalizedPosition(value, 1); } }
        public Vector2 normalizedPosition
        {
            get { return new Vector2(horizontalNormalizedPosition, verticalNormalizedPosition); }
            set { SetNormalizedPosition(value.x, 0); SetNormalizedPosition(value.y, 1); }
        }

        /// <summary>Moves the content by a view-space distance on the allowed axes, kept inside the view unless unrestricted.</summary>
        void Scroll(float dx, float dy)
        {
            if (content == null || !IsActive()) return;
            if (!horizontal) dx = 0;
            if (!vertical) dy = 0;
            if (dx == 0 && dy == 0) return;
            MoveContent(new Vector3(dx, dy, 0));
            // Elastic is clamped at once here, for drags and wheel scrolls alike; Unity lets
            // elastic content overshoot and springs it back.
            if (movementType != MovementType.Unrestricted) ClampContent();
            Changed();
        }

        void ClampContent()
        {
            Vector2 cMin, cMax, vMin, vMax;
            Bounds(out cMin, out cMax, out vMin, out vMax);
            float dx = ClampOffset(cMin.x, cMax.x, vMin.x, vMax.x);
            float dy = ClampOffset(cMin.y, cMax.y, vMin.y, vMax.y);
            if (dx != 0 || dy != 0) MoveContent(new Vector3(dx, dy, 0));
        }

        /// <summary>The shift that keeps content covering the view (a content smaller than the view keeps to its low edge).</summary>
        static float ClampOffset(float cMin, float cMax, float vMin, float vMax)
        {
            // Unity aligns smaller content by its pivot rather than its low edge.
            if (cMax - cMin <= vMax - vMin) return vMin > cMin || cMax > vMax ? vMin - cMin : 0;
            if (cMin > vMin) return vMin - cMin;
            if (cMax < vMax) return vMax - cMax;
            return 0;
        }

        public virtual void OnInitializePotentialDrag(PointerEventData eventData)
        {
            if (eventData.button != PointerEventData.InputButton.Left) return;
            velocity = Vector2.zero;
        }

        public virtual void OnBeginDrag(PointerEventData eventData) { }

        public virtual void OnDrag(PointerEventData eventData)
        {
            if (eventData.button != PointerEventData.InputButton.Left) return;
            // Unity maps the pointer into the view's local space relative to the drag start; this
            // uses the raw screen delta as view distance, ignoring canvas scale.
            Scroll(eventData.delta.x, eventData.delta.y);
        }

        public virtual void OnEndDrag(PointerEventData eventData) { }

        /// <summary>A wheel turn up shows what is above: the content moves down by scrollDelta times the sensitivity.</summary>
        public virtual void OnScroll(PointerEventData data)
        {
            float dx = data.scrollDelta.x, dy = -data.scrollDelta.y;
            if (vertical && !horizontal)
            {
                if (Math.Abs(dx) > Math.Abs(dy)) dy = dx;
                dx = 0;
            }
            if (horizontal && !vertical)
            {
                if (Math.Abs(dy) > Math.Abs(dx)) dx = dy;
                dy = 0;
            }
            Scroll(dx * scrollSensitivity, dy * scrollSensitivity);
        }
    }
}
