// Stand-in for UnityEngine.Time (Unity engine), written for this project: game time advanced by
// the host's frame loop, scaled by timeScale.
namespace UnityEngine
{
    public static class Time
    {
        private static float s_UnscaledDelta;
        private static bool s_InFixed;

        /// <summary>
        /// Unity gives fixedTime when this is read inside a fixed step; this stub always gives the
        /// frame's time.
        /// </summary>
        public static float time { get; private set; }
        public static float timeSinceLevelLoad { get { return time - s_LevelLoadTime; } }
        public static float unscaledTime { get; private set; }
        /// <summary>
        /// Unity reads a real clock here; this stub sums the deltas the host passed to BeginFrame.
        /// </summary>
        public static float realtimeSinceStartup { get { return unscaledTime; } }
        internal static double realtimeSinceStartupAsDouble { get { return unscaledTime; } }
        public static float fixedTime { get; private set; }
        public static int frameCount { get; private set; }
        public static float timeScale { get; set; } = 1f;
        public static float fixedDeltaTime { get; set; } = 0.02f;
        internal static float maximumDeltaTime { get; set; } = 0.3333333f;
        internal static bool inFixedTimeStep { get { return s_InFixed; } }
        public static float deltaTime { get { return s_InFixed ? fixedDeltaTime : Mathf.Min(s_UnscaledDelta, maximumDeltaTime) * timeScale; } }
        public static float unscaledDeltaTime { get { return s_UnscaledDelta; } }

        private static float s_LevelLoadTime;

        internal static void Reset()
        {
            time = 0f;
            unscaledTime = 0f;
            fixedTime = 0f;
            frameCount = 0;
            timeScale = 1f;
            fixedDeltaTime = 0.02f;
            s_UnscaledDelta = 0f;
            s_LevelLoadTime = 0f;
            s_InFixed = false;
        }

        internal static void BeginFrame(float unscaledDelta)
        {
            s_UnscaledDelta = unscaledDelta;
            frameCount++;
            unscaledTime += unscaledDelta;
            time += Mathf.Min(unscaledDelta, maximumDeltaTime) * timeScale;
        }

        internal static void BeginFixedStep()
        {
            s_InFixed = true;
            fixedTime += fixedDeltaTime;
        }

        internal static void EndFixedStep() { s_InFixed = false; }

        internal static void LevelLoaded() { s_LevelLoadTime = time; }
    }
}
