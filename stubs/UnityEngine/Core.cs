// Stand-in for the Unity engine's services: Time (scaled and unscaled), Debug (to the host's log),
// Application (platform, data path and language set by the host; Quit ends the host's run),
// Screen (720x1280), PlayerPrefs (kept in a file under persistentDataPath), Resources (text files
// from the game's Resources folder, prefabs the host registers, blank placeholder art), Input (fed
// by the host), layers by name, the attributes and the plain asset types.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.Json;

namespace UnityEngine
{
    public enum RuntimePlatform
    {
        OSXEditor = 0, WindowsEditor = 7, IPhonePlayer = 8, Android = 11, LinuxEditor = 16,
    }

    public enum SystemLanguage { English = 10, Korean = 23, Unknown = 42 }

    public enum NetworkReachability { NotReachable, ReachableViaLocalAreaNetwork }

    public enum LogType { Error, Warning, Log, Exception }

    public enum KeyCode { None = 0, Escape = 27 }

    public static class Time
    {
        private static float s_deltaTime;

        public static float timeScale { get; set; } = 1f;
        public static float fixedDeltaTime { get; set; } = 0.02f;
        public static float deltaTime => InFixedStep ? fixedDeltaTime : s_deltaTime;
        public static float time { get; private set; }
        public static float unscaledTime { get; private set; }
        public static int frameCount { get; private set; }

        internal static bool InFixedStep;

        internal static void Advance(float seconds)
        {
            s_deltaTime = seconds * timeScale;
            unscaledTime += seconds;
            time += s_deltaTime;
            frameCount++;
        }

        internal static void Reset()
        {
            s_deltaTime = time = unscaledTime = 0f;
            frameCount = 0;
            timeScale = 1f;
            InFixedStep = false;
        }
    }

    public static class Debug
    {
        // The host's log; writes to the console until the host sets it.
        internal static Action<LogType, string> Sink = (type, message) => Console.WriteLine($"[{type}] {message}");

        public static void Log(object message) => Sink(LogType.Log, message?.ToString() ?? "Null");
        public static void LogWarning(object message) => Sink(LogType.Warning, message?.ToString() ?? "Null");
        public static void LogError(object message) => Sink(LogType.Error, message?.ToString() ?? "Null");
        public static void LogException(Exception exception) => Sink(LogType.Exception, exception.ToString());
    }

    public static class Application
    {
        public static RuntimePlatform platform { get; internal set; } = RuntimePlatform.LinuxEditor;
        public static SystemLanguage systemLanguage { get; internal set; } = SystemLanguage.English;
        public static string persistentDataPath { get; internal set; } = Path.Combine(Path.GetTempPath(), "unity-standin");
        /// <summary>
        /// Always reachable here; Unity reports the device's actual connection, which may be
        /// NotReachable.
        /// </summary>
        public static NetworkReachability internetReachability => NetworkReachability.ReachableViaLocalAreaNetwork;
        public static int targetFrameRate { get; set; } = -1;

        internal static bool QuitRequested;

        public static void Quit()
        {
            QuitRequested = true;
            PlayerPrefs.Save();
            Debug.Log("[Application] Quit");
        }

        /// <summary>
        /// Only logs the URL; Unity opens it in the system's browser.
        /// </summary>
        public static void OpenURL(string url) => Debug.Log("[Application] OpenURL " + url);
    }

    public static class Screen
    {
        public static int width => 720;
        public static int height => 1280;
        /// <summary>
        /// Only stored here; on a device Unity uses it to decide whether the screen may dim.
        /// </summary>
        public static int sleepTimeout { get; set; }
    }

    public static class SleepTimeout
    {
        public const int NeverSleep = -1;
    }

    public static class PlayerPrefs
    {
        private static Dictionary<string, string[]> s_values;
        private static string s_loadedFrom;

        private static string FilePath => Path.Combine(Application.persistentDataPath, "PlayerPrefs.json");

