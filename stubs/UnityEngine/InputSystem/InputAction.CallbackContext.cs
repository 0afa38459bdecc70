// Stand-in for UnityEngine.InputSystem.InputAction.CallbackContext (Input System package), written
// for this project: what an action's started, performed and canceled handlers receive.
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
            private readonly double m_Time;

            internal CallbackContext(InputAction action, InputActionPhase phase, object value, float magnitude, double time)
            {
                m_Action = action;
                m_Phase = phase;
                m_Value = value;
                m_Magnitude = magnitude;
                m_Time = time;
            }

            public InputAction action { get { return m_Action; } }

            public InputActionPhase phase { get { return m_Phase; } }

            public bool started { get { return m_Phase == InputActionPhase.Started; } }

            public bool performed { get { return m_Phase == InputActionPhase.Performed; } }

            public bool canceled { get { return m_Phase == InputActionPhase.Canceled; } }

            public double time { get { return m_Time; } }

            public TValue ReadValue<TValue>() where TValue : struct
            {
                return Convert<TValue>(m_Value, m_Action);
            }

            public object ReadValueAsObject() { return m_Value; }

            public bool ReadValueAsButton() { return m_Magnitude >= PressPoint; }

            public override string ToString()
            {
                return "{ action=" + m_Action + " phase=" + m_Phase + " }";
            }
        }
    }
}
