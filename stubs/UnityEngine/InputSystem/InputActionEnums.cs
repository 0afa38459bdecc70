// Stand-in for UnityEngine.InputSystem.InputActionType and InputActionPhase (Input System package),
// written for this project.
namespace UnityEngine.InputSystem
{
    internal enum InputActionType
    {
        Value,
        Button,
        PassThrough
    }

    internal enum InputActionPhase
    {
        Disabled,
        Waiting,
        Started,
        Performed,
        Canceled
    }
}
