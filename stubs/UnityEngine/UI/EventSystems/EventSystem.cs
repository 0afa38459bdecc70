// Stand-in for UnityEngine.EventSystems.EventSystem (Unity UI package), written for this project:
// the current event system (the last one enabled), the selected object with its select/deselect
// events, raycasts through every enabled raycaster, and each frame the choice of input module and
// its Process call.
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine.EventSystems
{
    public class EventSystem : UIBehaviour
    {
        private static readonly List<EventSystem> s_Systems = new List<EventSystem>();

        [SerializeField]
        private GameObject m_FirstSelected;

        [SerializeField]
        private bool m_sendNavigationEvents = true;

        [SerializeField]
        private int m_DragThreshold = 10;

        private readonly List<BaseInputModule> m_SystemInputModules = new List<BaseInputModule>();
        private BaseInputModule m_CurrentInputModule;
        private GameObject m_CurrentSelected;
        private bool m_SelectionGuard;
        private BaseEventData m_DummyData;

        /// <summary>The event system in use: the one enabled last of those still enabled.</summary>
        public static EventSystem current
        {
            // Unity keeps the first enabled system as current, and its setter moves a system to
            // the front; this stub returns the last-enabled system that is still active, and its
            // setter moves a system to the back, so with two enabled systems the later one wins
            // here.
            get
            {
                s_Systems.RemoveAll(s => s == null);
                for (int i = s_Systems.Count - 1; i >= 0; i--)
                {
                    if (s_Systems[i].isActiveAndEnabled) return s_Systems[i];
                }
                return null;
            }
            set
            {
                if (value == null) return;
                int index = s_Systems.IndexOf(value);
                if (index < 0) return;
                s_Systems.RemoveAt(index);
                s_Systems.Add(value);
            }
        }

        internal static void ResetAll() { s_Systems.Clear(); }

        internal bool sendNavigationEvents
        {
            get { return m_sendNavigationEvents; }
            set { m_sendNavigationEvents = value; }
        }

        public int pixelDragThreshold
        {
            get { return m_DragThreshold; }
            set { m_DragThreshold = value; }
        }

        public BaseInputModule currentInputModule { get { return m_CurrentInputModule; } }

        internal GameObject firstSelectedGameObject
        {
            get { return m_FirstSelected; }
            set { m_FirstSelected = value; }
        }

        public GameObject currentSelectedGameObject { get { return m_CurrentSelected; } }

        private BaseEventData baseEventDataCache
        {
            get
            {
                if (m_DummyData == null) m_DummyData = new BaseEventData(this);
                return m_DummyData;
            }
        }

        internal void UpdateModules()
        {
            m_SystemInputModules.Clear();
            foreach (BaseInputModule module in GetComponents<BaseInputModule>())
            {
                if (module.IsActive()) m_SystemInputModules.Add(module);
            }
        }

        public void SetSelectedGameObject(GameObject selected, BaseEventData pointer)
        {
            if (m_SelectionGuard)
            {
                Debug.LogError("Attempting to select " + selected + " while already selecting an object.");
                return;
            }
            m_SelectionGuard = true;
            try
            {
                if (selected == m_CurrentSelected) return;
                ExecuteEvents.Execute(m_CurrentSelected, pointer, ExecuteEvents.deselectHandler);
                m_CurrentSelected = selected;
                ExecuteEvents.Execute(m_CurrentSelected, pointer, ExecuteEvents.selectHandler);
            }
            finally
            {
                m_SelectionGuard = false;
            }
        }

        internal void SetSelectedGameObject(GameObject selected) { SetSelectedGameObject(selected, baseEventDataCache); }

        /// <summary>Hits of every enabled raycaster, front-most first.</summary>
        internal void RaycastAll(PointerEventData eventData, List<RaycastResult> raycastResults)
        {
            raycastResults.Clear();
            foreach (BaseRaycaster module in BaseRaycaster.Active())
            {
                if (module.IsActive()) module.Raycast(eventData, raycastResults);
            }
            // Unity sorts with List.Sort, which is unstable; here hits that compare equal keep the
            // order the raycasters produced them, through the index tie-break.
            List<RaycastResult> sorted = raycastResults.Select((r, i) => (r, i)).OrderBy(p => p, Comparer<(RaycastResult r, int i)>.Create(RaycastComparer)).Select(p => p.r).ToList();
            raycastResults.Clear();
            raycastResults.AddRange(sorted);
        }

        private static int RaycastComparer((RaycastResult r, int i) x, (RaycastResult r, int i) y)
        {
            int c = RaycastComparer(x.r, y.r);
            return c != 0 ? c : x.i.CompareTo(y.i);
        }

        private static int RaycastComparer(RaycastResult lhs, RaycastResult rhs)
        {
            // Unlike Unity, hits from different raycasters are not first ordered by the depth of
            // their event cameras; only sort and render order priority are compared.
            if (lhs.module != rhs.module)
            {
                if (lhs.module.sortOrderPriority != rhs.module.sortOrderPriority)
                    return rhs.module.sortOrderPriority.CompareTo(lhs.module.sortOrderPriority);
                if (lhs.module.renderOrderPriority != rhs.module.renderOrderPriority)
                    return rhs.module.renderOrderPriority.CompareTo(lhs.module.renderOrderPriority);
            }
            // sortingLayer is compared by its raw ID, whereas Unity compares the layers' order
            // values, so layers whose IDs run opposite to their order sort differently here.
            if (lhs.sortingLayer != rhs.sortingLayer) return rhs.sortingLayer.CompareTo(lhs.sortingLayer);
            if (lhs.sortingOrder != rhs.sortingOrder) return rhs.sortingOrder.CompareTo(lhs.sortingOrder);
            if (lhs.depth != rhs.depth && lhs.module != null && rhs.module != null && lhs.module.rootRaycaster == rhs.module.rootRaycaster)
                return rhs.depth.CompareTo(lhs.depth);
            if (lhs.distance != rhs.distance) return lhs.distance.CompareTo(rhs.distance);
            return lhs.index.CompareTo(rhs.index);
        }

        protected override void OnEnable()
        {
            base.OnEnable();
            UISystem.Hook();
            s_Systems.Remove(this);
            s_Systems.Add(this);
        }

        protected override void OnDisable()
        {
            if (m_CurrentInputModule != null)
            {
                m_CurrentInputModule.DeactivateModule();
                m_CurrentInputModule = null;
            }
            s_Systems.Remove(this);
            base.OnDisable();
        }

        protected override void Start()
        {
            base.Start();
            if (m_FirstSelected != null) SetSelectedGameObject(m_FirstSelected);
        }

        private void TickModules()
        {
            foreach (BaseInputModule module in m_SystemInputModules)
            {
                if (module != null) module.UpdateModule();
            }
        }

        private void Update()
        {
            if (current != this) return;
            UpdateModules();
            TickModules();

            if (m_CurrentInputModule != null && !m_SystemInputModules.Contains(m_CurrentInputModule)) ChangeEventModule(null);

            bool changedModule = false;
            foreach (BaseInputModule module in m_SystemInputModules)
            {
                if (module.IsModuleSupported() && module.ShouldActivateModule())
                {
                    if (m_CurrentInputModule != module)
                    {
                        ChangeEventModule(module);
                        changedModule = true;
                    }
                    break;
                }
            }
            if (m_CurrentInputModule == null)
            {
                foreach (BaseInputModule module in m_SystemInputModules)
                {
                    if (module.IsModuleSupported())
                    {
                        ChangeEventModule(module);
                        changedModule = true;
                        break;
                    }
                }
            }
            if (!changedModule && m_CurrentInputModule != null) m_CurrentInputModule.Process();
        }

        private void ChangeEventModule(BaseInputModule module)
        {
            if (m_CurrentInputModule == module) return;
            if (m_CurrentInputModule != null) m_CurrentInputModule.DeactivateModule();
            if (module != null) module.ActivateModule();
            m_CurrentInputModule = module;
        }

        public override string ToString()
        {
            return "<b>Selected:</b>" + currentSelectedGameObject + "\n" + (m_CurrentInputModule != null ? m_CurrentInputModule.ToString() : "No module");
        }
    }
}
