// Stand-in for UnityEngine.ColorUtility (Unity engine), written for this project: converts colors
// to HTML color strings for real.
namespace UnityEngine
{
    public static class ColorUtility
    {
        private static string Hex(float v)
        {
            return Mathf.Clamp(Mathf.RoundToInt(v * 255f), 0, 255).ToString("X2");
        }

        public static string ToHtmlStringRGB(Color color) { return Hex(color.r) + Hex(color.g) + Hex(color.b); }
    }
}
