// Stand-in for UnityEngine.RenderSettings (Unity engine), written for this project: plain static
// values of the scene's lighting, sky and fog.
using UnityEngine.Rendering;

namespace UnityEngine
{
    public static class RenderSettings
    {
        public static Material skybox { get; set; }
        public static Light sun { get; set; }
        public static AmbientMode ambientMode { get; set; }
        public static Color ambientSkyColor { get; set; }
        public static Color ambientEquatorColor { get; set; }
        public static Color ambientGroundColor { get; set; }
        public static Color ambientLight { get; set; }
        public static float ambientIntensity { get; set; }
        public static bool fog { get; set; }

        static RenderSettings() { Reset(); }

        internal static void Reset()
        {
            skybox = null;
            sun = null;
            ambientMode = AmbientMode.Skybox;
            ambientSkyColor = new Color(0.212f, 0.227f, 0.259f, 1f);
            ambientEquatorColor = new Color(0.114f, 0.125f, 0.133f, 1f);
            ambientGroundColor = new Color(0.047f, 0.043f, 0.035f, 1f);
            // Copied only once here, so setting ambientLight or ambientSkyColor later leaves the
            // other unchanged, unlike Unity, where both are the same value.
            ambientLight = ambientSkyColor;
            ambientIntensity = 1f;
            fog = false;
        }
    }
}

namespace UnityEngine.Rendering
{
    public enum AmbientMode
    {
        /// <summary>
        /// Unity's enum also has Trilight (1), Flat (3) and Custom (4).
        /// </summary>
        Skybox = 0
    }
}
