// Stand-in for UnityEngine.UI.LayoutGroup's padding (RectOffset is the maths helper's type).
namespace UnityEngine.UI
{
    public abstract partial class LayoutGroup
    {
        protected RectOffset m_Padding = new RectOffset();

        public RectOffset padding { get { return m_Padding; } set { SetProperty(ref m_Padding, value); } }

        /// <summary>Where children needing requiredSpaceWithoutPadding start on an axis, after padding, aligned by childAlignment.</summary>
        protected float GetStartOffset(int axis, float requiredSpaceWithoutPadding)
        {
            Rect r = rectTransform.rect;
            float requiredSpace = requiredSpaceWithoutPadding + (axis == 0 ? padding.horizontal : padding.vertical);
            float availableSpace = axis == 0 ? r.width : r.height;
            float surplusSpace = availableSpace - requiredSpace;
            return (axis == 0 ? padding.left : padding.top) + surplusSpace * GetAlignmentOnAxis(axis);
        }
    }
}
