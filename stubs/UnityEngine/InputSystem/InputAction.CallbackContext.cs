// Stand-in for UnityEngine.InputSystem.InputAction.CallbackContext (Input System package), written
// for this project: what an action's performed and canceled handlers receive.
namespace UnityEngine.InputSystem
{
    public sealed partial class InputAction
    {
        public struct CallbackContext
        {
            private readonly InputAction m_Action;
            private readonly InputActionPhase m_Phase;
            private readonly object m_Value;
            private readonly float m_Magnitude;

            internal CallbackContext(InputAction action, InputActionPhase phase, object value, float magnitude)
            {
                m_Action = action;
                m_Phase = phase;
                m_Value = value;
                m_Magnitude = magnitude;
            }

            public InputAction action { get { return m_Action; } }

            public TValue ReadValue<TValue>() where TValue : struct
            {
                return Convert<TValue>(m_Value, m_Action);
            }

            /// <summary>
            /// The press point is fixed at 0.5 here, while the Input System takes it from its
            /// settings.
            /// </summary>
            internal bool ReadValueAsButton() { return m_Magnitude >= PressPoint; }

            public override string ToString()
            {
                return "{ action=" + m_Action + " phase=" + m_Phase + " }";
            }
        }
    }
}
