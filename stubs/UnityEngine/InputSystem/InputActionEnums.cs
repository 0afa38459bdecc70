// Stand-in for UnityEngine.InputSystem.InputActionType and InputActionPhase (Input System package),
// written for this project.
namespace UnityEngine.InputSystem
{
    public enum InputActionType
    {
        Value,
        Button,
        PassThrough
    }

    public enum InputActionPhase
    {
        Disabled,
        Waiting,
        Started,
        Performed,
        Canceled
    }
}
