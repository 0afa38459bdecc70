// Stand-in for UnityEngine.GUILayout (Unity engine, IMGUI), written for this project: plain, nothing
// is drawn or clicked: buttons return false, toggles and text fields return the value given.
namespace UnityEngine
{
    public static class GUILayout
    {
        public static void Label(string text, params GUILayoutOption[] options)
        {
        }

        public static bool Button(string text, params GUILayoutOption[] options) { return false; }

        public static bool Toggle(bool value, string text, params GUILayoutOption[] options) { return value; }

        public static string TextField(string text, params GUILayoutOption[] options) { return text; }

        public static void BeginHorizontal(params GUILayoutOption[] options)
        {
        }

        public static void EndHorizontal()
        {
        }
    }
}
