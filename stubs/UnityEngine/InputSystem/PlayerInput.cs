// Stand-in for UnityEngine.InputSystem.PlayerInput (Input System package), written for this
// project: while enabled it enables its actions' current map and tells the game about them: with
// SendMessages (or BroadcastMessages) it sends "On<ActionName>" with an InputValue to its game
// object (or its children too) when an action is performed, and for non-button actions when it is
// canceled; with InvokeCSharpEvents it raises onActionTriggered.
using System;
using UnityEngine.InputSystem.Utilities;

namespace UnityEngine.InputSystem
{
    public enum PlayerNotifications
    {
        SendMessages,
        BroadcastMessages,
        InvokeUnityEvents,
        InvokeCSharpEvents
    }

    public class PlayerInput : MonoBehaviour
    {
        [SerializeField] private InputActionAsset m_Actions;
        [SerializeField] private PlayerNotifications m_NotificationBehavior = PlayerNotifications.SendMessages;
        [SerializeField] private string m_DefaultActionMap;

        private InputActionMap m_CurrentActionMap;
        private InputActionAsset m_HookedActions;

        public event Action<InputAction.CallbackContext> onActionTriggered;

        public InputActionAsset actions
        {
            get { return m_Actions; }
            set
            {
                if (m_Actions == value) return;
                bool wasEnabled = isActiveAndEnabled;
                if (wasEnabled) Unhook();
                m_Actions = value;
                m_CurrentActionMap = null;
                if (wasEnabled) Hook();
            }
        }

        public PlayerNotifications notificationBehavior
        {
            get { return m_NotificationBehavior; }
            set { m_NotificationBehavior = value; }
        }

        public string defaultActionMap
        {
            get { return m_DefaultActionMap; }
            set { m_DefaultActionMap = value; }
        }

        public InputActionMap currentActionMap
        {
            get { return m_CurrentActionMap; }
            set
            {
                if (m_CurrentActionMap == value) return;
                bool wasActive = inputIsActive;
                if (m_CurrentActionMap != null) m_CurrentActionMap.Disable();
                m_CurrentActionMap = value;
                if (wasActive && m_CurrentActionMap != null) m_CurrentActionMap.Enable();
            }
        }

        public bool inputIsActive { get { return m_CurrentActionMap != null && m_CurrentActionMap.enabled; } }

        public void SwitchCurrentActionMap(string mapNameOrId)
        {
            currentActionMap = m_Actions != null ? m_Actions.FindActionMap(mapNameOrId, true) : null;
        }

        public void ActivateInput()
        {
            if (m_CurrentActionMap != null) m_CurrentActionMap.Enable();
        }

        public void DeactivateInput()
        {
            if (m_CurrentActionMap != null) m_CurrentActionMap.Disable();
        }

        private void OnEnable() { Hook(); }

        private void OnDisable() { Unhook(); }

        private void Hook()
        {
            if (m_Actions == null) return;
            m_HookedActions = m_Actions;
            foreach (InputAction a in m_Actions)
            {
                a.performed += OnActionTriggered;
                a.canceled += OnActionTriggered;
                a.started += OnActionTriggered;
            }
            if (m_CurrentActionMap == null)
            {
                m_CurrentActionMap = !string.IsNullOrEmpty(m_DefaultActionMap) ? m_Actions.FindActionMap(m_DefaultActionMap) : null;
                if (m_CurrentActionMap == null)
                {
                    ReadOnlyArray<InputActionMap> maps = m_Actions.actionMaps;
                    m_CurrentActionMap = maps.Count > 0 ? maps[0] : null;
                }
            }
            ActivateInput();
        }

        private void Unhook()
        {
            DeactivateInput();
            if (m_HookedActions == null) return;
            foreach (InputAction a in m_HookedActions)
            {
                a.performed -= OnActionTriggered;
                a.canceled -= OnActionTriggered;
                a.started -= OnActionTriggered;
            }
            m_HookedActions = null;
        }

        private void OnActionTriggered(InputAction.CallbackContext context)
        {
            switch (m_NotificationBehavior)
            {
                case PlayerNotifications.SendMessages:
                case PlayerNotifications.BroadcastMessages:
                    bool send = context.performed || (context.canceled && context.action.type != InputActionType.Button);
                    if (!send) return;
                    string message = "On" + context.action.name;
                    InputValue value = new InputValue(context);
                    if (m_NotificationBehavior == PlayerNotifications.SendMessages)
                        gameObject.SendMessage(message, value, SendMessageOptions.DontRequireReceiver);
                    else
                        gameObject.BroadcastMessage(message, value, SendMessageOptions.DontRequireReceiver);
                    break;
                case PlayerNotifications.InvokeCSharpEvents:
                    if (onActionTriggered != null) onActionTriggered(context);
                    break;
            }
        }
    }
}
