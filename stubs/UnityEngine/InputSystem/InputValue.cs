// Stand-in for UnityEngine.InputSystem.InputValue (Input System package), written for this project:
// the value the package's PlayerInput sends with an "On<Action>" message; the game's handlers take it
// (there is no PlayerInput here, so nothing sends one).
namespace UnityEngine.InputSystem
{
    public class InputValue
    {
        private readonly InputAction.CallbackContext m_Context;

        internal InputValue(InputAction.CallbackContext context)
        {
            m_Context = context;
        }

        public TValue Get<TValue>() where TValue : struct { return m_Context.ReadValue<TValue>(); }

        public bool isPressed { get { return m_Context.ReadValueAsButton(); } }
    }
}
