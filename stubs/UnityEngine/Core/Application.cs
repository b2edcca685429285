// Stand-in for the Unity engine (not the engine): Application, Debug, Screen and the player's settings.
using System;
using System.IO;

namespace UnityEngine
{
    public enum RuntimePlatform { OSXEditor = 0, OSXPlayer = 1, WindowsPlayer = 2, WindowsEditor = 7, LinuxPlayer = 13, LinuxEditor = 16 }
    public enum LogType { Error = 0, Assert = 1, Warning = 2, Log = 3, Exception = 4 }
    public enum StackTraceLogType { None = 0, ScriptOnly = 1, Full = 2 }
    public enum FullScreenMode { ExclusiveFullScreen = 0, FullScreenWindow = 1, MaximizedWindow = 2, Windowed = 3 }

    public static class Application
    {
        static string dataPathValue = Path.GetFullPath("Assets");
        static string persistentPathValue = Path.Combine(Path.GetTempPath(), "unity-standin-data");
        internal static bool focused = true;

        public static string dataPath => dataPathValue;
        public static string persistentDataPath => persistentPathValue;
        public static string streamingAssetsPath => Path.Combine(dataPathValue, "StreamingAssets");
        public static bool isPlaying => true;
        public static bool isEditor => false;
        public static bool isFocused => focused;
        /// <summary>
        /// Fixed at LinuxPlayer whatever the host is; Unity reports the platform it runs on.
        /// </summary>
        public static RuntimePlatform platform => RuntimePlatform.LinuxPlayer;
        public static int targetFrameRate { get; set; } = -1;
        public static string productName => "Game";
        public static string version => "1.0";
        public static bool quitRequested { get; private set; }

        public static event Action<string, string, LogType> logMessageReceived;
        public static event Action quitting;

        // ---- host API ----
        public static void SetPaths(string dataPath, string persistentDataPath)
        {
            dataPathValue = Path.GetFullPath(dataPath);
            persistentPathValue = Path.GetFullPath(persistentDataPath);
            Directory.CreateDirectory(persistentPathValue);
            PlayerPrefs.ResetCache();
        }

        /// <summary>
        /// Only prints the URL; Unity opens it with the system's default handler.
        /// </summary>
        public static void OpenURL(string url) => Console.Out.WriteLine($"OpenURL: {url}");
        /// <summary>
        /// Sets the flag and raises quitting, but the process keeps running; a Unity player quits.
        /// </summary>
        public static void Quit() { quitRequested = true; quitting?.Invoke(); }
        /// <summary>
        /// Empty here; Unity changes how much stack trace it records for that log type.
        /// </summary>
        public static void SetStackTraceLogType(LogType logType, StackTraceLogType stackTraceType) { }
        internal static void RaiseLog(string message, string stack, LogType type) => logMessageReceived?.Invoke(message, stack, type);
        internal static void ResetState() { quitRequested = false; focused = true; targetFrameRate = -1; }
    }

    public static class Debug
    {
        public static void Log(object message) => Write(LogType.Log, message);
        public static void Log(object message, Object context) => Write(LogType.Log, message);
        public static void LogWarning(object message) => Write(LogType.Warning, message);
        public static void LogWarning(object message, Object context) => Write(LogType.Warning, message);
        public static void LogError(object message) => Write(LogType.Error, message);
        public static void LogError(object message, Object context) => Write(LogType.Error, message);
        public static void LogException(Exception exception) => Write(LogType.Exception, exception);
        public static void LogFormat(string format, params object[] args) => Write(LogType.Log, string.Format(format, args));
        public static void LogWarningFormat(string format, params object[] args) => Write(LogType.Warning, string.Format(format, args));
        public static void LogErrorFormat(string format, params object[] args) => Write(LogType.Error, string.Format(format, args));
        public static void Assert(bool condition) { if (!condition) Write(LogType.Assert, "Assertion failed"); }
        public static void Assert(bool condition, object message) { if (!condition) Write(LogType.Assert, message); }
        /// <summary>
        /// Draws nothing here; Unity draws the line in the Scene view.
        /// </summary>
        public static void DrawLine(Vector3 start, Vector3 end, Color color = default, float duration = 0f) { }
        public static void DrawRay(Vector3 start, Vector3 dir, Color color = default, float duration = 0f) { }

        static void Write(LogType type, object message)
        {
            string text = message?.ToString() ?? "Null";
            string line = type switch { LogType.Log => text, LogType.Warning => "Warning: " + text, LogType.Exception => "Exception: " + text, _ => "Error: " + text };
            (type == LogType.Log ? Console.Out : Console.Error).WriteLine(line);
            // Listeners get a stack trace only for exceptions; Unity also passes one for other log
            // calls when its stack-trace settings record them.
            Application.RaiseLog(text, message is Exception e ? e.StackTrace : "", type);
        }
    }

    public struct Resolution
    {
        public int width { get; set; }
        public int height { get; set; }
        public int refreshRate { get; set; }
        public override string ToString() => $"{width} x {height} @ {refreshRate}Hz";
    }

    // A fixed screen; SetResolution changes its size as a player window would.
    public static class Screen
    {
        public static int width { get; private set; } = 1920;
        public static int height { get; private set; } = 1080;
        public static float dpi => 96f;
        public static FullScreenMode fullScreenMode { get; set; } = FullScreenMode.FullScreenWindow;
        public static bool fullScreen { get => fullScreenMode != FullScreenMode.Windowed; set => fullScreenMode = value ? FullScreenMode.FullScreenWindow : FullScreenMode.Windowed; }
        public static Resolution currentResolution => new Resolution { width = width, height = height, refreshRate = 60 };
        public static Resolution[] resolutions { get; } =
        {
            new Resolution { width = 1280, height = 720, refreshRate = 60 },
            new Resolution { width = 1600, height = 900, refreshRate = 60 },
            new Resolution { width = 1920, height = 1080, refreshRate = 60 },
            new Resolution { width = 2560, height = 1440, refreshRate = 60 },
        };
        public static void SetResolution(int w, int h, FullScreenMode mode) { width = w; height = h; fullScreenMode = mode; }
        public static void SetResolution(int w, int h, bool full) => SetResolution(w, h, full ? FullScreenMode.FullScreenWindow : FullScreenMode.Windowed);
        internal static void ResetState() => SetResolution(1920, 1080, FullScreenMode.FullScreenWindow);
    }

}
