// Stand-in for Unity's Component, Behaviour and MonoBehaviour. A MonoBehaviour's callbacks (Awake, OnEnable, Start,
// Update, LateUpdate, OnDisable, OnDestroy, OnApplicationFocus/Pause/Quit) are found by reflection on its class,
// private ones included, and called by the engine stand-in's loop (EngineLoop).
using System;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
    public class Component : Object
    {
        internal GameObject m_GameObject;

        public GameObject gameObject
        {
            get { return m_GameObject; }
        }

        public Transform transform
        {
            get { return m_GameObject?.transform; }
        }

        public override string name
        {
            get { return m_GameObject != null ? m_GameObject.name : base.name; }
            set
            {
                if (m_GameObject != null)
                {
                    m_GameObject.name = value;
                }
                else
                {
                    base.name = value;
                }
            }
        }

        public Component GetComponent(Type type)
        {
            return m_GameObject.GetComponent(type);
        }

        public T GetComponent<T>()
        {
            return m_GameObject.GetComponent<T>();
        }

        public bool TryGetComponent<T>(out T component)
        {
            return m_GameObject.TryGetComponent(out component);
        }

        public T[] GetComponents<T>()
        {
            return m_GameObject.GetComponents<T>();
        }

        public T GetComponentInChildren<T>()
        {
            return m_GameObject.GetComponentInChildren<T>(false);
        }

        public T GetComponentInChildren<T>(bool includeInactive)
        {
            return m_GameObject.GetComponentInChildren<T>(includeInactive);
        }

        public T[] GetComponentsInChildren<T>()
        {
            return m_GameObject.GetComponentsInChildren<T>(false);
        }

        public T[] GetComponentsInChildren<T>(bool includeInactive)
        {
            return m_GameObject.GetComponentsInChildren<T>(includeInactive);
        }
    }

    public class Behaviour : Component
    {
        private bool m_Enabled = true;

        public bool enabled
        {
            get { return m_Enabled; }
            set
            {
                if (m_Enabled == value)
                {
                    return;
                }
                m_Enabled = value;
                (this as MonoBehaviour)?.RefreshState();
            }
        }

        public bool isActiveAndEnabled
        {
            get { return m_Enabled && !m_Destroyed && m_GameObject != null && m_GameObject.activeInHierarchy; }
        }
    }

    public class MonoBehaviour : Behaviour
    {
        internal bool m_Awoken;
        internal bool m_Started;
        internal bool m_EnableCalled;

        internal void ResetState()
        {
            m_Awoken = false;
            m_Started = false;
            m_EnableCalled = false;
        }

        // Awake the first time the object is active in the scene; OnEnable/OnDisable as enabled-and-active changes.
        internal void RefreshState()
        {
            var go = m_GameObject;
            if (go == null || go.m_IsAsset || m_Destroyed)
            {
                return;
            }
            bool active = go.activeInHierarchy;
            if (active && !m_Awoken)
            {
                m_Awoken = true;
                Call(Callbacks.Of(GetType()).Awake);
                if (m_Destroyed || !go.activeInHierarchy)
                {
                    return;
                }
            }
            bool run = active && enabled;
            if (run && !m_EnableCalled)
            {
                m_EnableCalled = true;
                Call(Callbacks.Of(GetType()).OnEnable);
            }
            else if (!run && m_EnableCalled)
            {
                m_EnableCalled = false;
                Call(Callbacks.Of(GetType()).OnDisable);
            }
        }

        internal void CallDisableForDestroy()
        {
            if (m_EnableCalled)
            {
                m_EnableCalled = false;
                Call(Callbacks.Of(GetType()).OnDisable);
            }
        }

        internal void CallDestroy()
        {
            if (m_Destroyed)
            {
                return;
            }
            CallDisableForDestroy();
            m_Destroyed = true;
            EngineLoop.Unregister(this);
            if (m_Awoken)
            {
                Call(Callbacks.Of(GetType()).OnDestroy);
            }
        }

        internal void Call(MethodInfo method, params object[] args)
        {
            if (method == null)
            {
                return;
            }
            try
            {
                method.Invoke(this, args.Length == 0 ? null : args);
            }
            catch (TargetInvocationException e)
            {
                Debug.LogException(e.InnerException ?? e);
            }
        }

        internal sealed class Callbacks
        {
            private static readonly Dictionary<Type, Callbacks> s_Cache = new Dictionary<Type, Callbacks>();

            public MethodInfo Awake, OnEnable, Start, Update, LateUpdate, OnDisable, OnDestroy;
            public MethodInfo OnApplicationFocus, OnApplicationPause, OnApplicationQuit;

            public static Callbacks Of(Type type)
            {
                lock (s_Cache)
                {
                    if (!s_Cache.TryGetValue(type, out var cb))
                    {
                        cb = new Callbacks
                        {
                            Awake = Find(type, "Awake", 0),
                            OnEnable = Find(type, "OnEnable", 0),
                            Start = Find(type, "Start", 0),
                            Update = Find(type, "Update", 0),
                            LateUpdate = Find(type, "LateUpdate", 0),
                            OnDisable = Find(type, "OnDisable", 0),
                            OnDestroy = Find(type, "OnDestroy", 0),
                            OnApplicationFocus = Find(type, "OnApplicationFocus", 1),
                            OnApplicationPause = Find(type, "OnApplicationPause", 1),
                            OnApplicationQuit = Find(type, "OnApplicationQuit", 0),
                        };
                        s_Cache[type] = cb;
                    }
                    return cb;
                }
            }

            private static MethodInfo Find(Type type, string name, int argCount)
            {
                for (var t = type; t != null && t != typeof(MonoBehaviour); t = t.BaseType)
                {
                    foreach (var m in t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                    {
                        if (m.Name == name && m.GetParameters().Length == argCount && !m.IsAbstract && !m.ContainsGenericParameters)
                        {
                            return m;
                        }
                    }
                }
                return null;
            }
        }
    }
}
