// Stand-in for UnityEngine.EventSystems.UIBehaviour: the base of the UI components, with overridable messages.
namespace UnityEngine.EventSystems
{
    public abstract class UIBehaviour : MonoBehaviour
    {
        protected virtual void Awake() { }
        protected virtual void OnEnable() { }
        protected virtual void Start() { }
        protected virtual void OnDisable() { }
        protected virtual void OnDestroy() { }
        protected virtual void OnValidate() { }
        protected virtual void OnRectTransformDimensionsChange() { }
        protected virtual void OnTransformParentChanged() { }
        protected virtual void OnCanvasGroupChanged() { }

        public virtual bool IsActive() { return isActiveAndEnabled; }

        /// <summary>UI components live on a RectTransform: the GameObject's Transform is swapped for one when it has none.</summary>
        internal RectTransform EnsureRectTransform()
        {
            if (gameObject == null) return null;
            RectTransform rt = transform as RectTransform;
            return rt != null ? rt : gameObject.AddComponent<RectTransform>();
        }
    }
}
