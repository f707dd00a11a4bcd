// Stand-in for Unity's UnityEngine.Object: names, Instantiate (clones a hierarchy with its components),
// Destroy (a destroyed object compares equal to null, as in Unity), DontDestroyOnLoad. No native side.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
    public class Object
    {
        private static int s_NextId;
        private int m_InstanceId = ++s_NextId;
        internal bool m_Destroyed;
        private string m_Name;

        public virtual string name
        {
            get { return m_Name ?? string.Empty; }
            set { m_Name = value; }
        }

        public override string ToString()
        {
            return name + " (" + GetType().FullName + ")";
        }

        public override bool Equals(object other)
        {
            return ReferenceEquals(this, other) || (other == null && m_Destroyed);
        }

        public override int GetHashCode()
        {
            return m_InstanceId;
        }

        private static bool IsNull(Object o)
        {
            return ReferenceEquals(o, null) || o.m_Destroyed;
        }

        public static bool operator ==(Object a, Object b)
        {
            bool an = IsNull(a), bn = IsNull(b);
            if (an || bn)
            {
                return an && bn;
            }
            return ReferenceEquals(a, b);
        }

        public static bool operator !=(Object a, Object b)
        {
            return !(a == b);
        }

        public static implicit operator bool(Object o)
        {
            return !IsNull(o);
        }

        // ---- Instantiate ----

        public static T Instantiate<T>(T original) where T : Object
        {
            return (T)CloneObject(original, null, false);
        }

        public static T Instantiate<T>(T original, Transform parent) where T : Object
        {
            return (T)CloneObject(original, parent, false);
        }

        public static T Instantiate<T>(T original, Transform parent, bool worldPositionStays) where T : Object
        {
            return (T)CloneObject(original, parent, worldPositionStays);
        }

        public static Object Instantiate(Object original)
        {
            return CloneObject(original, null, false);
        }

        public static Object Instantiate(Object original, Transform parent)
        {
            return CloneObject(original, parent, false);
        }

        public static Object Instantiate(Object original, Transform parent, bool instantiateInWorldSpace)
        {
            return CloneObject(original, parent, instantiateInWorldSpace);
        }

        private static Object CloneObject(Object original, Transform parent, bool worldPositionStays)
        {
            if (IsNull(original))
            {
                throw new ArgumentException("The Object you want to instantiate is null.");
            }
            if (original is GameObject go)
            {
                return GameObject.CloneHierarchy(go, parent, worldPositionStays, null);
            }
            if (original is Component c)
            {
                var map = new Dictionary<Object, Object>();
                GameObject.CloneHierarchy(c.gameObject, parent, worldPositionStays, map);
                return map[c];
            }
            var copy = (Object)original.MemberwiseClone();
            copy.m_Destroyed = false;
            copy.SetNewId();
            copy.name = original.name + "(Clone)";
            return copy;
        }

        internal Object CloneRaw()
        {
            return (Object)MemberwiseClone();
        }

        internal void SetNewId()
        {
            m_InstanceId = ++s_NextId;
        }

        // Called on each cloned component: references to objects of the cloned hierarchy point at their copies,
        // lists of such objects are copied, runtime event listeners are not carried over (as in Unity).
        internal static void FixClonedFields(object copy, Dictionary<Object, Object> map)
        {
            for (var type = copy.GetType(); type != null && type != typeof(Object); type = type.BaseType)
            {
                foreach (var f in type.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    var value = f.GetValue(copy);
                    if (value == null)
                    {
                        continue;
                    }
                    if (value is Object o)
                    {
                        if (map.TryGetValue(o, out var mapped))
                        {
                            f.SetValue(copy, mapped);
                        }
                    }
                    else if (value is Events.UnityEventBase ev)
                    {
                        f.SetValue(copy, ev.CloneWithoutListeners());
                    }
                    else if (value is Array arr && typeof(Object).IsAssignableFrom(arr.GetType().GetElementType()))
                    {
                        var na = (Array)arr.Clone();
                        for (int i = 0; i < na.Length; i++)
                        {
                            if (na.GetValue(i) is Object e && map.TryGetValue(e, out var m))
                            {
                                na.SetValue(m, i);
                            }
                        }
                        f.SetValue(copy, na);
                    }
                    else if (value is IList list && value.GetType().IsGenericType
                             && value.GetType().GetGenericTypeDefinition() == typeof(List<>)
                             && typeof(Object).IsAssignableFrom(value.GetType().GetGenericArguments()[0]))
                    {
                        var nl = (IList)Activator.CreateInstance(value.GetType());
                        foreach (var e in list)
                        {
                            nl.Add(e is Object eo && map.TryGetValue(eo, out var m) ? m : e);
                        }
                        f.SetValue(copy, nl);
                    }
                }
            }
        }

        // ---- Destroy ----

        public static void Destroy(Object obj)
        {
            Destroy(obj, 0f);
        }

        public static void Destroy(Object obj, float t)
        {
            if (IsNull(obj))
            {
                return;
            }
            EngineLoop.QueueDestroy(obj, t);
        }

        internal static void DestroyNow(Object obj)
        {
            if (IsNull(obj))
            {
                return;
            }
            if (obj is GameObject go)
            {
                go.DestroyHierarchy();
            }
            else if (obj is Transform tr)
            {
                tr.gameObject.DestroyHierarchy();
            }
            else if (obj is Component c)
            {
                c.gameObject.RemoveComponent(c);
            }
            else
            {
                obj.m_Destroyed = true;
            }
        }

        public static void DontDestroyOnLoad(Object target)
        {
            GameObject go = target as GameObject ?? (target as Component)?.gameObject;
            if (go != null)
            {
                go.transform.root.gameObject.m_SceneHandle = SceneManagement.SceneManager.DontDestroyOnLoadHandle;
            }
        }
    }
}
