// Stand-in for UnityEngine.Application (Unity engine), written for this project: a player build
// on Linux; persistentDataPath is a real folder the host sets.
using System;
using System.IO;

namespace UnityEngine
{
    public enum NetworkReachability
    {
        NotReachable,
        ReachableViaLocalAreaNetwork
    }

    public static class Application
    {
        private static string s_PersistentDataPath;

        /// <summary>A real folder; the host and the tests set it.</summary>
        public static string persistentDataPath
        {
            get
            {
                if (s_PersistentDataPath == null) persistentDataPath = Path.Combine(Path.GetTempPath(), "unity-persistent");
                return s_PersistentDataPath;
            }
            internal set
            {
                s_PersistentDataPath = value;
                Directory.CreateDirectory(value);
            }
        }

        public static string dataPath { get; internal set; } = AppContext.BaseDirectory.TrimEnd('/', '\\');
        public static string streamingAssetsPath { get { return Path.Combine(dataPath, "StreamingAssets"); } }
        public static bool isEditor { get { return false; } }
        public static bool isPlaying { get { return true; } }
        public static bool isFocused { get; internal set; } = true;
        public static int targetFrameRate { get; set; } = -1;
        public static NetworkReachability internetReachability { get; internal set; } = NetworkReachability.NotReachable;
        internal static bool QuitRequested { get; private set; }

        public static void Quit() { QuitRequested = true; }

        internal static void Reset()
        {
            QuitRequested = false;
        }
    }
}
