// Stand-in for UnityEngine.UI's layout components: layout groups, LayoutElement, ContentSizeFitter and LayoutRebuilder (values held; no layout pass is run).
using System;
using System.Collections.Generic;
using UnityEngine.EventSystems;

namespace UnityEngine
{
    public enum TextAnchor { UpperLeft = 0, UpperCenter = 1, UpperRight = 2, MiddleLeft = 3, MiddleCenter = 4, MiddleRight = 5, LowerLeft = 6, LowerCenter = 7, LowerRight = 8 }
}

namespace UnityEngine.UI
{
    /// <summary>Plain: the layout pass belongs to the renderer.</summary>
    public static class LayoutRebuilder
    {
        public static void ForceRebuildLayoutImmediate(RectTransform layoutRoot) { }
    }

    /// <summary>
    /// Holds the group's settings; the placement helpers (SetChildAlongAxis, GetStartOffset) do the maths for the
    /// subclasses that call them, but nothing runs a layout pass.
    /// </summary>
    public abstract partial class LayoutGroup : UIBehaviour
    {
        [NonSerialized] List<RectTransform> m_RectChildren = new List<RectTransform>();
        protected TextAnchor m_ChildAlignment = TextAnchor.UpperLeft;
        readonly float[] m_Min = new float[2], m_Preferred = new float[2], m_Flexible = new float[2];

        public TextAnchor childAlignment { get { return m_ChildAlignment; } set { SetProperty(ref m_ChildAlignment, value); } }

        protected RectTransform rectTransform { get { return EnsureRectTransform(); } }

        /// <summary>The active children that take part in layout (no LayoutElement with ignoreLayout on).</summary>
        protected List<RectTransform> rectChildren { get { return m_RectChildren; } }

        protected LayoutGroup() { }

        public virtual void CalculateLayoutInputHorizontal()
        {
            m_RectChildren.Clear();
            RectTransform self = rectTransform;
            for (int i = 0; i < self.childCount; i++)
            {
                RectTransform child = self.GetChild(i) as RectTransform;
                if (child == null || !child.gameObject.activeInHierarchy) continue;
                bool ignored = false;
                foreach (LayoutElement e in child.GetComponents<LayoutElement>())
                    if (e.isActiveAndEnabled && e.ignoreLayout) ignored = true;
                if (!ignored) m_RectChildren.Add(child);
            }
        }

        public abstract void CalculateLayoutInputVertical();
        public abstract void SetLayoutHorizontal();
        public abstract void SetLayoutVertical();

        protected void SetLayoutInputForAxis(float totalMin, float totalPreferred, float totalFlexible, int axis)
        {
            m_Min[axis] = totalMin;
            m_Preferred[axis] = totalPreferred;
            m_Flexible[axis] = totalFlexible;
        }

        /// <summary>Fraction of free space before the children on an axis: 0 left/top, 0.5 centre, 1 right/bottom.</summary>
        protected float GetAlignmentOnAxis(int axis)
        {
            int a = (int)childAlignment;
            return axis == 0 ? (a % 3) * 0.5f : (a / 3) * 0.5f;
        }

        /// <summary>
        /// Places a child at pos from the parent's left (axis 0) or top (axis 1) edge, keeping its size, by setting
        /// the child's anchor on that edge and its position.
        /// </summary>
        protected void SetChildAlongAxis(RectTransform rect, int axis, float pos)
        {
            if (rect == null) return;
            Rect parent = rectTransform.rect;
            Vector2 size = rect.sizeDelta;
            Vector3 p = rect.localPosition;
            if (axis == 0)
            {
                rect.anchorMin = new Vector2(0, rect.anchorMin.y);
                rect.anchorMax = new Vector2(0, rect.anchorMax.y);
                p.x = parent.x + pos + size.x * rect.pivot.x;
            }
            else
            {
                rect.anchorMin = new Vector2(rect.anchorMin.x, 1);
                rect.anchorMax = new Vector2(rect.anchorMax.x, 1);
                p.y = parent.y + parent.height - pos - size.y * (1 - rect.pivot.y);
            }
            rect.localPosition = p;
        }

        /// <summary>Marks the layout for a rebuild; the stand-in runs no layout pass of its own.</summary>
        protected void SetDirty() { }

        protected void SetProperty<T>(ref T currentValue, T newValue)
        {
            if (currentValue == null ? newValue == null : currentValue.Equals(newValue)) return;
            currentValue = newValue;
        }
    }

    public abstract class HorizontalOrVerticalLayoutGroup : LayoutGroup
    {
        protected float m_Spacing;

        public float spacing { get { return m_Spacing; } set { SetProperty(ref m_Spacing, value); } }
        public bool childForceExpandWidth { get; set; } = true;
        public bool childForceExpandHeight { get; set; } = true;
        public bool childControlWidth { get; set; } = true;
        public bool childControlHeight { get; set; } = true;
        public bool childScaleHeight { get; set; }

        public override void CalculateLayoutInputVertical() { }
        public override void SetLayoutHorizontal() { }
        public override void SetLayoutVertical() { }
    }

    public class HorizontalLayoutGroup : HorizontalOrVerticalLayoutGroup
    {
        protected HorizontalLayoutGroup() { }
    }

    public class VerticalLayoutGroup : HorizontalOrVerticalLayoutGroup
    {
        protected VerticalLayoutGroup() { }
    }

    public class GridLayoutGroup : LayoutGroup
    {

        protected Vector2 m_CellSize = new Vector2(100, 100);
        protected Vector2 m_Spacing = Vector2.zero;
        int m_ConstraintCount = 2;

        public Vector2 spacing { get { return m_Spacing; } set { SetProperty(ref m_Spacing, value); } }

        protected GridLayoutGroup() { }

        public override void CalculateLayoutInputVertical() { }
        public override void SetLayoutHorizontal() { }
        public override void SetLayoutVertical() { }
    }

    public class LayoutElement : UIBehaviour
    {
        public virtual bool ignoreLayout { get; set; }
        public virtual float minHeight { get; set; } = -1;
        public virtual float preferredWidth { get; set; } = -1;
        public virtual float preferredHeight { get; set; } = -1;

        protected LayoutElement() { }
    }

    public class ContentSizeFitter : UIBehaviour
    {
        public enum FitMode { Unconstrained, MinSize, PreferredSize }

        public FitMode horizontalFit { get; set; }
        public FitMode verticalFit { get; set; }

        protected ContentSizeFitter() { }
    }
}
