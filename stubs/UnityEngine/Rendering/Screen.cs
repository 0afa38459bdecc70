// Stand-in for UnityEngine.Screen and Resolution (Unity engine), written for this project: plain,
// a 1920x1080 screen until SetResolution changes it.
namespace UnityEngine
{
    public enum FullScreenMode
    {
        FullScreenWindow = 1,
        Windowed = 3
    }

    public enum ScreenOrientation
    {
        LandscapeLeft = 3
    }

    public struct Resolution
    {
        internal int width { get; set; }
        internal int height { get; set; }
        internal int refreshRate { get; set; }

        public override string ToString() { return width + " x " + height + " @ " + refreshRate + "Hz"; }
    }

    public static class Screen
    {
        internal const int DefaultWidth = 1920;
        internal const int DefaultHeight = 1080;

        private static int s_Width = DefaultWidth;
        private static int s_Height = DefaultHeight;
        private static FullScreenMode s_Mode = FullScreenMode.FullScreenWindow;

        public static int width { get { return s_Width; } }

        public static int height { get { return s_Height; } }

        internal static float dpi { get; set; } = 96f;

        public static bool fullScreen
        {
            get { return s_Mode != FullScreenMode.Windowed; }
            set { s_Mode = value ? FullScreenMode.FullScreenWindow : FullScreenMode.Windowed; }
        }

        internal static FullScreenMode fullScreenMode
        {
            get { return s_Mode; }
            set { s_Mode = value; }
        }

        internal static ScreenOrientation orientation { get; set; } = ScreenOrientation.LandscapeLeft;

        internal static int sleepTimeout { get; set; } = -2;

        internal static Rect safeArea { get { return new Rect(0f, 0f, s_Width, s_Height); } }

        internal static Resolution currentResolution
        {
            // Gives the window's size, while Unity gives the desktop's resolution when the player
            // runs in a window.
            get { return new Resolution { width = s_Width, height = s_Height, refreshRate = 60 }; }
        }

        internal static Resolution[] resolutions
        {
            get
            {
                return new[]
                {
                    new Resolution { width = 1280, height = 720, refreshRate = 60 },
                    new Resolution { width = 1600, height = 900, refreshRate = 60 },
                    new Resolution { width = 1920, height = 1080, refreshRate = 60 },
                    new Resolution { width = 2560, height = 1440, refreshRate = 60 }
                };
            }
        }

        public static void SetResolution(int width, int height, bool fullscreen)
        {
            SetResolution(width, height, fullscreen ? FullScreenMode.FullScreenWindow : FullScreenMode.Windowed);
        }

        internal static void SetResolution(int width, int height, bool fullscreen, int preferredRefreshRate)
        {
            // The refresh rate argument is ignored here.
            SetResolution(width, height, fullscreen);
        }

        internal static void SetResolution(int width, int height, FullScreenMode fullscreenMode)
        {
            // Applied at once, so width and height change right away; in Unity the switch waits
            // until the current frame has finished.
            s_Width = Mathf.Max(1, width);
            s_Height = Mathf.Max(1, height);
            s_Mode = fullscreenMode;
        }

        internal static void Reset()
        {
            s_Width = DefaultWidth;
            s_Height = DefaultHeight;
            s_Mode = FullScreenMode.FullScreenWindow;
            dpi = 96f;
            orientation = ScreenOrientation.LandscapeLeft;
            sleepTimeout = -2;
        }
    }
}
