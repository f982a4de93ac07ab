// Stand-in for the Unity engine's frame, device and platform services: Time, Input (a device the
// host presses and moves), Screen, Application, PlayerPrefs (kept in a file), Debug, Handheld, the
// script attributes and the enums the game names. Written from the game's callers.
using System;
using System.Collections.Generic;
using System.IO;

namespace UnityEngine
{
    /// <summary>
    /// Time fields are set from outside; Input turns presses made between frames into one frame of
    /// down and up state at NewFrame, and PlayerPrefs loads its file on first use and rewrites it
    /// on every set.
    /// </summary>
    public static class Time
    {
        public static float time, deltaTime, fixedTime, timeScale = 1f;
        public static float fixedDeltaTime = 0.02f;
        public static int frameCount;
        /// <summary>
        /// Counts from the last Reset, not from a scene load as in Unity.
        /// </summary>
        public static float timeSinceLevelLoad { get { return time; } }
        internal static void Reset()
        {
            time = deltaTime = fixedTime = 0f;
            timeScale = 1f;
            frameCount = 0;
        }
    }

    public enum KeyCode
    {
        /// <summary>
        /// Keys are numbered in order here, not with Unity's values (there Space is 32 and A is
        /// 97), so integer casts differ.
        /// </summary>
        None, Space, Return, Escape, UpArrow, DownArrow, LeftArrow, RightArrow, LeftShift, RightShift,
        A, B, C, D, E, F, G, H, I, J, K, L, M, N, O, P, Q, R, S, T, U, V, W, X, Y, Z,
        Mouse0, Mouse1, Mouse2
    }

    public enum DeviceOrientation { Unknown, Portrait, PortraitUpsideDown, LandscapeLeft, LandscapeRight, FaceUp, FaceDown }

    /// <summary>The device: the host presses and releases keys and buttons and moves the mouse;
    /// a change shows in GetKeyDown/GetKeyUp/GetMouseButtonDown for the one frame after it.</summary>
    public static class Input
    {
        static readonly HashSet<KeyCode> held = new HashSet<KeyCode>(), down = new HashSet<KeyCode>(), up = new HashSet<KeyCode>();
        static readonly HashSet<KeyCode> pressedSinceFrame = new HashSet<KeyCode>(), releasedSinceFrame = new HashSet<KeyCode>();
        public static Vector3 mousePosition;
        public static DeviceOrientation deviceOrientation = DeviceOrientation.Unknown;

        internal static void Reset()
        {
            held.Clear(); down.Clear(); up.Clear(); pressedSinceFrame.Clear(); releasedSinceFrame.Clear();
            mousePosition = Vector3.zero;
            deviceOrientation = DeviceOrientation.Unknown;
        }
        internal static void NewFrame()
        {
            down.Clear(); up.Clear();
            down.UnionWith(pressedSinceFrame); up.UnionWith(releasedSinceFrame);
            pressedSinceFrame.Clear(); releasedSinceFrame.Clear();
        }

        public static void PressKey(KeyCode key) { if (held.Add(key)) pressedSinceFrame.Add(key); }
        public static void ReleaseKey(KeyCode key) { if (held.Remove(key)) releasedSinceFrame.Add(key); }
        public static void PressMouse(int button, float x, float y)
        {
            mousePosition = new Vector3(x, y, 0);
            PressKey(KeyCode.Mouse0 + button);
        }
        public static void ReleaseMouse(int button) { ReleaseKey(KeyCode.Mouse0 + button); }
        public static void ReleaseAll() { foreach (KeyCode k in new List<KeyCode>(held)) ReleaseKey(k); }

        public static bool GetKey(KeyCode key) { return held.Contains(key); }
        public static bool GetKeyDown(KeyCode key) { return down.Contains(key); }
        public static bool GetKeyUp(KeyCode key) { return up.Contains(key); }
        public static bool GetMouseButton(int button) { return held.Contains(KeyCode.Mouse0 + button); }
        public static bool GetMouseButtonDown(int button) { return down.Contains(KeyCode.Mouse0 + button); }
        public static bool anyKey { get { return held.Count > 0; } }

        /// <summary>"Horizontal" follows Left/Right and "Vertical" follows Down/Up: -1, 0 or 1.</summary>
        public static float GetAxisRaw(string axisName)
        {
            if (axisName == "Horizontal") return (GetKey(KeyCode.RightArrow) ? 1f : 0f) - (GetKey(KeyCode.LeftArrow) ? 1f : 0f);
            if (axisName == "Vertical") return (GetKey(KeyCode.UpArrow) ? 1f : 0f) - (GetKey(KeyCode.DownArrow) ? 1f : 0f);
            throw new ArgumentException("Input Axis " + axisName + " is not setup.");
        }
        /// <summary>
        /// Returns the raw -1, 0 or 1 with no smoothing, unlike Unity, where GetAxis eases toward
        /// the key state.
        /// </summary>
        public static float GetAxis(string axisName) { return GetAxisRaw(axisName); }
    }

