// The host part of the engine stand-in, for the example and the tests (Unity's player does this
// in the real game): register scene builders and prefabs, load a scene, run frames, press / move /
// release the pointer, press keys, pause the application, set the platform, data folder and
// language, read the log and the live objects.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine.Hosting
{
    public static class Host
    {
        private const float FrameSeconds = 1f / 30f;
        public static bool EchoLogs { get; set; } = true;
        public static List<string> Logs { get; } = new List<string>();
        public static int ErrorCount { get; private set; }

        static Host()
        {
            Debug.Sink = Write;
        }

        private static void Write(LogType type, string message)
        {
            string line = type == LogType.Log ? message : $"[{type}] {message}";
            Logs.Add(line);
            if (type == LogType.Error || type == LogType.Exception) ErrorCount++;
            if (EchoLogs) Console.WriteLine(line);
        }

        public static RuntimePlatform Platform { get => Application.platform; set => Application.platform = value; }
        public static SystemLanguage SystemLanguage { get => Application.systemLanguage; set => Application.systemLanguage = value; }

        public static string PersistentDataPath
        {
            get => Application.persistentDataPath;
            set { Application.persistentDataPath = value; System.IO.Directory.CreateDirectory(value); PlayerPrefs.Reload(); }
        }

        public static bool QuitRequested => Application.QuitRequested;
        public static string ActiveScene => Engine.ActiveScene;

        public static void RegisterScene(string name, Action build) => Engine.SceneBuilders[name] = build;

        // The builder fills the prefab's root object (named after the path's last part) on first load.
        public static void RegisterPrefab(string path, Action<GameObject> build) => Engine.PrefabBuilders[path] = build;

        // Destroys every object (persistent ones too) and forgets the frame state, for a new run.
        public static void Reset()
        {
            Engine.Reset();
            Application.QuitRequested = false;
            Logs.Clear();
            ErrorCount = 0;
        }

        public static void LoadScene(string name) => Engine.LoadSceneNow(name);

        public static void Frame() => Engine.Frame(FrameSeconds);

        public static void RunSeconds(float seconds)
        {
            int frames = Math.Max(1, (int)Math.Round(seconds / FrameSeconds));
            for (int i = 0; i < frames && !QuitRequested; i++) Frame();
        }

        // Pointer in screen pixels; each event is seen by one frame.
        public static void Press(Vector2 screenPosition) => Input.Enqueue(Input.EventKind.Press, screenPosition);
        public static void Move(Vector2 screenPosition) => Input.Enqueue(Input.EventKind.Move, screenPosition);
        public static void Release(Vector2 screenPosition) => Input.Enqueue(Input.EventKind.Release, screenPosition);
        public static void PressKey(KeyCode key) => Input.Enqueue(Input.EventKind.Key, Vector3.zero, key);
        public static bool InputPending => Input.HasPending;

        public static void PauseApplication(bool pause) => Engine.Broadcast("OnApplicationPause", pause);

        // The live components of a type (on active objects unless asked), in creation order.
        public static IEnumerable<T> FindAll<T>(bool includeInactive = false) where T : Component =>
            Engine.Objects.Where(go => !go._destroyed && (includeInactive || go.activeInHierarchy)).SelectMany(go => go._components.OfType<T>()).ToList();

        public static string PathOf(GameObject go)
        {
            var names = new List<string>();
            for (var node = go.transform; node != null; node = node.parent) names.Insert(0, node.gameObject.name);
            return string.Join("/", names);
        }
    }
}
