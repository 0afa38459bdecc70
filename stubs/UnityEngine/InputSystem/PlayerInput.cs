// Stand-in for UnityEngine.InputSystem.PlayerInput (Input System package), written for this
// project, with the "Send Messages" behaviour: while enabled, its actions are on, and each time an
// action is performed or canceled (a release, a stick back at rest) its object's components get the
// message "On<Action>" with the action's InputValue.
namespace UnityEngine.InputSystem
{
    public class PlayerInput : MonoBehaviour
    {
        public InputActionAsset actions;

        private void OnEnable()
        {
            foreach (InputAction action in actions)
            {
                action.performed += Send;
                action.canceled += Send;
            }
            actions.Enable();
        }

        private void OnDisable()
        {
            actions.Disable();
            foreach (InputAction action in actions)
            {
                action.performed -= Send;
                action.canceled -= Send;
            }
        }

        private void Send(InputAction.CallbackContext context)
        {
            foreach (MonoBehaviour b in GetComponents<MonoBehaviour>())
            {
                Messages.Call(b, "On" + context.action.name, new InputValue(context));
            }
        }
    }
}
