// Stand-in for the Unity engine's runtime: keeps the live objects, sends the MonoBehaviour messages
// by name in Unity's order (Awake/OnEnable on add or activation, Start before the first Update,
// FixedUpdate at a fixed step followed by the 2D physics step, Update, coroutines, OnDisable,
// OnDestroy), clones hierarchies for Instantiate, destroys at frame end and loads scenes through
// the builders the host registers (see Host.cs).
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    internal static class Engine
    {
        internal static readonly List<GameObject> Objects = new List<GameObject>();
        internal static readonly List<MonoBehaviour> Behaviours = new List<MonoBehaviour>();
        internal static readonly Dictionary<string, Action> SceneBuilders = new Dictionary<string, Action>();
        internal static readonly Dictionary<string, Action<GameObject>> PrefabBuilders = new Dictionary<string, Action<GameObject>>();
        internal static readonly Dictionary<string, GameObject> Prefabs = new Dictionary<string, GameObject>();
        internal static event Action<float> AfterUpdate;
        internal static event Action Resetting;
        internal static string ActiveScene = "";
        internal static string PendingScene;
        internal static int AssetDepth;
        internal static bool Loading;

        private static readonly List<Object> s_destroyQueue = new List<Object>();
        private static readonly List<Coroutine> s_coroutines = new List<Coroutine>();
        private static readonly Dictionary<(Type, string, int), MethodInfo> s_messages = new Dictionary<(Type, string, int), MethodInfo>();
        private static int s_suspended;
        private static float s_fixedAccumulator;
        private const int RequestWaitMilliseconds = 15000;

        // ---------------------------------------------------------------- objects

        internal static void Register(GameObject go)
        {
            if (AssetDepth > 0) { go._isAsset = true; return; }
            Objects.Add(go);
        }

        internal static Component AddComponent(GameObject go, Type type)
        {
            if (type == typeof(Transform)) return go.transform;
            if (type == typeof(RectTransform)) return MakeRectTransform(go);
            foreach (RequireComponent required in type.GetCustomAttributes(typeof(RequireComponent), true))
            {
                if (go.GetComponent(required.m_Type0) == null) AddComponent(go, required.m_Type0);
            }
            var component = Attach(go, type);
            if (component is MonoBehaviour behaviour) UpdateState(behaviour);
            return component;
        }

        private static Component Attach(GameObject go, Type type)
        {
            var component = (Component)Activator.CreateInstance(type, true);
            component._gameObject = go;
            go._components.Add(component);
            if (component is MonoBehaviour behaviour && !go._isAsset) Behaviours.Add(behaviour);
            return component;
        }

        private static RectTransform MakeRectTransform(GameObject go)
        {
            if (go.transform is RectTransform existing) return existing;
            var old = go.transform;
            var rect = new RectTransform { _gameObject = go, _localPosition = old._localPosition, _localEuler = old._localEuler, _localScale = old._localScale };
            rect._parent = old._parent;
            if (old._parent != null) old._parent._children[old._parent._children.IndexOf(old)] = rect;
            foreach (var child in old._children) { child._parent = rect; rect._children.Add(child); }
            go._components[go._components.IndexOf(old)] = rect;
            go.transform = rect;
            return rect;
        }

        // Sends Awake / OnEnable / OnDisable as the behaviour's activation requires.
        internal static void UpdateState(MonoBehaviour behaviour)
        {
            var go = behaviour._gameObject;
            if (Loading || s_suspended > 0 || behaviour._destroyed || go._isAsset || go._destroyed) return;
            if (!behaviour._awoken && go.activeInHierarchy)
            {
                behaviour._awoken = true;
                Send(behaviour, "Awake");
            }
            bool shouldBeEnabled = behaviour._awoken && !behaviour._destroyed && behaviour._enabled && go.activeInHierarchy;
            if (shouldBeEnabled != behaviour._enabledState)
            {
                behaviour._enabledState = shouldBeEnabled;
                Send(behaviour, shouldBeEnabled ? "OnEnable" : "OnDisable");
            }
        }

        internal static void Refresh(GameObject go)
        {
            if (go._isAsset) return;
            foreach (var behaviour in go._components.OfType<MonoBehaviour>().ToList()) UpdateState(behaviour);
            foreach (var child in go.transform._children.ToList()) Refresh(child.gameObject);
        }

        internal static void SetActive(GameObject go, bool value)
        {
            if (go._activeSelf == value) return;
            go._activeSelf = value;
            Refresh(go);
        }

        internal static void DontDestroyOnLoad(Object target)
        {
            // For a child object this stub marks the root of its hierarchy as persistent, unlike
            // Unity, which only accepts root objects (or components on them) and warns for any
            // other.
            var go = target as GameObject ?? (target as Component)?.gameObject;
            if (go == null) return;
            var root = go.transform;
            while (root.parent != null) root = root.parent;
            root.gameObject._persistent = true;
        }

        internal static List<Object> FindLive(Type type)
        {
            var found = new List<Object>();
            foreach (var go in Objects.ToList())
            {
                if (go._destroyed || !go.activeInHierarchy) continue;
                if (type == typeof(GameObject)) { found.Add(go); continue; }
                foreach (var component in go._components)
                {
                    if (type.IsInstanceOfType(component) && !component._destroyed) found.Add(component);
                }
            }
            return found;
        }

        internal static GameObject Find(string path)
        {
            var parts = path.Trim('/').Split('/');
            foreach (var go in Objects)
            {
                if (go._destroyed || !go.activeInHierarchy || go.name != parts[0]) continue;
                if (parts.Length == 1) return go;
                if (go.transform.parent != null) continue;
                var node = go.transform.Find(string.Join("/", parts.Skip(1)));
                if (node != null && node.gameObject.activeInHierarchy) return node.gameObject;
            }
            return null;
        }

        // ---------------------------------------------------------------- instantiate

        internal static Object Instantiate(Object original)
        {
            if (original is null || original._destroyed) throw new ArgumentException("The Object you want to instantiate is null.");
            var source = original as GameObject ?? (original as Component)?.gameObject;
            if (source == null) return original.CloneAsset();

            var map = new Dictionary<Object, Object>(ReferenceEqualityComparer.Instance);
            GameObject root;
            s_suspended++;
            try
            {
                root = CloneNode(source, null, map, true);
                foreach (var pair in map.ToList())
                {
                    if (pair.Key is Component from && !(from is Transform)) CopyFields(from, pair.Value, map);
                }
            }
            finally { s_suspended--; }
            Refresh(root);
            return original is GameObject ? root : map[original];
        }

        private static GameObject CloneNode(GameObject source, Transform parent, Dictionary<Object, Object> map, bool isRoot)
        {
            var go = new GameObject(isRoot ? source.name + "(Clone)" : source.name) { tag = source.tag, layer = source.layer };
            go._activeSelf = source._activeSelf;
            map[source] = go;
            var from = source.transform;
            if (from is RectTransform fromRect) MakeRectTransform(go).sizeDelta = fromRect.sizeDelta;
            var to = go.transform;
            map[from] = to;
            to._localPosition = isRoot ? from.position : from._localPosition;
            to._localEuler = isRoot ? from.rotation.eulerAngles : from._localEuler;
            to._localScale = from._localScale;
            if (parent != null) { to._parent = parent; parent._children.Add(to); }
            foreach (var component in source._components)
            {
                if (!(component is Transform) && !component._destroyed) map[component] = Attach(go, component.GetType());
            }
            foreach (var child in from._children) CloneNode(child.gameObject, to, map, false);
            return go;
        }

        // Copies what Unity serializes (public or [SerializeField] fields of the game's scripts, the
        // state of the engine's own components), pointing references inside the copied hierarchy
        // at their copies.
        private static void CopyFields(object from, object to, Dictionary<Object, Object> map)
        {
            for (var type = from.GetType(); type != null && type != typeof(Object) && type != typeof(object); type = type.BaseType)
            {
                if (type == typeof(Component) || type == typeof(MonoBehaviour)) continue;
                bool engineType = type.Assembly == typeof(Engine).Assembly;
                foreach (var field in type.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    if ((field.Attributes & FieldAttributes.NotSerialized) != 0 || field.IsInitOnly || typeof(Delegate).IsAssignableFrom(field.FieldType)) continue;
                    if (!engineType && !field.IsPublic && field.GetCustomAttribute<SerializeField>() == null) continue;
                    if (MapValue(field.GetValue(from), map, out var value)) field.SetValue(to, value);
                }
            }
        }

        private static bool MapValue(object value, Dictionary<Object, Object> map, out object mapped)
        {
            mapped = value;
            switch (value)
            {
                // A null field keeps null in the copy here, while Unity's serializer gives a
                // copied null field of a [Serializable] class type a new default instance.
                case null:
                case string _:
                    return true;
                case Object obj:
                    mapped = map.TryGetValue(obj, out var copy) ? copy : obj;
                    return true;
                case Array array:
                    var newArray = Array.CreateInstance(array.GetType().GetElementType(), array.Length);
                    for (int i = 0; i < array.Length; i++) { MapValue(array.GetValue(i), map, out var item); newArray.SetValue(item, i); }
                    mapped = newArray;
                    return true;
                case IList list when value.GetType().IsGenericType:
                    var newList = (IList)Activator.CreateInstance(value.GetType());
                    foreach (var element in list) { MapValue(element, map, out var item); newList.Add(item); }
                    mapped = newList;
                    return true;
            }
            var type = value.GetType();
            if (type.IsValueType) return true;
            if ((type.Attributes & TypeAttributes.Serializable) == 0) return false;
            mapped = Activator.CreateInstance(type, true);
            CopyFields(value, mapped, map);
            return true;
        }

        // ---------------------------------------------------------------- destroy

        internal static void QueueDestroy(Object obj)
        {
            if (obj is GameObject || obj is Component)
            {
                if (!s_destroyQueue.Contains(obj)) s_destroyQueue.Add(obj);
            }
        }

        internal static void DestroyNow(Object obj)
        {
            if (obj._destroyed) return;
            // A Transform passed here is skipped without a message in this stub, unlike Unity,
            // which logs an error that a Transform component can't be destroyed.
            if (obj is GameObject go)
            {
                var all = new List<GameObject>();
                Collect(go.transform, all);
                var behaviours = all.SelectMany(g => g._components.OfType<MonoBehaviour>()).ToList();
                foreach (var behaviour in behaviours.Where(b => b._enabledState))
                {
                    behaviour._enabledState = false;
                    Send(behaviour, "OnDisable");
                }
                foreach (var behaviour in behaviours.Where(b => b._awoken)) Send(behaviour, "OnDestroy");
                go.transform._parent?._children.Remove(go.transform);
                go.transform._parent = null;
                foreach (var dead in all)
                {
                    dead._destroyed = true;
                    foreach (var component in dead._components) component._destroyed = true;
                    Objects.Remove(dead);
                }
                foreach (var behaviour in behaviours) Behaviours.Remove(behaviour);
            }
            else if (obj is Component component && !(component is Transform))
            {
                if (component is MonoBehaviour behaviour)
                {
                    if (behaviour._enabledState) { behaviour._enabledState = false; Send(behaviour, "OnDisable"); }
                    if (behaviour._awoken) Send(behaviour, "OnDestroy");
                    Behaviours.Remove(behaviour);
                }
                component._gameObject._components.Remove(component);
                component._destroyed = true;
            }
            else if (!(obj is Component))
            {
                obj._destroyed = true;
            }
        }

        private static void Collect(Transform node, List<GameObject> all)
        {
            all.Add(node.gameObject);
            foreach (var child in node._children) Collect(child, all);
        }

        // ---------------------------------------------------------------- messages

        internal static void Send(MonoBehaviour behaviour, string message, params object[] args)
        {
            var method = FindMessage(behaviour.GetType(), message, args.Length);
            if (method == null) return;
            try
            {
                method.Invoke(behaviour, args.Length == 0 ? null : args);
            }
            catch (TargetInvocationException e)
            {
                Debug.LogException(e.InnerException ?? e);
            }
        }

        private static MethodInfo FindMessage(Type type, string message, int argCount)
        {
            var key = (type, message, argCount);
            if (s_messages.TryGetValue(key, out var found)) return found;
            for (var t = type; found == null && t != null && t != typeof(MonoBehaviour); t = t.BaseType)
            {
                found = t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly)
                    .FirstOrDefault(m => m.Name == message && m.GetParameters().Length == argCount);
            }
            s_messages[key] = found;
            return found;
        }

        internal static void Broadcast(string message, params object[] args)
        {
            foreach (var behaviour in Behaviours.ToList())
            {
                if (behaviour._enabledState && !behaviour._destroyed) Send(behaviour, message, args);
            }
        }

        private static IEnumerable<MonoBehaviour> Running() =>
            Behaviours.ToList().Where(b => b._started && b._enabledState && !b._destroyed);

        // ---------------------------------------------------------------- frame loop

        internal static void Frame(float seconds)
        {
            Time.Advance(seconds);
            Input.NextFrame();

            foreach (var behaviour in Behaviours.ToList())
            {
                if (behaviour._enabledState && !behaviour._started && !behaviour._destroyed)
                {
                    behaviour._started = true;
                    Send(behaviour, "Start");
                }
            }

            s_fixedAccumulator += Time.deltaTime;
            while (s_fixedAccumulator >= Time.fixedDeltaTime - 1e-6f)
            {
                s_fixedAccumulator -= Time.fixedDeltaTime;
                Time.InFixedStep = true;
                foreach (var behaviour in Running()) if (behaviour._enabledState) Send(behaviour, "FixedUpdate");
                Physics2D.Step(Time.fixedDeltaTime);
                Time.InFixedStep = false;
            }

            // Frame's own steps include no LateUpdate pass after this, unlike Unity, which calls
            // LateUpdate on each running behaviour once Update and the coroutines are done.
            foreach (var behaviour in Running()) if (behaviour._enabledState) Send(behaviour, "Update");
            StepCoroutines();
            AfterUpdate?.Invoke(Time.deltaTime);

            foreach (var obj in s_destroyQueue.ToList()) DestroyNow(obj);
            s_destroyQueue.Clear();

            if (PendingScene != null)
            {
                var scene = PendingScene;
                PendingScene = null;
                LoadSceneNow(scene);
            }
        }

        internal static void LoadSceneNow(string name)
        {
            if (!SceneBuilders.TryGetValue(name, out var build))
            {
                Debug.LogError($"Scene '{name}' couldn't be loaded because it has not been added to the build settings");
                return;
            }
            foreach (var go in Objects.ToList())
            {
                if (!go._destroyed && go.transform.parent == null && !go._persistent) DestroyNow(go);
            }
            s_destroyQueue.Clear();
            ActiveScene = name;
            int first = Objects.Count;
            Loading = true;
            try { build(); }
            finally { Loading = false; }
            foreach (var go in Objects.Skip(first).ToList())
            {
                foreach (var behaviour in go._components.OfType<MonoBehaviour>().ToList()) UpdateState(behaviour);
            }
        }

        internal static void Reset()
        {
            Loading = false;
            s_suspended = 0;
            foreach (var go in Objects.ToList()) if (go.transform.parent == null) DestroyNow(go);
            Objects.Clear();
            Behaviours.Clear();
            Prefabs.Clear();
            s_destroyQueue.Clear();
            s_coroutines.Clear();
            s_fixedAccumulator = 0f;
            PendingScene = null;
            ActiveScene = "";
            Time.Reset();
            Input.Reset();
            Physics2D.Reset();
            Resources.Reset();
            PlayerPrefs.Reload();
            EasyMobile.StandIn.Reset();
            Resetting?.Invoke();
        }

        // ---------------------------------------------------------------- coroutines

        internal static Coroutine StartCoroutine(MonoBehaviour owner, IEnumerator routine)
        {
            // Nothing here checks whether the owner's object is active, unlike Unity, which
            // refuses with an error to start a coroutine on an inactive object; StepCoroutines
            // ends such a coroutine on its next pass.
            var coroutine = new Coroutine { _owner = owner, _routine = routine };
            Advance(coroutine);
            if (!coroutine._done) s_coroutines.Add(coroutine);
            coroutine._startedFrame = Time.frameCount;
            return coroutine;
        }

        private static void Advance(Coroutine coroutine)
        {
            try
            {
                if (!coroutine._routine.MoveNext()) { coroutine._done = true; return; }
            }
            catch (Exception e)
            {
                Debug.LogException(e);
                coroutine._done = true;
                return;
            }
            if (coroutine._routine.Current is WaitForSeconds wait) coroutine._resumeTime = Time.time + wait._seconds;
        }

        private static void StepCoroutines()
        {
            foreach (var coroutine in s_coroutines.ToList())
            {
                var owner = coroutine._owner;
                if (coroutine._done || owner == null || !owner.gameObject.activeInHierarchy) { coroutine._done = true; continue; }
                if (coroutine._startedFrame == Time.frameCount) continue;
                bool ready;
                switch (coroutine._routine.Current)
                {
                    case WaitForSeconds _: ready = Time.time >= coroutine._resumeTime; break;
                    // Unity checks isDone once per frame without blocking, while this stub may
                    // hold the frame for up to RequestWaitMilliseconds.
                    case AsyncOperation operation:
                        // A pending request is waited for within the frame (it times out on its own),
                        // so its answer comes at the same point of game time on every run.
                        if (!operation.isDone) operation.Wait(RequestWaitMilliseconds);
                        ready = operation.isDone;
                        break;
                    // Any other yielded value, null or a nested Coroutine or IEnumerator alike,
                    // resumes on the next frame in this stub, unlike Unity, which waits for a
                    // yielded Coroutine to finish and runs a yielded IEnumerator as a nested
                    // coroutine.
                    default: ready = true; break;
                }
                if (ready) Advance(coroutine);
            }
            s_coroutines.RemoveAll(c => c._done);
        }
    }
}
