// Stand-in for UnityEngine.Device.Screen (Unity engine), written for this project: the device's
// screen, which outside the editor's simulator is UnityEngine.Screen; the game only names it (in a
// using alias), so it has no members here.
namespace UnityEngine.Device
{
    public static class Screen
    {
    }
}
