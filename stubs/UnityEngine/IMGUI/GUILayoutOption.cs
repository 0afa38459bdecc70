// Stand-in for UnityEngine.GUILayoutOption (Unity engine, IMGUI), written for this project: plain.
namespace UnityEngine
{
    public sealed class GUILayoutOption
    {
        internal GUILayoutOption()
        {
        }
    }
}
