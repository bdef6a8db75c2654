// Stand-in for the Unity engine: Time, Application, Debug, Screen, PlayerPrefs, Random, Gizmos and the platform enums.
using System;
using System.Collections.Generic;
using System.IO;
using System.Text.Json;
using UnityStandIn;

namespace UnityEngine
{
    public enum RuntimePlatform
    {
        OSXEditor = 0, OSXPlayer = 1, WindowsPlayer = 2, WindowsEditor = 7, IPhonePlayer = 8, Android = 11,
        LinuxPlayer = 13, LinuxEditor = 16, WebGLPlayer = 17, tvOS = 31, VisionOS = 47
    }

    public enum ScreenOrientation { Portrait = 1, PortraitUpsideDown = 2, LandscapeLeft = 3, LandscapeRight = 4, AutoRotation = 5 }

    public enum LogType { Error = 0, Assert = 1, Warning = 2, Log = 3, Exception = 4 }

    /// <summary>Frame time, advanced by <see cref="Engine.Step"/> by the host's fixed frame delta.</summary>
    public static class Time
    {
        public static float time { get; private set; }
        public static float deltaTime { get; private set; }
        public static float unscaledTime { get; private set; }
        public static float unscaledDeltaTime { get; private set; }
        /// <summary>
        /// This equals unscaledTime, so it moves only in frame steps of the host's delta. Unity's
        /// realtimeSinceStartup reads the real clock and also advances within a frame.
        /// </summary>
        public static float realtimeSinceStartup => unscaledTime;
        public static int frameCount { get; private set; }
        public static float timeScale { get; set; } = 1f;

        internal static void Advance(float delta)
        {
            frameCount++;
            unscaledDeltaTime = delta;
            unscaledTime += delta;
            deltaTime = delta * timeScale;
            time += deltaTime;
        }

        internal static void Reset()
        {
            time = deltaTime = unscaledTime = unscaledDeltaTime = 0f;
            frameCount = 0;
            timeScale = 1f;
        }
    }

    public static class Application
    {
        public delegate void LogCallback(string condition, string stackTrace, LogType type);

        public static event LogCallback logMessageReceived;

        public static RuntimePlatform platform => Engine.Settings.Platform;
        /// <summary>
        /// This is fixed at true. Unity gives false in the editor outside Play mode.
        /// </summary>
        public static bool isPlaying => true;
        public static int targetFrameRate { get; set; } = -1;
        /// <summary>
        /// This is the running program's directory without a trailing separator, not Unity's game
        /// data folder.
        /// </summary>
        public static string dataPath => AppContext.BaseDirectory.TrimEnd(Path.DirectorySeparatorChar);

        public static string persistentDataPath
        {
            get
            {
                var path = Engine.Settings.PersistentDataPath;
                Directory.CreateDirectory(path);
                return path;
            }
        }

        /// <summary>Opens nothing: the URL is recorded in <see cref="Engine.OpenedUrls"/>.</summary>
        public static void OpenURL(string url) => Engine.OpenedUrls.Add(url);

        internal static void RaiseLog(string condition, string stackTrace, LogType type) => logMessageReceived?.Invoke(condition, stackTrace, type);
    }

    /// <summary>Writes to standard error, so standard output stays the host's.</summary>
    public static class Debug
    {
        public static void Log(object message) => Write(LogType.Log, message);
        public static void LogWarning(object message) => Write(LogType.Warning, message);
        public static void LogError(object message) => Write(LogType.Error, message);
        public static void LogException(Exception exception) => LogException(exception, null);

        /// <summary>
        /// The context argument is ignored. Unity uses it to link the message to an object.
        /// </summary>
        public static void LogException(Exception exception, Object context)
        {
            Console.Error.WriteLine($"[Exception] {exception}");
            Application.RaiseLog(exception.GetType().Name + ": " + exception.Message, exception.StackTrace ?? "", LogType.Exception);
        }

        static void Write(LogType type, object message)
        {
            string text = message?.ToString() ?? "Null";
            Console.Error.WriteLine($"[{type}] {text}");
            Application.RaiseLog(text, "", type);
        }
    }

    public static class Screen
    {
        /// <summary>A portrait orientation turns the screen: width and height swap, as on a device.</summary>
        public static ScreenOrientation orientation { get; set; } = ScreenOrientation.LandscapeLeft;
        static bool Portrait => orientation == ScreenOrientation.Portrait || orientation == ScreenOrientation.PortraitUpsideDown;
        public static int width => Portrait ? Engine.Settings.ScreenHeight : Engine.Settings.ScreenWidth;
        public static int height => Portrait ? Engine.Settings.ScreenWidth : Engine.Settings.ScreenHeight;
        /// <summary>
        /// This is a fixed 96, where Unity reports the device's value, or 0 when it is unknown.
        /// </summary>
        public static float dpi => 96f;
        /// <summary>
        /// This is always the whole screen, where Unity reports the device's safe area.
        /// </summary>
        public static Rect safeArea => new Rect(0f, 0f, width, height);
    }

    public class TouchScreenKeyboard
    {
        public static bool visible => false;
        public static Rect area => new Rect(0f, 0f, 0f, 0f);
    }

    /// <summary>Draws nothing.</summary>
    public static class Gizmos
    {
        public static Color color { get; set; }
        public static void DrawWireCube(Vector3 center, Vector3 size) { }
        public static void DrawWireSphere(Vector3 center, float radius) { }
    }

    /// <summary>
    /// This class is empty: none of Unity's Random members, such as Range or value, exist here.
    /// </summary>
    public static class Random
    {
    }

    /// <summary>Kept in PlayerPrefs.json under <see cref="Application.persistentDataPath"/>, loaded lazily, written on every change.</summary>
    public static class PlayerPrefs
    {
        sealed class Store
        {
            public Dictionary<string, int> ints { get; set; } = new Dictionary<string, int>();
            public Dictionary<string, float> floats { get; set; } = new Dictionary<string, float>();
            public Dictionary<string, string> strings { get; set; } = new Dictionary<string, string>();
        }

        static Store s_Store;
        static readonly object s_Lock = new object();

        static string FilePath => Path.Combine(Application.persistentDataPath, "PlayerPrefs.json");

        static Store Data
        {
            get
            {
                if (s_Store != null) return s_Store;
                try { s_Store = File.Exists(FilePath) ? JsonSerializer.Deserialize<Store>(File.ReadAllText(FilePath)) : null; }
                catch (Exception e) { Debug.LogWarning("PlayerPrefs file unreadable, starting empty: " + e.Message); }
                return s_Store ??= new Store();
            }
        }

        internal static void Forget() { lock (s_Lock) s_Store = null; }

        public static int GetInt(string key, int defaultValue = 0) { lock (s_Lock) return Data.ints.TryGetValue(key, out var v) ? v : defaultValue; }
        public static string GetString(string key, string defaultValue = "") { lock (s_Lock) return Data.strings.TryGetValue(key, out var v) ? v : defaultValue; }

        public static void SetInt(string key, int value) => Change(s => { Remove(s, key); s.ints[key] = value; });
        public static void SetString(string key, string value) => Change(s => { Remove(s, key); s.strings[key] = value ?? ""; });
        public static void DeleteKey(string key) => Change(s => Remove(s, key));

        public static void Save()
        {
            lock (s_Lock) File.WriteAllText(FilePath, JsonSerializer.Serialize(Data));
        }

        static void Remove(Store s, string key) { s.ints.Remove(key); s.floats.Remove(key); s.strings.Remove(key); }

        static void Change(Action<Store> change)
        {
            lock (s_Lock) { change(Data); Save(); }
        }
    }
}
