// Stand-in of the Unity engine, for running the game's scripts without Unity: Application, Debug, device, input, settings and JSON.
using System;
using System.Collections.Generic;
using System.IO;
using System.Security.Cryptography;
using System.Text;
using System.Text.Json;

namespace UnityEngine
{
    public enum RuntimePlatform { WindowsPlayer = 2, WindowsEditor = 7 }

    public enum LogType { Error = 0, Assert = 1, Warning = 2, Log = 3, Exception = 4 }

    /// <summary>The stand-in plays the game as the editor does.</summary>
    public static class Application
    {
        public delegate void LogCallback(string condition, string stackTrace, LogType type);
        public static event LogCallback logMessageReceived;

        /// <summary>
        /// Both values are fixed here: the platform is always WindowsEditor and isEditor is always
        /// true, whereas Unity reports the platform the code actually runs on.
        /// </summary>
        public static RuntimePlatform platform { get { return RuntimePlatform.WindowsEditor; } }
        public static bool isEditor { get { return true; } }
        public static bool isMobilePlatform { get { return false; } }
        public static string version { get { return "1.0"; } }

        public static string persistentDataPath
        {
            // This is a folder named Game under the local application data folder, created if it
            // is absent, whereas Unity builds the path from the company and product names.
            get { return Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData, Environment.SpecialFolderOption.Create), "Game"); }
        }

        /// <summary>No browser here: the address is logged.</summary>
        public static void OpenURL(string url) { Debug.Log("OpenURL " + url); }

        /// <summary>
        /// This only raises a flag for the stub's player loop to read, so, unlike Unity, the call
        /// itself ends nothing.
        /// </summary>
        public static void Quit() { PlayerLoop.QuitRequested = true; }

        internal static void Log(string condition, string stackTrace, LogType type)
        {
            logMessageReceived?.Invoke(condition, stackTrace, type);
        }
    }

    public static class Debug
    {
        public static bool isDebugBuild { get { return true; } }

        public static void Log(object message) { Write(message, LogType.Log); }
        public static void LogWarning(object message) { Write(message, LogType.Warning); }
        public static void LogError(object message) { Write(message, LogType.Error); }
        public static void LogFormat(string format, params object[] args) { Write(string.Format(format, args), LogType.Log); }
        internal static void LogException(Exception exception) { Write(exception, LogType.Exception); }

        static void Write(object message, LogType type)
        {
            string text = message?.ToString() ?? "Null";
            (type == LogType.Log ? Console.Out : Console.Error).WriteLine(type == LogType.Log ? text : type + ": " + text);
            // Here only errors and exceptions pass a stack trace to logMessageReceived, and Log
            // and Warning get an empty one, whereas Unity by default passes one for every log
            // type.
            string stackTrace = type == LogType.Exception ? ((Exception)message).StackTrace ?? "" : type == LogType.Error ? Environment.StackTrace : "";
            Application.Log(text, stackTrace, type);
        }
    }

    public static class SystemInfo
    {
        public static string deviceModel { get { return "PC"; } }
        public static string deviceName { get { return Environment.MachineName; } }

        /// <summary>Stable for this machine and user, as Unity's is for a device.</summary>
        public static string deviceUniqueIdentifier
        {
            get { return Convert.ToHexString(SHA1.HashData(Encoding.UTF8.GetBytes(Environment.MachineName + "/" + Environment.UserName))).ToLowerInvariant(); }
        }
    }

    public static class Screen
    {
        public static int height { get; private set; } = 1080;
        public static int sleepTimeout { get; set; }

        public static void SetResolution(int width, int height, bool fullscreen) { Screen.height = height; }
    }

    public enum KeyCode { A = 97, D = 100, E = 101, L = 108, R = 114, S = 115, W = 119, Escape = 27, F1 = 282, F2 = 283, F11 = 292, F12 = 293, Mouse0 = 323, Mouse1 = 324 }

    /// <summary>The keyboard and mouse: a key or button pressed before a frame is down in that frame and up in the next.</summary>
    public static class Input
    {
        static HashSet<KeyCode> _pressed = new HashSet<KeyCode>(), _down = new HashSet<KeyCode>(), _up = new HashSet<KeyCode>();

        /// <summary>The stand-in's own API, for the host and the tests: the player presses a key or a mouse button (Mouse0, Mouse1) before the next frame.</summary>
        public static void Press(KeyCode key) { _pressed.Add(key); }

        public static bool GetKeyDown(KeyCode key) { return _down.Contains(key); }
        public static bool GetKeyUp(KeyCode key) { return _up.Contains(key); }
        public static bool GetMouseButtonDown(int button) { return GetKeyDown(KeyCode.Mouse0 + button); }
        public static bool GetMouseButtonUp(int button) { return GetKeyUp(KeyCode.Mouse0 + button); }

        /// <summary>At the start of a frame: what was pressed is down, what was down is up.</summary>
        internal static void NextFrame()
        {
            (_up, _down, _pressed) = (_down, _pressed, _up);
            _pressed.Clear();
        }

        internal static void Reset() { _pressed.Clear(); _down.Clear(); _up.Clear(); }
    }

    /// <summary>Kept in a file under Application.persistentDataPath, so settings last between runs.</summary>
    public static class PlayerPrefs
    {
        static Dictionary<string, JsonElement> _values;

        static string FilePath { get { return Path.Combine(Application.persistentDataPath, "PlayerPrefs.json"); } }

        static Dictionary<string, JsonElement> Values
        {
            get
            {
                if (_values == null)
                    _values = File.Exists(FilePath) ? JsonSerializer.Deserialize<Dictionary<string, JsonElement>>(File.ReadAllText(FilePath)) : new Dictionary<string, JsonElement>();
                return _values;
            }
        }

        public static bool HasKey(string key) { return Values.ContainsKey(key); }
        public static int GetInt(string key, int defaultValue = 0) { return Values.TryGetValue(key, out var v) && v.ValueKind == JsonValueKind.Number ? (int)v.GetDouble() : defaultValue; }
        public static float GetFloat(string key, float defaultValue = 0) { return Values.TryGetValue(key, out var v) && v.ValueKind == JsonValueKind.Number ? (float)v.GetDouble() : defaultValue; }
        public static string GetString(string key, string defaultValue = "") { return Values.TryGetValue(key, out var v) && v.ValueKind == JsonValueKind.String ? v.GetString() : defaultValue; }
        public static void SetInt(string key, int value) { Set(key, value); }
        public static void SetFloat(string key, float value) { Set(key, value); }
        public static void SetString(string key, string value) { Set(key, value); }

        static void Set(string key, object value)
        {
            Values[key] = JsonSerializer.SerializeToElement(value);
            Directory.CreateDirectory(Application.persistentDataPath);
            // Every Set rewrites the whole file at once, whereas Unity writes changes out on Save
            // or when the application quits.
            File.WriteAllText(FilePath, JsonSerializer.Serialize(Values));
        }
    }

    /// <summary>Public fields to and from JSON.</summary>
    public static class JsonUtility
    {
        static readonly JsonSerializerOptions _options = new JsonSerializerOptions { IncludeFields = true };

        public static string ToJson(object obj) { return JsonSerializer.Serialize(obj, obj.GetType(), _options); }
        public static T FromJson<T>(string json) { return JsonSerializer.Deserialize<T>(json, _options); }
    }

    [AttributeUsage(AttributeTargets.Field)]
    public sealed class SerializeField : Attribute { }

    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
    public sealed class RequireComponent : Attribute
    {
        /// <summary>
        /// The required type is ignored and nothing adds it, unlike Unity, which adds the required
        /// component automatically.
        /// </summary>
        public RequireComponent(Type requiredComponent) { }
    }

    [AttributeUsage(AttributeTargets.Class)]
    public sealed class DisallowMultipleComponent : Attribute { }
}
