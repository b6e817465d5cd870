// Stand-in for UnityEngine.UI.CanvasScaler: works out the canvas's scale factor from its mode and the screen size.
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
    public class CanvasScaler : UIBehaviour
    {
        public enum ScaleMode { ConstantPixelSize, ScaleWithScreenSize, ConstantPhysicalSize }
        public enum ScreenMatchMode { MatchWidthOrHeight = 0, Expand = 1, Shrink = 2 }

        /// <summary>The screen size ScaleWithScreenSize scales against: Screen.width/height. Zero means unknown (scale kept).</summary>
        internal static Vector2 screenSize { get { return new Vector2(Screen.width, Screen.height); } }

        protected ScaleMode m_UiScaleMode = ScaleMode.ConstantPixelSize;
        protected float m_ReferencePixelsPerUnit = 100;
        protected float m_ScaleFactor = 1;
        protected Vector2 m_ReferenceResolution = new Vector2(800, 600);
        protected ScreenMatchMode m_ScreenMatchMode = ScreenMatchMode.MatchWidthOrHeight;
        protected float m_MatchWidthOrHeight;

        Canvas m_Canvas;
        float m_PrevScaleFactor = 1;
        float m_PrevReferencePixelsPerUnit = 100;

        /// <summary>
        /// Only this weight is public here, unlike Unity's uiScaleMode, referenceResolution and
        /// screenMatchMode properties; a subclass must set the fields.
        /// </summary>
        public float matchWidthOrHeight { get { return m_MatchWidthOrHeight; } set { m_MatchWidthOrHeight = value; } }

        protected CanvasScaler() { }

        /// <summary>
        /// Unity resets the canvas to scale 1 and 100 reference pixels per unit on disable; with no
        /// OnDisable here, the last values stay.
        /// </summary>
        protected override void OnEnable()
        {
            base.OnEnable();
            m_Canvas = GetComponent<Canvas>();
            Handle();
        }

        protected virtual void Update() { Handle(); }

        protected virtual void Handle()
        {
            if (m_Canvas == null) m_Canvas = GetComponent<Canvas>();
            if (m_Canvas == null || !m_Canvas.isRootCanvas) return;
            // Unity still sets a world-space canvas's scale factor, from its dynamic pixels per
            // unit.
            if (m_Canvas.renderMode == RenderMode.WorldSpace) return;
            switch (m_UiScaleMode)
            {
                case ScaleMode.ConstantPixelSize: HandleConstantPixelSize(); break;
                case ScaleMode.ScaleWithScreenSize: HandleScaleWithScreenSize(); break;
                // Unity uses screen DPI here.
                case ScaleMode.ConstantPhysicalSize: HandleConstantPixelSize(); break;
            }
        }

        protected virtual void HandleConstantPixelSize()
        {
            SetScaleFactor(m_ScaleFactor);
            SetReferencePixelsPerUnit(m_ReferencePixelsPerUnit);
        }

        /// <summary>Compares the screen with the reference resolution: width and height blended in log space, or the larger/smaller ratio.</summary>
        protected virtual void HandleScaleWithScreenSize()
        {
            Vector2 screen = screenSize;
            if (screen.x <= 0 || screen.y <= 0 || m_ReferenceResolution.x <= 0 || m_ReferenceResolution.y <= 0) return;
            double rx = screen.x / m_ReferenceResolution.x, ry = screen.y / m_ReferenceResolution.y;
            double factor;
            switch (m_ScreenMatchMode)
            {
                case ScreenMatchMode.Expand: factor = System.Math.Min(rx, ry); break;
                case ScreenMatchMode.Shrink: factor = System.Math.Max(rx, ry); break;
                default:
                    double lw = System.Math.Log(rx, 2), lh = System.Math.Log(ry, 2);
                    factor = System.Math.Pow(2, lw + (lh - lw) * m_MatchWidthOrHeight);
                    break;
            }
            SetScaleFactor((float)factor);
            SetReferencePixelsPerUnit(m_ReferencePixelsPerUnit);
        }

        protected void SetScaleFactor(float scaleFactor)
        {
            if (scaleFactor == m_PrevScaleFactor) return;
            if (m_Canvas == null) m_Canvas = GetComponent<Canvas>();
            if (m_Canvas != null) m_Canvas.scaleFactor = scaleFactor;
            m_PrevScaleFactor = scaleFactor;
        }

        protected void SetReferencePixelsPerUnit(float referencePixelsPerUnit)
        {
            if (referencePixelsPerUnit == m_PrevReferencePixelsPerUnit) return;
            if (m_Canvas == null) m_Canvas = GetComponent<Canvas>();
            if (m_Canvas != null) m_Canvas.referencePixelsPerUnit = referencePixelsPerUnit;
            m_PrevReferencePixelsPerUnit = referencePixelsPerUnit;
        }
    }
}
