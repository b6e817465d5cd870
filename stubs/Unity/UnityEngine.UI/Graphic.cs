// Stand-in for UnityEngine.UI's graphics: Graphic, MaskableGraphic, Image, RawImage and Text (colour, material, raycast test; nothing is drawn).
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
    public abstract class Graphic : UIBehaviour
    {
        static Material s_DefaultUI;

        protected Color m_Color = Color.white;
        protected Material m_Material;
        bool m_RaycastTarget = true;

        /// <summary>The shared material a graphic uses when none is set.</summary>
        public static Material defaultGraphicMaterial
        {
            get
            {
                if (s_DefaultUI == null) s_DefaultUI = new Material { name = "Default UI Material" };
                return s_DefaultUI;
            }
        }

        public virtual Color color { get { return m_Color; } set { m_Color = value; } }
        public virtual bool raycastTarget { get { return m_RaycastTarget; } set { m_RaycastTarget = value; } }
        public virtual Material defaultMaterial { get { return defaultGraphicMaterial; } }
        public virtual Material material { get { return m_Material != null ? m_Material : defaultMaterial; } set { m_Material = value; } }
        public virtual Texture mainTexture { get { return null; } }

        public RectTransform rectTransform { get { return EnsureRectTransform(); } }

        /// <summary>Plain: nothing is drawn, so there is no geometry to rebuild.</summary>
        public virtual void Rebuild(CanvasUpdate update) { }

        /// <summary>The nearest enabled Canvas on this object or above it.</summary>
        public Canvas canvas
        {
            get
            {
                for (Transform t = transform; t != null; t = t.parent)
                {
                    Canvas c = t.GetComponent<Canvas>();
                    if (c != null && c.enabled) return c;
                }
                return null;
            }
        }

        protected override void Awake()
        {
            EnsureRectTransform();
            base.Awake();
        }

        /// <summary>
        /// Whether a raycast at the point may hit this graphic: every enabled ICanvasRaycastFilter on it and above it
        /// (CanvasGroups until one that ignores its parents) must accept the point.
        /// </summary>
        public virtual bool Raycast(Vector2 sp, Camera eventCamera)
        {
            if (!isActiveAndEnabled) return false;
            bool groupsCount = true;
            for (Transform t = transform; t != null; t = t.parent)
            {
                bool stopGroups = false;
                foreach (Component c in t.GetComponents<Component>())
                {
                    ICanvasRaycastFilter filter = c as ICanvasRaycastFilter;
                    if (filter == null) continue;
                    Behaviour b = c as Behaviour;
                    if (b != null && !b.enabled) continue;
                    CanvasGroup group = c as CanvasGroup;
                    if (group != null)
                    {
                        if (!groupsCount) continue;
                        if (group.ignoreParentGroups) stopGroups = true;
                    }
                    if (!filter.IsRaycastLocationValid(sp, eventCamera)) return false;
                }
                if (stopGroups) groupsCount = false;
                Canvas canvasHere = t.GetComponent<Canvas>();
                if (canvasHere != null && canvasHere.enabled && canvasHere.overrideSorting) groupsCount = false;
            }
            return true;
        }
    }

    public abstract class MaskableGraphic : Graphic
    {
    }

    public class Image : MaskableGraphic
    {
        public enum Type { Simple = 0, Sliced = 1, Tiled = 2, Filled = 3 }

        float m_FillAmount = 1;

        public Sprite sprite { get; set; }
        public Type type { get; set; }
        /// <summary>Kept between 0 and 1.</summary>
        public float fillAmount { get { return m_FillAmount; } set { m_FillAmount = value < 0 ? 0 : value > 1 ? 1 : value; } }
        public override Texture mainTexture { get { return sprite != null ? sprite.texture : null; } }
        /// <summary>Held only: hits are not tested against the sprite's pixels.</summary>
        public float alphaHitTestMinimumThreshold { get; set; }
    }

    public class RawImage : MaskableGraphic
    {
        public Texture texture { get; set; }
        public override Texture mainTexture { get { return texture; } }
    }

    public class Text : MaskableGraphic
    {
        string m_Text = "";

        public virtual string text { get { return m_Text; } set { m_Text = value ?? ""; } }
    }
}
