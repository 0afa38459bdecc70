// Stand-in for UnityEngine.InputSystem.InputControlScheme (Input System package), written for this
// project: plain, a named group of bindings (the game only passes an asset's schemes on).
namespace UnityEngine.InputSystem
{
    public struct InputControlScheme
    {
    }
}
