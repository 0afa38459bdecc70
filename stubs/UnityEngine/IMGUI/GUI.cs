// Stand-in for UnityEngine.GUI (Unity engine, IMGUI), written for this project: plain, nothing is
// drawn (OnGUI is never called by the stand-in engine).
namespace UnityEngine
{
    public static class GUI
    {
        public static Color contentColor { get; set; } = Color.white;

        public static void DrawTexture(Rect position, Texture image)
        {
        }
    }
}
