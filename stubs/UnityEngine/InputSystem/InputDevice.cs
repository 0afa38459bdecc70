// Stand-in for UnityEngine.InputSystem.InputDevice (Input System package), written for this
// project: plain, a device an action collection can be limited to; the stand-in's actions read the
// engine's legacy input state whatever the devices.
namespace UnityEngine.InputSystem
{
    public class InputDevice
    {
    }
}
