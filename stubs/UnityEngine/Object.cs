// Stand-in for the Unity engine's object model: Object (with Unity's "destroyed equals null"),
// GameObject, Component, Behaviour, MonoBehaviour, coroutine yield types. The runtime that sends
// the MonoBehaviour messages lives in Engine.cs.
using System;
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
    /// <summary>
    /// Keeps Unity's rule that a destroyed object compares equal to null, and hands destruction,
    /// activation, adding components, coroutines and lookups to Engine. ToString gives only the
    /// name, where Unity adds the type in parentheses.
    /// </summary>
    public class Object
    {
        private static int s_nextInstanceId = 1;

        internal readonly int _instanceId = s_nextInstanceId++;
        internal bool _destroyed;

        public string name { get; set; } = "";

        // Unity's fake null: a destroyed object compares equal to null.
        public static bool operator ==(Object a, Object b)
        {
            bool aNull = a is null || a._destroyed, bNull = b is null || b._destroyed;
            if (aNull || bNull) return aNull && bNull;
            return ReferenceEquals(a, b);
        }

        public static bool operator !=(Object a, Object b) => !(a == b);

        public override bool Equals(object other) => ReferenceEquals(this, other);
        public override int GetHashCode() => _instanceId;
        public override string ToString() => name;

        public static void Destroy(Object obj) { if (obj != null) Engine.QueueDestroy(obj); }
        public static void DestroyImmediate(Object obj) { if (obj != null) Engine.DestroyNow(obj); }
        public static void DontDestroyOnLoad(Object target) => Engine.DontDestroyOnLoad(target);

        public static T Instantiate<T>(T original) where T : Object => (T)Engine.Instantiate(original);

        public static T FindObjectOfType<T>() where T : Object
        {
            foreach (var found in Engine.FindLive(typeof(T))) return (T)found;
            return null;
        }

        public static Object[] FindObjectsOfType(Type type) => Engine.FindLive(type).ToArray();

        // Copy of a non-GameObject asset for Instantiate (Material and the like).
        internal virtual Object CloneAsset() => (Object)MemberwiseClone();
    }

    public sealed class GameObject : Object
    {
        internal readonly List<Component> _components = new List<Component>();
        internal bool _activeSelf = true;
        internal bool _isAsset;
        internal bool _persistent;
        public Transform transform { get; internal set; }
        public GameObject gameObject => this;
        /// <summary>
        /// Any string is accepted as a tag in this stub, while Unity throws when a tag that is not
        /// defined in the project is assigned.
        /// </summary>
        public string tag { get; set; } = "Untagged";
        public int layer { get; set; }

        public GameObject(string name)
        {
            this.name = name;
            transform = new Transform();
            transform._gameObject = this;
            _components.Add(transform);
            Engine.Register(this);
        }

        public bool activeSelf => _activeSelf;
        public bool activeInHierarchy => _activeSelf && (transform.parent == null || transform.parent.gameObject.activeInHierarchy);

        public void SetActive(bool value) => Engine.SetActive(this, value);
        public T AddComponent<T>() where T : Component => (T)Engine.AddComponent(this, typeof(T));

        public T GetComponent<T>()
        {
            foreach (var component in _components)
            {
                if (component is T found && !component._destroyed) return found;
            }
            return default;
        }

        public Component GetComponent(Type type)
        {
            foreach (var component in _components)
            {
                if (type.IsInstanceOfType(component) && !component._destroyed) return component;
            }
            return null;
        }

        public T GetComponentInChildren<T>(bool includeInactive = false)
        {
            var all = GetComponentsInChildren<T>(includeInactive);
            return all.Length > 0 ? all[0] : default;
        }

        public T[] GetComponentsInChildren<T>(bool includeInactive = false)
        {
            var result = new List<T>();
            Collect(transform, includeInactive, result);
            return result.ToArray();
        }

        private static void Collect<T>(Transform node, bool includeInactive, List<T> result)
        {
            if (!includeInactive && !node.gameObject.activeInHierarchy) return;
            foreach (var component in node.gameObject._components)
            {
                if (component is T found && !component._destroyed) result.Add(found);
            }
            foreach (var child in node._children) Collect(child, includeInactive, result);
        }

        public static GameObject Find(string name) => Engine.Find(name);
    }

    public class Component : Object
    {
        internal GameObject _gameObject;

        public GameObject gameObject => _gameObject;
        public Transform transform => _gameObject.transform;
        public string tag { get => _gameObject.tag; set => _gameObject.tag = value; }
        public new string name { get => _gameObject.name; set => _gameObject.name = value; }

        public T GetComponent<T>() => _gameObject.GetComponent<T>();
        public T GetComponentInChildren<T>(bool includeInactive = false) => _gameObject.GetComponentInChildren<T>(includeInactive);
        public T[] GetComponentsInChildren<T>(bool includeInactive = false) => _gameObject.GetComponentsInChildren<T>(includeInactive);
    }

    public class Behaviour : Component
    {
        internal bool _enabled = true;

        public bool enabled
        {
            get => _enabled;
            set
            {
                if (_enabled == value) return;
                _enabled = value;
                if (this is MonoBehaviour behaviour) Engine.UpdateState(behaviour);
            }
        }
    }

    public class MonoBehaviour : Behaviour
    {
        internal bool _awoken, _started, _enabledState;

        public Coroutine StartCoroutine(IEnumerator routine) => Engine.StartCoroutine(this, routine);
    }

    public class YieldInstruction { }

    public sealed class Coroutine : YieldInstruction
    {
        internal MonoBehaviour _owner;
        internal IEnumerator _routine;
        internal float _resumeTime;
        internal int _startedFrame;
        internal bool _done;
    }

    public sealed class WaitForSeconds : YieldInstruction
    {
        internal readonly float _seconds;

        public WaitForSeconds(float seconds) { _seconds = seconds; }
    }

    public class AsyncOperation : YieldInstruction
    {
        public virtual bool isDone { get; internal set; }

        // Blocks up to the given real milliseconds while the operation is pending.
        internal virtual void Wait(int milliseconds) { }
    }
}
