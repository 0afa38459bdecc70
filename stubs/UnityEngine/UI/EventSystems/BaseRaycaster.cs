// Stand-in for UnityEngine.EventSystems.BaseRaycaster (Unity UI package), written for this project:
// a raycaster registers itself with the event system while enabled; EventSystem.RaycastAll asks
// each one for its hits under a pointer.
using System.Collections.Generic;

namespace UnityEngine.EventSystems
{
    public abstract class BaseRaycaster : UIBehaviour
    {
        internal static readonly List<BaseRaycaster> s_Raycasters = new List<BaseRaycaster>();

        public abstract void Raycast(PointerEventData eventData, List<RaycastResult> resultAppendList);

        public abstract Camera eventCamera { get; }

        internal virtual int sortOrderPriority { get { return int.MinValue; } }

        internal virtual int renderOrderPriority { get { return int.MinValue; } }

        /// <summary>
        /// Walks the parents on every read and keeps the outermost raycaster found, while Unity
        /// caches this result until the transform's parent changes.
        /// </summary>
        public BaseRaycaster rootRaycaster
        {
            get
            {
                BaseRaycaster root = this;
                foreach (BaseRaycaster r in GetComponentsInParent<BaseRaycaster>())
                {
                    root = r;
                }
                return root;
            }
        }

        internal static List<BaseRaycaster> Active()
        {
            s_Raycasters.RemoveAll(r => r == null);
            return new List<BaseRaycaster>(s_Raycasters);
        }

        protected override void OnEnable()
        {
            base.OnEnable();
            UISystem.Hook();
            if (!s_Raycasters.Contains(this)) s_Raycasters.Add(this);
        }

        protected override void OnDisable()
        {
            s_Raycasters.Remove(this);
            base.OnDisable();
        }

        public override string ToString()
        {
            return "Name: " + gameObject + "\neventCamera: " + eventCamera + "\nsortOrderPriority: " + sortOrderPriority + "\nrenderOrderPriority: " + renderOrderPriority;
        }
    }
}