        private static Dictionary<string, string[]> Values
        {
            get
            {
                if (s_values == null || s_loadedFrom != Application.persistentDataPath)
                {
                    s_loadedFrom = Application.persistentDataPath;
                    s_values = File.Exists(FilePath)
                        ? JsonSerializer.Deserialize<Dictionary<string, string[]>>(File.ReadAllText(FilePath))
                        : new Dictionary<string, string[]>();
                }
                return s_values;
            }
        }

        internal static void Reload() { s_values = null; }

        public static bool HasKey(string key) => Values.ContainsKey(key);
        public static void DeleteKey(string key) => Values.Remove(key);
        public static void DeleteAll() => Values.Clear();

        public static void SetInt(string key, int value) => Values[key] = new[] { "i", value.ToString() };
        public static void SetString(string key, string value) => Values[key] = new[] { "s", value };

        /// <summary>
        /// Ints and strings only; Unity's PlayerPrefs also stores floats with SetFloat and
        /// GetFloat.
        /// </summary>
        public static int GetInt(string key, int defaultValue = 0) =>
            Values.TryGetValue(key, out var v) && v[0] == "i" ? int.Parse(v[1]) : defaultValue;
        public static string GetString(string key, string defaultValue = "") =>
            Values.TryGetValue(key, out var v) && v[0] == "s" ? v[1] : defaultValue;

        public static void Save()
        {
            Directory.CreateDirectory(Application.persistentDataPath);
            File.WriteAllText(FilePath, JsonSerializer.Serialize(Values));
        }
    }

    public static class Resources
    {
        private static readonly string Root = Path.Combine(AppContext.BaseDirectory, "Resources");
        private static readonly Dictionary<string, Object> s_cache = new Dictionary<string, Object>();

        internal static void Reset() => s_cache.Clear();

        public static T Load<T>(string path) where T : Object => Load(path, typeof(T)) as T;

        public static Object Load(string path, Type systemTypeInstance)
        {
            if (string.IsNullOrEmpty(path)) return null;
            string key = systemTypeInstance.Name + ":" + path;
            if (s_cache.TryGetValue(key, out var cached)) return cached;
            string assetName = Path.GetFileName(path);
            Object loaded = null;
            if (systemTypeInstance == typeof(GameObject) || systemTypeInstance == typeof(Object)) loaded = LoadPrefab(path, assetName);
            else if (systemTypeInstance == typeof(TextAsset)) loaded = LoadText(path, assetName);
            // Missing art: blank placeholders.
            else if (systemTypeInstance == typeof(AudioClip)) loaded = new AudioClip { name = assetName };
            else if (systemTypeInstance == typeof(Material)) loaded = new Material(assetName);
            else if (systemTypeInstance == typeof(Sprite)) loaded = new Sprite { name = assetName };
            // Unity's Resources.Load gives null for a path with no asset; here any Sprite,
            // AudioClip or Material request yields a new placeholder, cached under its type and
            // path.
            if (loaded != null) s_cache[key] = loaded;
            return loaded;
        }

        private static GameObject LoadPrefab(string path, string assetName)
        {
            if (Engine.Prefabs.TryGetValue(path, out var prefab)) return prefab;
            if (!Engine.PrefabBuilders.TryGetValue(path, out var build)) return null;
            Engine.AssetDepth++;
            try
            {
                prefab = new GameObject(assetName);
                build(prefab);
            }
            finally { Engine.AssetDepth--; }
            Engine.Prefabs[path] = prefab;
            return prefab;
        }

        private static TextAsset LoadText(string path, string assetName)
        {
            var folder = Path.Combine(Root, Path.GetDirectoryName(path) ?? "");
            if (!Directory.Exists(folder)) return null;
            var file = Directory.GetFiles(folder).FirstOrDefault(f => Path.GetFileNameWithoutExtension(f) == assetName && !f.EndsWith(".meta"));
            return file == null ? null : new TextAsset(File.ReadAllText(file)) { name = assetName };
        }
    }

    public static class Input
    {
        internal enum EventKind { Press, Move, Release, Key }

        private static readonly Queue<(EventKind kind, Vector3 position, KeyCode key)> s_events = new Queue<(EventKind, Vector3, KeyCode)>();
        private static bool s_down, s_up;
        private static KeyCode s_keyDown;