    public static class Screen
    {
        public static int width { get; private set; } = 1280;
        public static int height { get; private set; } = 720;
        public static void SetResolution(int w, int h, bool fullscreen) { width = w; height = h; }
    }

    public enum RuntimePlatform
    {
        OSXEditor = 0, OSXPlayer = 1, WindowsPlayer = 2, WindowsEditor = 7, IPhonePlayer = 8, Android = 11,
        LinuxPlayer = 13, LinuxEditor = 16
    }

    public static class Application
    {
        public static RuntimePlatform platform = RuntimePlatform.LinuxPlayer;
        public static string version = "1.0";
        public static int targetFrameRate = -1;
        /// <summary>Every URL the game asked to open, for the host to read.</summary>
        public static readonly List<string> openedURLs = new List<string>();
        /// <summary>
        /// The URL is only recorded and logged; nothing opens, as it would in Unity.
        /// </summary>
        public static void OpenURL(string url)
        {
            openedURLs.Add(url);
            Debug.Log("OpenURL " + url);
        }
    }

    /// <summary>Player preferences kept in a plain file (one key, a tab, the value per line).</summary>
    public static class PlayerPrefs
    {
        static string _filePath = Environment.GetEnvironmentVariable("PLAYERPREFS_FILE") ?? "playerprefs.txt";
        static Dictionary<string, string> values;

        public static string filePath
        {
            get { return _filePath; }
            set { _filePath = value; values = null; }
        }
        static Dictionary<string, string> Values
        {
            get
            {
                if (values != null) return values;
                values = new Dictionary<string, string>();
                if (File.Exists(_filePath))
                    foreach (string line in File.ReadAllLines(_filePath))
                    {
                        int tab = line.IndexOf('\t');
                        if (tab > 0) values[line.Substring(0, tab)] = line.Substring(tab + 1).Replace("\\n", "\n");
                    }
                return values;
            }
        }
        public static bool HasKey(string key) { return Values.ContainsKey(key); }
        public static string GetString(string key, string defaultValue = "") { return Values.TryGetValue(key, out var v) ? v : defaultValue; }
        /// <summary>
        /// Writes the file at once, where Unity writes on Save or on quit.
        /// </summary>
        public static void SetString(string key, string value)
        {
            Values[key] = value;
            Save();
        }
        public static void Save()
        {
            var lines = new List<string>();
            foreach (var pair in Values) lines.Add(pair.Key + "\t" + pair.Value.Replace("\n", "\\n"));
            File.WriteAllLines(_filePath, lines);
        }
    }

    public static class Debug
    {
        /// <summary>Whether messages go to standard output; messages keeps them, dropping the oldest 1000 once it holds over 5000.</summary>
        public static bool logToConsole = true;
        public static readonly List<string> messages = new List<string>();
        internal static void Reset() { messages.Clear(); }

        public static void Log(object message)
        {
            string text = message == null ? "Null" : message.ToString();
            if (messages.Count > 5000) messages.RemoveRange(0, 1000);
            messages.Add(text);
            if (logToConsole) Console.WriteLine(text);
        }
        /// <summary>
        /// Logged as a plain message, with no error level as in Unity.
        /// </summary>
        public static void LogError(object message) { Log(message); }
        public static void DrawRay(Vector3 start, Vector3 dir, Color color) { }
    }

    public static class Handheld
    {
        public static void Vibrate() { Debug.Log("Vibrate"); }
    }

    [AttributeUsage(AttributeTargets.Field)]
    public class SpaceAttribute : Attribute
    {
        public readonly float height;
        public SpaceAttribute() { height = 8; }
        public SpaceAttribute(float height) { this.height = height; }
    }
    [AttributeUsage(AttributeTargets.Field)]
    public class MultilineAttribute : Attribute { }
    [AttributeUsage(AttributeTargets.Field)]
    public class SerializeField : Attribute { }
    [AttributeUsage(AttributeTargets.Field)]
    public class RangeAttribute : Attribute
    {
        public readonly float min, max;
        public RangeAttribute(float min, float max) { this.min = min; this.max = max; }
    }
}

namespace UnityEngine.SceneManagement
{
    // AdManager names this namespace but calls nothing in it.
    public static class SceneManager { }
}
