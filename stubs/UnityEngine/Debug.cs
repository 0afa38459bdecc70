// Stand-in for UnityEngine.Debug (Unity engine), written for this project: log lines go to the
// console; the host keeps the errors for tests to read.
using System;

namespace UnityEngine
{
    internal enum LogType
    {
        Error,
        Warning,
        Log,
        Exception
    }

    public static class Debug
    {
        /// <summary>
        /// Always true in this stub; Unity gives false in a player built without the development
        /// option.
        /// </summary>
        public static bool isDebugBuild { get { return true; } }

        internal static void Write(LogType type, object message, Object context)
        {
            string text = message == null ? "Null" : message.ToString();
            string prefix = type == LogType.Log ? "" : type == LogType.Warning ? "Warning: " : type == LogType.Exception ? "Exception: " : "Error: ";
            if (EngineHost.LogToConsole) Console.WriteLine(prefix + text);
            if (type == LogType.Error || type == LogType.Exception) EngineHost.Errors.Add(text);
        }

        public static void Log(object message) { Write(LogType.Log, message, null); }
        public static void Log(object message, Object context) { Write(LogType.Log, message, context); }
        public static void LogWarning(object message) { Write(LogType.Warning, message, null); }
        public static void LogError(object message) { Write(LogType.Error, message, null); }
        internal static void LogException(Exception exception) { Write(LogType.Exception, exception, null); }
        internal static void LogException(Exception exception, Object context) { Write(LogType.Exception, exception, context); }

        /// <summary>
        /// Does nothing here, where Unity pauses the editor.
        /// </summary>
        public static void Break() { }

        public static void DrawLine(Vector3 start, Vector3 end, Color color) { }
        public static void DrawRay(Vector3 start, Vector3 dir, Color color, float duration) { }
    }
}
