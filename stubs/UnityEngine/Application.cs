// Stand-in for UnityEngine.Application (Unity engine), written for this project: a player build
// on Linux; persistentDataPath is a real folder the host sets.
using System;
using System.IO;

namespace UnityEngine
{
    public enum RuntimePlatform
    {
        OSXEditor = 0,
        OSXPlayer = 1,
        WindowsPlayer = 2,
        WindowsEditor = 7,
        IPhonePlayer = 8,
        Android = 11,
        LinuxPlayer = 13,
        LinuxEditor = 16,
        WebGLPlayer = 17
    }

    public enum NetworkReachability
    {
        NotReachable,
        ReachableViaCarrierDataNetwork,
        ReachableViaLocalAreaNetwork
    }

    public enum SystemLanguage
    {
        Chinese = 6,
        English = 10,
        French = 14,
        German = 15,
        Japanese = 22,
        Korean = 23,
        Spanish = 34,
        ChineseSimplified = 40,
        ChineseTraditional = 41,
        Unknown = 42
    }

    public static class Application
    {
        public delegate void LogCallback(string condition, string stackTrace, LogType type);

        public static event LogCallback logMessageReceived;
        public static event LogCallback logMessageReceivedThreaded;
        public static event Action quitting;
        public static event Func<bool> wantsToQuit;
        public static event Action<bool> focusChanged;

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
        public static string temporaryCachePath { get { return Path.GetTempPath().TrimEnd('/', '\\'); } }
        public static bool isEditor { get { return false; } }
        public static bool isPlaying { get { return true; } }
        public static bool isFocused { get { return true; } }
        public static bool isMobilePlatform { get { return false; } }
        public static bool runInBackground { get; set; } = true;
        public static RuntimePlatform platform { get { return RuntimePlatform.LinuxPlayer; } }
        public static string version { get; internal set; } = "1.0";
        public static string productName { get; internal set; } = "Game";
        public static string companyName { get; internal set; } = "";
        public static string identifier { get; internal set; } = "";
        public static string unityVersion { get { return "2021.3.0f1"; } }
        public static int targetFrameRate { get; set; } = -1;
        public static SystemLanguage systemLanguage { get; internal set; } = SystemLanguage.English;
        public static NetworkReachability internetReachability { get; internal set; } = NetworkReachability.NotReachable;
        internal static bool QuitRequested { get; private set; }

        public static void Quit() { Quit(0); }

        public static void Quit(int exitCode)
        {
            if (wantsToQuit != null && !wantsToQuit()) return;
            QuitRequested = true;
            if (quitting != null) quitting();
        }

        public static void OpenURL(string url) { Debug.Log("OpenURL " + url); }

        internal static void RaiseLog(string text, LogType type)
        {
            if (logMessageReceived != null) logMessageReceived(text, "", type);
            if (logMessageReceivedThreaded != null) logMessageReceivedThreaded(text, "", type);
        }

        internal static void Reset()
        {
            logMessageReceived = null;
            logMessageReceivedThreaded = null;
            quitting = null;
            wantsToQuit = null;
            focusChanged = null;
            QuitRequested = false;
        }
    }
}
