// Stand-in for UnityEngine.UI's Slider and Scrollbar: clamped values, change events, and dragging that sets the value from the pointer's place on the bar.
using System;
using UnityEngine.Events;
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
    public class Slider : Selectable, IDragHandler, IInitializePotentialDragHandler
    {
        public enum Direction { LeftToRight, RightToLeft, BottomToTop, TopToBottom }

        [Serializable]
        public class SliderEvent : UnityEvent<float> { }

        float m_MinValue;
        float m_MaxValue = 1;
        bool m_WholeNumbers;
        protected float m_Value;

        public RectTransform fillRect { get; set; }
        public RectTransform handleRect { get; set; }
        public Direction direction { get; set; }
        public SliderEvent onValueChanged { get; set; } = new SliderEvent();

        public float minValue { get { return m_MinValue; } set { if (m_MinValue == value) return; m_MinValue = value; Set(m_Value, true); } }
        public float maxValue { get { return m_MaxValue; } set { if (m_MaxValue == value) return; m_MaxValue = value; Set(m_Value, true); } }
        public bool wholeNumbers { get { return m_WholeNumbers; } set { if (m_WholeNumbers == value) return; m_WholeNumbers = value; Set(m_Value, true); } }

        public virtual float value { get { return m_WholeNumbers ? (float)Math.Round(m_Value) : m_Value; } set { Set(value, true); } }

        public float normalizedValue
        {
            get { return m_MaxValue == m_MinValue ? 0 : Clamp01((value - m_MinValue) / (m_MaxValue - m_MinValue)); }
            set { this.value = m_MinValue + (m_MaxValue - m_MinValue) * Clamp01(value); }
        }

        internal static float Clamp01(float v) { return v < 0 ? 0 : v > 1 ? 1 : v; }

        /// <summary>Between min and max (either order), rounded when whole numbers are asked for.</summary>
        float ClampValue(float input)
        {
            float lo = Math.Min(m_MinValue, m_MaxValue), hi = Math.Max(m_MinValue, m_MaxValue);
            float v = input < lo ? lo : input > hi ? hi : input;
            if (m_WholeNumbers) v = (float)Math.Round(v);
            return v;
        }

        protected virtual void Set(float input, bool sendCallback)
        {
            float newValue = ClampValue(input);
            if (m_Value == newValue) return;
            m_Value = newValue;
            // Unity also moves the fill and handle rectangles here; this stub changes only the
            // value.
            if (sendCallback) onValueChanged.Invoke(newValue);
        }

        bool MayDrag(PointerEventData eventData) { return IsActive() && IsInteractable() && eventData.button == PointerEventData.InputButton.Left; }

        bool reverseValue { get { return direction == Direction.RightToLeft || direction == Direction.TopToBottom; } }
        int axis { get { return direction == Direction.LeftToRight || direction == Direction.RightToLeft ? 0 : 1; } }

        /// <summary>Sets the value from where the pointer is along the bar's own rectangle.</summary>
        void UpdateDrag(PointerEventData eventData)
        {
            // Unity ignores the drag when neither the handle nor the fill has a parent; falling
            // back to the own rectangle is this stub's.
            RectTransform area = handleRect != null && handleRect.parent is RectTransform ? (RectTransform)handleRect.parent : fillRect != null && fillRect.parent is RectTransform ? (RectTransform)fillRect.parent : EnsureRectTransform();
            Vector2 local;
            if (!RectTransformUtility.ScreenPointToLocalPointInRectangle(area, eventData.position, eventData.pressEventCamera, out local)) return;
            Rect r = area.rect;
            float size = axis == 0 ? r.width : r.height;
            if (size <= 0) return;
            float t = Clamp01(((axis == 0 ? local.x - r.x : local.y - r.y)) / size);
            normalizedValue = reverseValue ? 1 - t : t;
        }

        public override void OnPointerDown(PointerEventData eventData)
        {
            if (!MayDrag(eventData)) return;
            base.OnPointerDown(eventData);
            // Unity skips this for a press on the handle, keeping the pointer's offset, so the
            // value does not jump.
            UpdateDrag(eventData);
        }

        public virtual void OnDrag(PointerEventData eventData)
        {
            if (!MayDrag(eventData)) return;
            UpdateDrag(eventData);
        }

        public virtual void OnInitializePotentialDrag(PointerEventData eventData) { eventData.useDragThreshold = false; }
    }

    public class Scrollbar : Selectable, IBeginDragHandler, IDragHandler, IInitializePotentialDragHandler
    {
        public enum Direction { LeftToRight, RightToLeft, BottomToTop, TopToBottom }

        [Serializable]
        public class ScrollEvent : UnityEvent<float> { }

        float m_Value;
        float m_Size = 0.2f;
        /// <summary>
        /// With no numberOfSteps setter here, this stays 0 and the value never snaps, unlike Unity.
        /// </summary>
        int m_NumberOfSteps;

        public RectTransform handleRect { get; set; }
        public Direction direction { get; set; }
        public ScrollEvent onValueChanged { get; set; } = new ScrollEvent();

        /// <summary>Between 0 and 1; with two or more steps it snaps to the nearest step.</summary>
        public float value
        {
            get
            {
                float v = m_Value;
                if (m_NumberOfSteps > 1) v = (float)Math.Round(v * (m_NumberOfSteps - 1)) / (m_NumberOfSteps - 1);
                return v;
            }
            set { Set(value, true); }
        }

        public float size { get { return m_Size; } set { m_Size = Slider.Clamp01(value); } }

        protected virtual void Set(float input, bool sendCallback)
        {
            float before = value;
            m_Value = Slider.Clamp01(input);
            float now = value;
            if (before == now) return;
            if (sendCallback) onValueChanged.Invoke(now);
        }

        bool MayDrag(PointerEventData eventData) { return IsActive() && IsInteractable() && eventData.button == PointerEventData.InputButton.Left; }

        bool reverseValue { get { return direction == Direction.RightToLeft || direction == Direction.TopToBottom; } }
        int axis { get { return direction == Direction.LeftToRight || direction == Direction.RightToLeft ? 0 : 1; } }

        /// <summary>Places the handle's centre under the pointer: the free length of the bar (its length less the handle) maps to 0..1.</summary>
        void UpdateDrag(PointerEventData eventData)
        {
            RectTransform area = handleRect != null && handleRect.parent is RectTransform ? (RectTransform)handleRect.parent : EnsureRectTransform();
            Vector2 local;
            if (!RectTransformUtility.ScreenPointToLocalPointInRectangle(area, eventData.position, eventData.pressEventCamera, out local)) return;
            Rect r = area.rect;
            float length = axis == 0 ? r.width : r.height;
            float free = length * (1 - m_Size);
            if (free <= 0) return;
            // Unity keeps the offset between the pointer and the handle centre from the drag
            // start; here the centre jumps to the pointer.
            float p = (axis == 0 ? local.x - r.x : local.y - r.y) - length * m_Size / 2;
            float t = Slider.Clamp01(p / free);
            value = reverseValue ? 1 - t : t;
        }

        public override void OnPointerDown(PointerEventData eventData)
        {
            // Unity also repeats value steps toward a press held on the bar outside the handle;
            // this stub does not.
            base.OnPointerDown(eventData);
        }

        public override void OnPointerUp(PointerEventData eventData)
        {
            base.OnPointerUp(eventData);
        }

        public virtual void OnBeginDrag(PointerEventData eventData) { }

        public virtual void OnDrag(PointerEventData eventData)
        {
            if (!MayDrag(eventData)) return;
            UpdateDrag(eventData);
        }

        public virtual void OnInitializePotentialDrag(PointerEventData eventData) { eventData.useDragThreshold = false; }
    }
}