        public static Vector3 mousePosition { get; private set; }

        /// <summary>
        /// Only button 0 is ever down or up here; Unity also reports the right and middle buttons.
        /// </summary>
        public static bool GetMouseButtonDown(int button) => button == 0 && s_down;
        public static bool GetMouseButtonUp(int button) => button == 0 && s_up;
        /// <summary>
        /// At most one key reads as pressed per frame, and KeyCode here names only Escape; Unity
        /// reports every key pressed that frame.
        /// </summary>
        public static bool GetKeyDown(KeyCode key) => key != KeyCode.None && s_keyDown == key;

        internal static void Enqueue(EventKind kind, Vector3 position, KeyCode key = KeyCode.None) => s_events.Enqueue((kind, position, key));
        internal static bool HasPending => s_events.Count > 0;

        // One queued event is seen per frame, so a press and its release fall in different frames.
        internal static void NextFrame()
        {
            s_down = s_up = false;
            s_keyDown = KeyCode.None;
            if (s_events.Count == 0) return;
            var (kind, position, key) = s_events.Dequeue();
            switch (kind)
            {
                case EventKind.Press: s_down = true; mousePosition = position; break;
                case EventKind.Move: mousePosition = position; break;
                case EventKind.Release: s_up = true; mousePosition = position; break;
                case EventKind.Key: s_keyDown = key; break;
            }
        }

        internal static void Reset()
        {
            s_events.Clear();
            s_down = s_up = false;
            s_keyDown = KeyCode.None;
        }
    }

    public struct LayerMask
    {
        private static readonly string[] s_names = { "Default", "TransparentFX", "Ignore Raycast", "", "Water", "UI", "", "", "Player", "Floor", "Enemy" };

        public static int NameToLayer(string layerName) => Array.IndexOf(s_names, layerName);
        public static string LayerToName(int layer) => layer >= 0 && layer < s_names.Length ? s_names[layer] : "";
    }

    [AttributeUsage(AttributeTargets.Field)]
    public sealed class SerializeField : Attribute { }

    [AttributeUsage(AttributeTargets.Field, AllowMultiple = true)]
    public class HeaderAttribute : Attribute
    {
        public readonly string header;
        public HeaderAttribute(string header) { this.header = header; }
    }

    [AttributeUsage(AttributeTargets.Field, AllowMultiple = true)]
    public class SpaceAttribute : Attribute
    {
        public readonly float height;
        public SpaceAttribute(float height) { this.height = height; }
    }

    [AttributeUsage(AttributeTargets.Method)]
    public sealed class ContextMenu : Attribute
    {
        public ContextMenu(string itemName) { }
    }

    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
    public sealed class RequireComponent : Attribute
    {
        public Type m_Type0;
        public RequireComponent(Type requiredComponent) { m_Type0 = requiredComponent; }
    }

    public class ScriptableObject : Object
    {
        public static T CreateInstance<T>() where T : ScriptableObject => (T)Activator.CreateInstance(typeof(T), true);
    }

    public class TextAsset : Object
    {
        public string text { get; }
        public TextAsset(string text) { this.text = text; }
    }

    public class Sprite : Object { }

    public class AudioClip : Object
    {
        public bool LoadAudioData() => true;
    }

    public class Material : Object
    {
        private Dictionary<string, float> _floats = new Dictionary<string, float>();
        private Dictionary<string, Color> _colors = new Dictionary<string, Color>();

        public Material(string name) { this.name = name; }
        public Material(Material source) : this(source.name) { CopyFrom(source); }

        public void SetFloat(string propertyName, float value) => _floats[propertyName] = value;
        public void SetColor(string propertyName, Color value) => _colors[propertyName] = value;
        public Color GetColor(string propertyName) => _colors.TryGetValue(propertyName, out var v) ? v : Color.white;

        private void CopyFrom(Material source)
        {
            _floats = new Dictionary<string, float>(source._floats);
            _colors = new Dictionary<string, Color>(source._colors);
        }

        internal override Object CloneAsset() => new Material(this) { name = name + " (Instance)" };
    }
}
