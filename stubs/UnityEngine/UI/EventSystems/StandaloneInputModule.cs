// Stand-in for UnityEngine.EventSystems.StandaloneInputModule (Unity UI package), written for this
// project: drives the UI with the mouse of the legacy Input (Input.mousePosition, left button) and
// sends submit from the "Submit" button to the selected object.
namespace UnityEngine.EventSystems
{
    [AddComponentMenu("Event/Standalone Input Module")]
    public class StandaloneInputModule : BaseInputModule
    {
        [SerializeField]
        private string m_SubmitButton = "Submit";

        private PointerEventData m_Pointer;
        private Vector2 m_LastMousePosition;
        private bool m_HasLastMousePosition;

        /// <summary>
        /// The pointerId argument is ignored: this stub tracks one mouse pointer, while Unity looks
        /// up the pointer with that id.
        /// </summary>
        public override bool IsPointerOverGameObject(int pointerId)
        {
            return m_Pointer != null && m_Pointer.pointerEnter != null;
        }

        internal override void ActivateModule()
        {
            base.ActivateModule();
            m_LastMousePosition = Input.mousePosition;
            m_HasLastMousePosition = true;
            GameObject toSelect = eventSystem.currentSelectedGameObject;
            if (toSelect == null) toSelect = eventSystem.firstSelectedGameObject;
            eventSystem.SetSelectedGameObject(toSelect, GetBaseEventData());
        }

        public override void DeactivateModule()
        {
            base.DeactivateModule();
            if (m_Pointer != null)
            {
                PointerEvents.ExitAndEnter(m_Pointer, null);
                m_Pointer = null;
            }
        }

        public override void Process()
        {
            bool usedEvent = SendUpdateEventToSelectedObject();
            // Unity also sends move and cancel events from navigation input here; this stub sends
            // only submit.
            if (eventSystem.sendNavigationEvents && !usedEvent) SendSubmitEventToSelectedObject();
            ProcessMouseEvent();
        }

        private bool SendUpdateEventToSelectedObject()
        {
            if (eventSystem.currentSelectedGameObject == null) return false;
            BaseEventData data = GetBaseEventData();
            ExecuteEvents.Execute(eventSystem.currentSelectedGameObject, data, ExecuteEvents.updateSelectedHandler);
            return data.used;
        }

        private bool SendSubmitEventToSelectedObject()
        {
            if (eventSystem.currentSelectedGameObject == null) return false;
            BaseEventData data = GetBaseEventData();
            if (Input.GetButtonDown(m_SubmitButton)) ExecuteEvents.Execute(eventSystem.currentSelectedGameObject, data, ExecuteEvents.submitHandler);
            return data.used;
        }

        private void ProcessMouseEvent()
        {
            if (m_Pointer == null) m_Pointer = new PointerEventData(eventSystem) { pointerId = -1 };
            PointerEventData data = m_Pointer;
            data.Reset();
            Vector2 pos = Input.mousePosition;
            data.delta = m_HasLastMousePosition ? pos - m_LastMousePosition : Vector2.zero;
            m_LastMousePosition = pos;
            m_HasLastMousePosition = true;
            data.position = pos;
            data.scrollDelta = Input.mouseScrollDelta;
            data.button = PointerEventData.InputButton.Left;
            eventSystem.RaycastAll(data, m_RaycastResultCache);
            RaycastResult first = FindFirstRaycast(m_RaycastResultCache);
            data.pointerCurrentRaycast = first;
            m_RaycastResultCache.Clear();
            GameObject currentOverGo = first.gameObject;

            // Only the left button is handled, and no scroll event is sent even though scrollDelta
            // is filled; Unity also processes the right and middle buttons and scrolling.
            if (Input.GetMouseButtonDown(0)) PointerEvents.Press(eventSystem, data, currentOverGo);
            if (Input.GetMouseButtonUp(0))
            {
                PointerEvents.Release(data, currentOverGo);
                if (currentOverGo != data.pointerEnter)
                {
                    PointerEvents.ExitAndEnter(data, null);
                    PointerEvents.ExitAndEnter(data, currentOverGo);
                }
            }
            PointerEvents.ExitAndEnter(data, currentOverGo);
            PointerEvents.Drag(eventSystem, data);
        }
    }
}
