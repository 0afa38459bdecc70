// Stand-in for UnityEngine.Device.Screen (Unity engine), written for this project: the device's
// screen, which outside the editor's simulator is UnityEngine.Screen; every member hands on to it.
namespace UnityEngine.Device
{
    public static class Screen
    {
        public static int width { get { return UnityEngine.Screen.width; } }

        public static int height { get { return UnityEngine.Screen.height; } }

        public static float dpi { get { return UnityEngine.Screen.dpi; } }

        public static bool fullScreen
        {
            get { return UnityEngine.Screen.fullScreen; }
            set { UnityEngine.Screen.fullScreen = value; }
        }

        public static FullScreenMode fullScreenMode
        {
            get { return UnityEngine.Screen.fullScreenMode; }
            set { UnityEngine.Screen.fullScreenMode = value; }
        }

        public static ScreenOrientation orientation
        {
            get { return UnityEngine.Screen.orientation; }
            set { UnityEngine.Screen.orientation = value; }
        }

        public static int sleepTimeout
        {
            get { return UnityEngine.Screen.sleepTimeout; }
            set { UnityEngine.Screen.sleepTimeout = value; }
        }

        public static Rect safeArea { get { return UnityEngine.Screen.safeArea; } }

        public static Resolution currentResolution { get { return UnityEngine.Screen.currentResolution; } }

        public static Resolution[] resolutions { get { return UnityEngine.Screen.resolutions; } }

        public static void SetResolution(int width, int height, bool fullscreen) { UnityEngine.Screen.SetResolution(width, height, fullscreen); }

        public static void SetResolution(int width, int height, bool fullscreen, int preferredRefreshRate) { UnityEngine.Screen.SetResolution(width, height, fullscreen, preferredRefreshRate); }

        public static void SetResolution(int width, int height, FullScreenMode fullscreenMode) { UnityEngine.Screen.SetResolution(width, height, fullscreenMode); }
    }
}
