// Stand-in for Unity's UnityEngine.GameObject: components, active state and a place in the in-memory hierarchy.
// A placeholder (loaded from Resources) adds a missing component when asked for it.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public sealed class GameObject : Object
    {
        internal List<Component> m_Components = new List<Component>();
        internal bool m_ActiveSelf = true;
        internal bool m_IsAsset;        // a loaded prefab: not in the scene, no callbacks
        internal bool m_Placeholder;    // a blank loaded asset (or its copy): Find creates, GetComponent adds
        internal string m_AssetName;    // a placeholder's asset file name: an added SpriteRenderer draws a blank sprite of it
        internal int m_SceneHandle;     // the scene of a top-level object (SceneManager)

        public int layer;
        public string tag = "Untagged";

        public GameObject() : this("New Game Object")
        {
        }

        public GameObject(string name) : this(name, false, false, false)
        {
        }

        public GameObject(string name, params Type[] components)
            : this(name, Array.IndexOf(components, typeof(RectTransform)) >= 0, false, false)
        {
            foreach (var t in components)
            {
                if (!typeof(Transform).IsAssignableFrom(t))
                {
                    AddComponent(t);
                }
            }
        }

        internal GameObject(string name, bool rect, bool asset, bool placeholder)
        {
            this.name = name;
            m_IsAsset = asset;
            m_Placeholder = placeholder;
            var tr = rect ? new RectTransform() : new Transform();
            tr.m_GameObject = this;
            m_Components.Add(tr);
            if (!asset)
            {
                m_SceneHandle = SceneManagement.SceneManager.ActiveHandle;
                EngineLoop.AddRoot(this);
            }
        }

        public Transform transform
        {
            get { return (Transform)m_Components[0]; }
        }

        public GameObject gameObject
        {
            get { return this; }
        }

        public SceneManagement.Scene scene
        {
            get { return new SceneManagement.Scene(transform.root.gameObject.m_SceneHandle); }
        }

        public bool activeSelf
        {
            get { return m_ActiveSelf; }
        }

        public bool activeInHierarchy
        {
            get
            {
                if (m_Destroyed || !m_ActiveSelf)
                {
                    return false;
                }
                var p = transform.m_Parent;
                return p == null || p.gameObject.activeInHierarchy;
            }
        }

        public void SetActive(bool value)
        {
            if (m_ActiveSelf == value)
            {
                return;
            }
            m_ActiveSelf = value;
            RefreshActivation();
        }

        // Runs Awake/OnEnable/OnDisable on this object and its children as their active state now says.
        internal void RefreshActivation()
        {
            foreach (var c in m_Components.ToArray())
            {
                (c as MonoBehaviour)?.RefreshState();
            }
            foreach (var child in transform.m_Children.ToArray())
            {
                child.gameObject.RefreshActivation();
            }
        }

        // ---- components ----

        public T AddComponent<T>() where T : Component
        {
            return (T)AddComponent(typeof(T));
        }

        public Component AddComponent(Type componentType)
        {
            if (typeof(Transform).IsAssignableFrom(componentType))
            {
                if (componentType == typeof(RectTransform) && !(transform is RectTransform))
                {
                    transform.ReplaceWithRect();
                }
                return transform;
            }
            var c = (Component)Activator.CreateInstance(componentType, true);
            c.m_GameObject = this;
            m_Components.Add(c);
            if (c is MonoBehaviour mb && !m_IsAsset)
            {
                EngineLoop.Register(mb);
                mb.RefreshState();
            }
            return c;
        }

        internal Component GetComponentNoAdd(Type type)
        {
            foreach (var c in m_Components)
            {
                if (type.IsInstanceOfType(c) && !c.m_Destroyed)
                {
                    return c;
                }
            }
            return null;
        }

        private bool CanAdd(Type type)
        {
            return m_Placeholder && !m_Destroyed && typeof(Component).IsAssignableFrom(type) && !type.IsAbstract
                   && !type.IsInterface && !type.ContainsGenericParameters;
        }

        /// <summary>
        /// On a placeholder this adds a missing component and returns it, unlike Unity, where
        /// GetComponent returns null when the component is absent.
        /// </summary>
        public Component GetComponent(Type type)
        {
            var c = GetComponentNoAdd(type);
            if (c == null && CanAdd(type))
            {
                c = AddComponent(type);
                if (c is SpriteRenderer r && m_AssetName != null)
                {
                    r.sprite = Resources.Load<Sprite>(m_AssetName);
                }
            }
            return c;
        }

        public T GetComponent<T>()
        {
            var c = GetComponent(typeof(T));
            return c == null ? default(T) : (T)(object)c;
        }

        public bool TryGetComponent<T>(out T component)
        {
            var c = GetComponentNoAdd(typeof(T));
            component = c == null ? default(T) : (T)(object)c;
            return c != null;
        }

        public T[] GetComponents<T>()
        {
            var list = new List<T>();
            CollectComponents(typeof(T), list, false, false);
            return list.ToArray();
        }

        public Component[] GetComponents(Type type)
        {
            var list = new List<Component>();
            CollectComponents(type, list, false, false);
            return list.ToArray();
        }

        public T GetComponentInChildren<T>()
        {
            return GetComponentInChildren<T>(false);
        }

        /// <summary>
        /// On a placeholder a missing component is added to this object instead of null being
        /// returned, unlike Unity.
        /// </summary>
        public T GetComponentInChildren<T>(bool includeInactive)
        {
            var c = FindInChildren(typeof(T), includeInactive);
            if (c == null && CanAdd(typeof(T)))
            {
                c = AddComponent(typeof(T));
            }
            return c == null ? default(T) : (T)(object)c;
        }

        public Component GetComponentInChildren(Type type, bool includeInactive = false)
        {
            var c = FindInChildren(type, includeInactive);
            if (c == null && CanAdd(type))
            {
                c = AddComponent(type);
            }
            return c;
        }

        private Component FindInChildren(Type type, bool includeInactive)
        {
            if (!includeInactive && !activeInHierarchy)
            {
                return null;
            }
            var c = GetComponentNoAdd(type);
            if (c != null)
            {
                return c;
            }
            foreach (var child in transform.m_Children)
            {
                c = child.gameObject.FindInChildren(type, includeInactive);
                if (c != null)
                {
                    return c;
                }
            }
            return null;
        }

        public T[] GetComponentsInChildren<T>()
        {
            return GetComponentsInChildren<T>(false);
        }

        public T[] GetComponentsInChildren<T>(bool includeInactive)
        {
            var list = new List<T>();
            CollectComponents(typeof(T), list, true, includeInactive);
            return list.ToArray();
        }

        private void CollectComponents<T>(Type type, List<T> list, bool children, bool includeInactive)
        {
            if (children && !includeInactive && !activeInHierarchy)
            {
                return;
            }
            foreach (var c in m_Components)
            {
                if (type.IsInstanceOfType(c) && !c.m_Destroyed)
                {
                    list.Add((T)(object)c);
                }
            }
            if (children)
            {
                foreach (var child in transform.m_Children)
                {
                    child.gameObject.CollectComponents(type, list, true, includeInactive);
                }
            }
        }

        internal void RemoveComponent(Component c)
        {
            if (c is Transform)
            {
                return;
            }
            if (c is MonoBehaviour mb)
            {
                mb.CallDestroy();
            }
            c.m_Destroyed = true;
            m_Components.Remove(c);
        }

        // ---- find ----

        public static GameObject Find(string name)
        {
            if (string.IsNullOrEmpty(name))
            {
                return null;
            }
            var path = name.TrimStart('/');
            int slash = path.IndexOf('/');
            string rootName = slash < 0 ? path : path.Substring(0, slash);
            foreach (var root in EngineLoop.Roots())
            {
                if (root.name != rootName || !root.activeInHierarchy)
                {
                    continue;
                }
                if (slash < 0)
                {
                    return root;
                }
                var t = root.transform.Find(path.Substring(slash + 1));
                if (t != null && t.gameObject.activeInHierarchy)
                {
                    return t.gameObject;
                }
            }
            // When no active root matches and a placeholder scene is set, this creates a blank
            // placeholder object, unlike Unity, where Find returns null for a missing name.
            int sceneHandle = SceneManagement.SceneManager.PlaceholderHandle;
            if (sceneHandle == 0 || Array.Exists(EngineLoop.Roots(), r => r.name == rootName))
            {
                return null;
            }
            var created = new GameObject(rootName, true, false, true) { m_SceneHandle = sceneHandle };
            return slash < 0 ? created : created.transform.Find(path.Substring(slash + 1)).gameObject;
        }

        // ---- clone / destroy ----

        internal static GameObject CloneHierarchy(GameObject original, Transform parent, bool worldPositionStays, Dictionary<Object, Object> map)
        {
            map = map ?? new Dictionary<Object, Object>();
            var copy = CloneNode(original, map);
            copy.name = original.name + "(Clone)";
            foreach (var pair in map)
            {
                if (pair.Value is Component c)
                {
                    FixClonedFields(c, map);
                    if (c is Transform t)
                    {
                        var children = new List<Transform>();
                        foreach (var child in ((Transform)pair.Key).m_Children)
                        {
                            children.Add((Transform)map[child]);
                        }
                        t.m_Children = children;
                        t.m_Parent = t.m_Parent != null && map.TryGetValue(t.m_Parent, out var p) ? (Transform)p : null;
                    }
                }
            }
            EngineLoop.AddRoot(copy);
            if (parent != null)
            {
                copy.transform.SetParent(parent, worldPositionStays);
            }
            foreach (var pair in map)
            {
                if (pair.Value is MonoBehaviour mb)
                {
                    EngineLoop.Register(mb);
                }
            }
            copy.RefreshActivation();
            return copy;
        }

        private static GameObject CloneNode(GameObject original, Dictionary<Object, Object> map)
        {
            var copy = (GameObject)original.MemberwiseClone();
            copy.SetNewId();
            copy.m_IsAsset = false;
            copy.m_SceneHandle = SceneManagement.SceneManager.ActiveHandle;
            copy.m_Components = new List<Component>();
            map[original] = copy;
            foreach (var c in original.m_Components)
            {
                var cc = (Component)c.CloneRaw();
                cc.SetNewId();
                cc.m_GameObject = copy;
                (cc as MonoBehaviour)?.ResetState();
                copy.m_Components.Add(cc);
                map[c] = cc;
            }
            foreach (var child in original.transform.m_Children)
            {
                CloneNode(child.gameObject, map);
            }
            return copy;
        }

        internal void DestroyHierarchy()
        {
            if (m_Destroyed)
            {
                return;
            }
            CallDisable();
            CallDestroy();
            transform.DetachFromParent();
            EngineLoop.RemoveRoot(this);
        }

        private void CallDisable()
        {
            foreach (var c in m_Components.ToArray())
            {
                (c as MonoBehaviour)?.CallDisableForDestroy();
            }
            foreach (var child in transform.m_Children.ToArray())
            {
                child.gameObject.CallDisable();
            }
        }

        private void CallDestroy()
        {
            foreach (var child in transform.m_Children.ToArray())
            {
                child.gameObject.CallDestroy();
            }
            foreach (var c in m_Components.ToArray())
            {
                if (c is MonoBehaviour mb)
                {
                    mb.CallDestroy();
                }
                c.m_Destroyed = true;
            }
            m_Destroyed = true;
        }
    }
}
