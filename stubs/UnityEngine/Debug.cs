// Stands in for the Unity engine: Debug (messages to the console, to the player log output_log.txt in
// Application.dataPath, and to Application.logMessageReceived).
using System;

namespace UnityEngine
{
    public static class Debug
    {
        /// <summary>
        /// Always true in this stub, unlike Unity, which gives true only in the Editor and in
        /// development builds.
        /// </summary>
        public static bool isDebugBuild { get { return true; } }

        static void Write(object message, LogType type)
        {
            string text = message == null ? "Null" : message.ToString();
            if (type == LogType.Log) Console.WriteLine(text);
            else Console.Error.WriteLine(type + ": " + text);
            System.IO.File.AppendAllText(System.IO.Path.Combine(Application.dataPath, "output_log.txt"), type + ": " + text + "\n");
            Application.RaiseLog(text, type == LogType.Log || type == LogType.Warning ? "" : Environment.StackTrace, type);
        }

        public static void Log(object message) { Write(message, LogType.Log); }
        public static void LogWarning(object message) { Write(message, LogType.Warning); }
        public static void LogError(object message) { Write(message, LogType.Error); }
        public static void LogException(Exception exception) { Write(exception, LogType.Exception); }
        public static void LogFormat(string format, params object[] args) { Log(string.Format(format, args)); }
        public static void LogErrorFormat(string format, params object[] args) { LogError(string.Format(format, args)); }

        /// <summary>
        /// Only writes a log line in this stub; in Unity it pauses the Editor.
        /// </summary>
        public static void Break() { Log("Debug.Break"); }
        /// <summary>
        /// Does nothing in this stub.
        /// </summary>
        public static void ClearDeveloperConsole() { }

        // Nothing is drawn here.
        public static void DrawLine(Vector3 start, Vector3 end) { }
        public static void DrawLine(Vector3 start, Vector3 end, Color color) { }
        public static void DrawLine(Vector3 start, Vector3 end, Color color, float duration) { }
        public static void DrawLine(Vector3 start, Vector3 end, Color color, float duration, bool depthTest) { }
        public static void DrawRay(Vector3 start, Vector3 dir) { }
        public static void DrawRay(Vector3 start, Vector3 dir, Color color) { }
        public static void DrawRay(Vector3 start, Vector3 dir, Color color, float duration) { }
        public static void DrawRay(Vector3 start, Vector3 dir, Color color, float duration, bool depthTest) { }
    }
}
