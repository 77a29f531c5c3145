// Stands in for the Unity engine: Application (data folders under GAME_DATA_DIR, platform, quit) and SystemInfo.
using System;
using System.IO;

namespace UnityEngine
{
    public enum LogType { Error = 0, Assert = 1, Warning = 2, Log = 3, Exception = 4 }

    public enum RuntimePlatform { OSXPlayer = 1, WindowsPlayer = 2, LinuxPlayer = 13 }

    public enum DeviceType { Unknown = 0, Handheld = 1, Console = 2, Desktop = 3 }

    public static class Application
    {
        public delegate void LogCallback(string condition, string stackTrace, LogType type);

        public static event LogCallback logMessageReceived;

        // The game's folders lie under the folder named by GAME_DATA_DIR (default: <temp>/GameData).
        static string Folder(string sub)
        {
            string root = Environment.GetEnvironmentVariable("GAME_DATA_DIR");
            if (string.IsNullOrEmpty(root)) root = Path.Combine(Path.GetTempPath(), "GameData");
            string dir = Path.Combine(root, sub);
            Directory.CreateDirectory(dir);
            return dir;
        }

        public static string persistentDataPath { get { return Folder("persistent"); } }
        public static string dataPath { get { return Folder("data"); } }
        public static string streamingAssetsPath { get { return Folder(Path.Combine("data", "StreamingAssets")); } }

        /// <summary>
        /// Always true here, and isEditor is always false; in Unity isPlaying is false in the
        /// editor outside Play mode.
        /// </summary>
        public static bool isPlaying { get { return true; } }
        public static bool isEditor { get { return false; } }
        public static bool runInBackground { get; set; }
        public static int targetFrameRate { get; set; } = -1;

        public static RuntimePlatform platform
        {
            get
            {
                if (OperatingSystem.IsWindows()) return RuntimePlatform.WindowsPlayer;
                if (OperatingSystem.IsMacOS()) return RuntimePlatform.OSXPlayer;
                return RuntimePlatform.LinuxPlayer;
            }
        }

        /// <summary>
        /// Only logs here; Unity opens the URL with the system's default handler.
        /// </summary>
        public static void OpenURL(string url) { Debug.Log("OpenURL: " + url); }

        // Sends OnApplicationQuit to the running behaviours; the start program stops when EngineLoop.QuitRequested.
        public static void Quit() { EngineLoop.Quit(); }

        internal static void RaiseLog(string condition, string stackTrace, LogType type)
        {
            LogCallback handler = logMessageReceived;
            if (handler != null) handler(condition, stackTrace, type);
        }
    }

    public static class SystemInfo
    {
        /// <summary>
        /// This is the memory the .NET GC sees as available, in MB, which a process limit can keep
        /// below installed RAM; Unity reports system RAM.
        /// </summary>
        public static int systemMemorySize { get { return (int)(GC.GetGCMemoryInfo().TotalAvailableMemoryBytes / (1024 * 1024)); } }
        public static string operatingSystem { get { return Environment.OSVersion.ToString(); } }
        public static int processorCount { get { return Environment.ProcessorCount; } }
        public static DeviceType deviceType { get { return DeviceType.Desktop; } }
        public static string deviceModel { get { return Environment.MachineName; } }
        // No graphics device here.
        public static int graphicsMemorySize { get { return 0; } }
        public static string graphicsDeviceName { get { return "Null Device"; } }
        public static Rendering.GraphicsDeviceType graphicsDeviceType { get { return Rendering.GraphicsDeviceType.Null; } }
        public static int graphicsShaderLevel { get { return 0; } }
        public static int maxTextureSize { get { return 0; } }
    }
}

namespace UnityEngine.Rendering
{
    public enum GraphicsDeviceType { Null = 4 }
}
