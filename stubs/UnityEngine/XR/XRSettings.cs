// Stand-in for UnityEngine.XR.XRSettings (Unity engine), written for this project: holds the values;
// the eye texture is the simulated headset's (0 x 0 with no device), scaled by
// eyeTextureResolutionScale.
namespace UnityEngine.XR
{
    public static class XRSettings
    {
        private const int EyeWidth = 1440;
        private const int EyeHeight = 1584;

        private static float s_ResolutionScale = 1f;
        private static float s_ViewportScale = 1f;

        public static float eyeTextureResolutionScale
        {
            get { return s_ResolutionScale; }
            set { s_ResolutionScale = value > 0f ? value : s_ResolutionScale; }
        }

        /// <summary>Part of the eye texture rendered to, 0..1.</summary>
        public static float renderViewportScale
        {
            get { return s_ViewportScale; }
            set { s_ViewportScale = Mathf.Clamp01(value); }
        }

        public static int eyeTextureWidth { get { return XRState.Present ? Mathf.RoundToInt(EyeWidth * s_ResolutionScale) : 0; } }

        public static int eyeTextureHeight { get { return XRState.Present ? Mathf.RoundToInt(EyeHeight * s_ResolutionScale) : 0; } }

        internal static void Reset()
        {
            s_ResolutionScale = 1f;
            s_ViewportScale = 1f;
        }
    }
}
