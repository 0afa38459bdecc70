// Stand-in for UnityEngine.InputSystem.InputValue (Input System package), written for this project:
// the value a PlayerInput sends with an "On<Action>" message.
namespace UnityEngine.InputSystem
{
    public class InputValue
    {
        private readonly InputAction.CallbackContext m_Context;

        internal InputValue(InputAction.CallbackContext context)
        {
            m_Context = context;
        }

        public object Get() { return m_Context.ReadValueAsObject(); }

        public TValue Get<TValue>() where TValue : struct { return m_Context.ReadValue<TValue>(); }

        public bool isPressed { get { return m_Context.ReadValueAsButton(); } }
    }
}
