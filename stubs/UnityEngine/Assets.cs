// Stand-in for Unity's assets and Resources: every asset is a blank placeholder (Sprite, Material, AudioClip,
// AnimationClip, Shader ids). Resources.Load of a prefab gives a placeholder GameObject named after the file
// whose Transform.Find creates missing children and GetComponent adds missing components (a SpriteRenderer drawing
// a blank sprite named after the file, as the prefab's own art).
using System;
using System.Collections.Generic;
using System.IO;

namespace UnityEngine
{
    public static class Resources
    {
        private static readonly Dictionary<string, Object> s_Cache = new Dictionary<string, Object>();

        internal static void Reset()
        {
            s_Cache.Clear();
        }

        public static T Load<T>(string path) where T : Object
        {
            return (T)Load(path, typeof(T));
        }

        // The same path and type give the same placeholder until EngineLoop.Init.
        public static Object Load(string path, Type systemTypeInstance)
        {
            if (string.IsNullOrEmpty(path))
            {
                return null;
            }
            var key = systemTypeInstance.FullName + ":" + path;
            if (s_Cache.TryGetValue(key, out var cached) && cached)
            {
                return cached;
            }
            var asset = CreatePlaceholder(Path.GetFileNameWithoutExtension(path), systemTypeInstance);
            s_Cache[key] = asset;
            return asset;
        }

        private static Object CreatePlaceholder(string name, Type type)
        {
            if (type == typeof(GameObject) || type == typeof(Object))
            {
                return new GameObject(name, true, true, true) { m_AssetName = name };
            }
            if (typeof(Component).IsAssignableFrom(type))
            {
                return new GameObject(name, true, true, true) { m_AssetName = name }.GetComponent(type);
            }
            if (type.IsAbstract || !typeof(Object).IsAssignableFrom(type))
            {
                return null;
            }
            var asset = (Object)Activator.CreateInstance(type, true);
            asset.name = name;
            return asset;
        }
    }

    public class Sprite : Object
    {
        public Rect rect => new Rect(0f, 0f, 100f, 100f);
    }

    public class Shader : Object
    {
        private static readonly Dictionary<string, int> s_Ids = new Dictionary<string, int>();

        public static int PropertyToID(string name)
        {
            lock (s_Ids)
            {
                if (!s_Ids.TryGetValue(name, out var id))
                {
                    id = s_Ids.Count + 1;
                    s_Ids[name] = id;
                }
                return id;
            }
        }
    }

    // Keeps the values set on it so that reads give them back.
    public class Material : Object
    {
        private readonly Dictionary<int, float> m_Floats = new Dictionary<int, float>();

        public void SetFloat(string name, float value) => m_Floats[Shader.PropertyToID(name)] = value;
        public void SetFloat(int nameID, float value) => m_Floats[nameID] = value;
        public float GetFloat(string name) => GetFloat(Shader.PropertyToID(name));
        public float GetFloat(int nameID) => m_Floats.TryGetValue(nameID, out var v) ? v : 0f;
    }

    public class AudioClip : Object
    {
        public float length => 1f;
    }

    // A clip lasts one second.
    public class AnimationClip : Object
    {
        public float length => 1f;
    }
}
