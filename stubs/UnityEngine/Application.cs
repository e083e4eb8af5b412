// Stand-in for the Unity engine's Application, Time, Debug, PlayerPrefs, Input, Screen and SystemInfo.
// Settings (environment variables): RUNNER_DATA_DIR is where PlayerPrefs and save files live.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.Json;

namespace UnityEngine
{
    public enum RuntimePlatform { OSXEditor = 0, OSXPlayer = 1, WindowsPlayer = 2, WindowsEditor = 7, IPhonePlayer = 8, Android = 11, LinuxPlayer = 13 }

    public static class Application
    {
        /// <summary>
        /// isPlaying is always true, and platform is always Android whatever the host runs on.
        /// </summary>
        public static bool isPlaying { get { return true; } }
        public static RuntimePlatform platform { get { return RuntimePlatform.Android; } }
        public static string persistentDataPath
        {
            get
            {
                string dir = Environment.GetEnvironmentVariable("RUNNER_DATA_DIR");
                if (string.IsNullOrEmpty(dir)) dir = Path.Combine(Path.GetTempPath(), "runner-game");
                Directory.CreateDirectory(dir);
                return dir;
            }
        }
        public static void LoadLevel(string name) { Engine.LoadLevel(name); }
        /// <summary>
        /// OpenURL only logs the link. Quit logs and sets Engine.QuitRequested, leaving the host to
        /// stop, whereas the player opens the browser or ends the app.
        /// </summary>
        public static void OpenURL(string url) { Debug.Log("Application.OpenURL " + url); }
        public static void Quit() { Debug.Log("Application.Quit"); Engine.QuitRequested = true; }
    }

    public static class Time
    {
        public static float time { get; private set; }
        public static float deltaTime { get; private set; }
        public static float unscaledDeltaTime { get; private set; }
        public static float realtimeSinceStartup { get; private set; }
        public static int frameCount { get; private set; }
        public static float timeScale = 1;
        internal static void Advance(float dt)
        {
            frameCount++;
            unscaledDeltaTime = dt;
            deltaTime = dt * timeScale;
            time += deltaTime;
            realtimeSinceStartup += dt;
        }
        internal static void Reset() { time = deltaTime = unscaledDeltaTime = realtimeSinceStartup = 0; frameCount = 0; timeScale = 1; }
    }

    public enum LogType { Error, Assert, Warning, Log, Exception }

    public static class Debug
    {
        /// <summary>Every line logged; the host prints them, tests read them.</summary>
        public static event Action<LogType, string> Logged;
        static void Write(LogType type, object message)
        {
            string text = message == null ? "Null" : message.ToString();
            if (Logged != null) Logged(type, text);
            else Console.Error.WriteLine("[" + type + "] " + text);
        }
        public static void Log(object message) { Write(LogType.Log, message); }
        /// <summary>
        /// The context object is ignored. In the editor, Unity uses it to select that object when
        /// the console message is clicked.
        /// </summary>
        public static void Log(object message, Object context) { Write(LogType.Log, message); }
        public static void LogWarning(object message) { Write(LogType.Warning, message); }
        public static void LogWarning(object message, Object context) { Write(LogType.Warning, message); }
        public static void LogError(object message) { Write(LogType.Error, message); }
        public static void LogError(object message, Object context) { Write(LogType.Error, message); }
        public static void LogException(Exception e) { Write(LogType.Exception, e); }
        /// <summary>
        /// The DrawRay and DrawLine methods draw nothing.
        /// </summary>
        public static void DrawRay(Vector3 start, Vector3 dir) { }
        public static void DrawRay(Vector3 start, Vector3 dir, Color color) { }
        public static void DrawRay(Vector3 start, Vector3 dir, Color color, float duration) { }
        public static void DrawLine(Vector3 start, Vector3 end) { }
        public static void DrawLine(Vector3 start, Vector3 end, Color color) { }
        public static void DrawLine(Vector3 start, Vector3 end, Color color, float duration) { }
    }

