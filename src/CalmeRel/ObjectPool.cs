/*
 * Recycles instances of Resources prefabs under a single root object. LoadPrefab caches each
 * prefab on first use and opens an idle list for its path, and CreateNewObject instantiates a copy
 * under the root and records which path it came from. Get pops the most recently parked copy, or
 * makes a new one, and activates it. Keep deactivates a copy, moves it back under the root and
 * pushes it onto its path's idle list.
 */
using System.Collections.Generic;
using UnityEngine;

namespace CalmeRel
{
    /// <summary>
    /// Keeps inactive copies of prefabs (by Resources path) under one root object and hands them out again.
    /// </summary>
    public class ObjectPool
    {
        private GameObject _rootObject;
        private Dictionary<string, GameObject> _prefabs = new Dictionary<string, GameObject>();
        private Dictionary<string, List<GameObject>> _idleObjects = new Dictionary<string, List<GameObject>>();
        private Dictionary<GameObject, string> _pathOfObject = new Dictionary<GameObject, string>();

        public ObjectPool(string name)
        {
            _rootObject = new GameObject(name);
        }

        // Preloads inactive copies of the prefab.
        public void CreateObject(string resourcePath, int count)
        {
            // Loading first also opens the idle list that is indexed below; a count of 0 or less
            // only loads the prefab.
            if (LoadPrefab(resourcePath) == null)
            {
                return;
            }

            for (int n = 0; n < count; ++n)
            {
                GameObject newObject = CreateNewObject(resourcePath);
                Park(newObject);
                _idleObjects[resourcePath].Add(newObject);
            }
        }

        // Hands out an idle copy (or a new one when none is idle), activated.
        public GameObject Get(string resourcePath)
        {
            if (LoadPrefab(resourcePath) == null)
            {
                return null;
            }

            List<GameObject> idleList = _idleObjects[resourcePath];
            GameObject target = null;
            // A pooled copy destroyed elsewhere compares equal to null, so it is dropped and the
            // next one is tried.
            while (target == null && idleList.Count > 0)
            {
                target = idleList[idleList.Count - 1];
                idleList.RemoveAt(idleList.Count - 1);
            }

            if (target == null)
            {
                target = CreateNewObject(resourcePath);
            }

            // The copy stays parented under the pool's root when handed out.
            target.SetActive(true);
            return target;
        }

        public T Get<T>(string resourcePath) where T : Component
        {
            GameObject target = Get(resourcePath);
            if (target == null)
            {
                return null;
            }
            // A copy without a T component gives null here, while the object itself stays active
            // and out of the idle list.
            return target.GetComponent<T>();
        }

        // Takes back an object of this pool; an unknown one is only parked when forced.
        public void Keep(GameObject obj, bool forceToKeep)
        {
            if (obj == null)
            {
                return;
            }

            string resourcePath;
            if (_pathOfObject.TryGetValue(obj, out resourcePath))
            {
                List<GameObject> idleList = _idleObjects[resourcePath];
                // Keeping an already idle copy again is ignored, so it cannot be handed out twice.
                if (idleList.Contains(obj))
                {
                    return;
                }

                Park(obj);
                idleList.Add(obj);
            }
            else if (forceToKeep)
            {
                // An object this pool did not create is deactivated and moved under the root but
                // never joins an idle list, so Get never returns it.
                Park(obj);
            }
        }

        public bool HasObject(string resourcePath)
        {
            List<GameObject> idleList;
            if (_idleObjects.TryGetValue(resourcePath, out idleList))
            {
                return idleList.Count > 0;
            }
            // False both for a path never loaded and for one with no idle copy.
            return false;
        }

        private GameObject LoadPrefab(string resourcePath)
        {
            GameObject prefab;
            if (_prefabs.TryGetValue(resourcePath, out prefab))
            {
                return prefab;
            }

            prefab = Resources.Load<GameObject>(resourcePath);
            if (prefab == null)
            {
                // A failed load is not remembered, so every later call for that path retries the
                // load and logs again.
                Debug.LogError("[ObjectPool]not found prefab - " + resourcePath);
                return null;
            }

            _prefabs.Add(resourcePath, prefab);
            _idleObjects.Add(resourcePath, new List<GameObject>());
            return prefab;
        }

        private GameObject CreateNewObject(string resourcePath)
        {
            GameObject newObject = Object.Instantiate(_prefabs[resourcePath]);
            // SetParent without a second argument keeps the copy's world position while moving it
            // under the root.
            newObject.transform.SetParent(_rootObject.transform);
            _pathOfObject.Add(newObject, resourcePath);
            return newObject;
        }

        private void Park(GameObject obj)
        {
            // Parked copies are always inactive children of the root.
            obj.SetActive(false);
            obj.transform.SetParent(_rootObject.transform);
        }
    }
}
