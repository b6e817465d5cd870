// Stand-in for UnityEngine.EventSystems' raycasters: BaseRaycaster (registered while enabled).
using System.Collections.Generic;

namespace UnityEngine.EventSystems
{
    public abstract class BaseRaycaster : UIBehaviour
    {
        static readonly List<BaseRaycaster> raycasters = new List<BaseRaycaster>();

        internal static List<BaseRaycaster> All()
        {
            raycasters.RemoveAll(r => r == null);
            return new List<BaseRaycaster>(raycasters);
        }

        public abstract void Raycast(PointerEventData eventData, List<RaycastResult> resultAppendList);
        public abstract Camera eventCamera { get; }
        public virtual int sortOrderPriority { get { return int.MinValue; } }
        public virtual int renderOrderPriority { get { return int.MinValue; } }
        public BaseRaycaster rootRaycaster
        {
            get
            {
                BaseRaycaster root = this;
                foreach (BaseRaycaster r in GetComponentsInParent<BaseRaycaster>()) root = r;
                return root;
            }
        }

        protected override void OnEnable()
        {
            base.OnEnable();
            if (!raycasters.Contains(this)) raycasters.Add(this);
        }

        protected override void OnDisable()
        {
            raycasters.Remove(this);
            base.OnDisable();
        }

        public override string ToString() { return "Name: " + gameObject + "\neventCamera: " + eventCamera + "\nsortOrderPriority: " + sortOrderPriority + "\nrenderOrderPriority: " + renderOrderPriority; }
    }
}