    /// <summary>Kept in prefs.json under Application.persistentDataPath, written on Save.</summary>
    public static class PlayerPrefs
    {
        static Dictionary<string, JsonElement> _values;
        static string FilePath { get { return Path.Combine(Application.persistentDataPath, "prefs.json"); } }
        static Dictionary<string, JsonElement> Values
        {
            get
            {
                if (_values == null)
                    _values = File.Exists(FilePath) ? JsonSerializer.Deserialize<Dictionary<string, JsonElement>>(File.ReadAllText(FilePath)) : new Dictionary<string, JsonElement>();
                return _values;
            }
        }
        internal static void Reload() { _values = null; }
        static void Set(string key, object value) { Values[key] = JsonSerializer.SerializeToElement(value); }
        public static void SetInt(string key, int value) { Set(key, value); }
        public static void SetFloat(string key, float value) { Set(key, value); }
        public static void SetString(string key, string value) { Set(key, value); }
        public static int GetInt(string key, int defaultValue = 0)
        {
            JsonElement e;
            return Values.TryGetValue(key, out e) && e.ValueKind == JsonValueKind.Number ? (int)e.GetDouble() : defaultValue;
        }
        public static float GetFloat(string key, float defaultValue = 0)
        {
            JsonElement e;
            return Values.TryGetValue(key, out e) && e.ValueKind == JsonValueKind.Number ? (float)e.GetDouble() : defaultValue;
        }
        public static string GetString(string key, string defaultValue = "")
        {
            JsonElement e;
            return Values.TryGetValue(key, out e) && e.ValueKind == JsonValueKind.String ? e.GetString() : defaultValue;
        }
        public static bool HasKey(string key) { return Values.ContainsKey(key); }
        public static void DeleteKey(string key) { Values.Remove(key); }
        public static void Save() { File.WriteAllText(FilePath, JsonSerializer.Serialize(Values)); }
    }

    public enum KeyCode { None = 0, Backspace = 8, Return = 13, Escape = 27, Space = 32, UpArrow = 273, DownArrow = 274, RightArrow = 275, LeftArrow = 276, Mouse0 = 323 }

    /// <summary>Fed by the host: keys and the mouse (button 0 stands for the finger).</summary>
    public static class Input
    {
        static readonly HashSet<KeyCode> _held = new HashSet<KeyCode>(), _down = new HashSet<KeyCode>(), _up = new HashSet<KeyCode>();
        static bool _mouseHeld, _mouseDown, _mouseUp;
        public static Vector3 mousePosition { get; private set; }
        public static bool GetKeyUp(KeyCode k) { return _up.Contains(k); }
        /// <summary>
        /// Only button 0 exists in this stub, so any other button always reads false.
        /// </summary>
        public static bool GetMouseButtonDown(int b) { return b == 0 && _mouseDown; }
        public static bool GetMouseButtonUp(int b) { return b == 0 && _mouseUp; }

        /// <summary>Host: a key goes down (true) or up (false) before the next frame.</summary>
        public static void SetKey(KeyCode k, bool down)
        {
            if (down) { _held.Add(k); _down.Add(k); } else { _held.Remove(k); _up.Add(k); }
        }
        /// <summary>Host: the finger (mouse button 0) at a screen position, pressed or not.</summary>
        public static void SetMouse(Vector3 position, bool pressed)
        {
            mousePosition = position;
            if (pressed && !_mouseHeld) _mouseDown = true;
            if (!pressed && _mouseHeld) _mouseUp = true;
            _mouseHeld = pressed;
        }
        internal static void EndFrame() { _down.Clear(); _up.Clear(); _mouseDown = _mouseUp = false; }
        internal static void Clear() { EndFrame(); _held.Clear(); _mouseHeld = false; mousePosition = Vector3.zero; }
    }

    public static class Screen
    {
        /// <summary>
        /// Plain fields fixed at 480×800 that any code may overwrite. In Unity these are read-only
        /// and follow the device's screen.
        /// </summary>
        public static int width = 480, height = 800;
    }

    public static class SystemInfo
    {
        /// <summary>
        /// A fixed string, whatever system the host runs on.
        /// </summary>
        public static string operatingSystem { get { return "Android OS 4.4.2 / API-19"; } }
    }
}
