// Stand-in for Unity's assets and Resources: every asset is a blank placeholder (Sprite, Material, AudioClip,
// Shader, Texture, TextAsset, ...). Resources.Load of a prefab gives a placeholder GameObject named after the file
// whose Transform.Find creates missing children and GetComponent adds missing components.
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

        public static Object Load(string path)
        {
            return Load(path, typeof(GameObject));
        }

        public static T Load<T>(string path) where T : Object
        {
            return (T)Load(path, typeof(T));
        }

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
            var asset = CreatePlaceholder(path, systemTypeInstance);
            s_Cache[key] = asset;
            return asset;
        }

        // A blank asset of the given type named after the file (a prefab is a placeholder GameObject).
        public static Object CreatePlaceholder(string path, Type type)
        {
            var name = Path.GetFileNameWithoutExtension(path ?? string.Empty);
            if (type == typeof(GameObject) || type == typeof(Object))
            {
                return new GameObject(name, true, true, true);
            }
            if (typeof(Component).IsAssignableFrom(type))
            {
                return new GameObject(name, true, true, true).GetComponent(type);
            }
            if (type.IsAbstract || !typeof(Object).IsAssignableFrom(type))
            {
                return null;
            }
            var asset = (Object)Activator.CreateInstance(type, true);
            asset.name = name;
            return asset;
        }

        public static void UnloadAsset(Object assetToUnload)
        {
        }

        public static AsyncOperation UnloadUnusedAssets()
        {
            var op = new AsyncOperation();
            op.Complete();
            return op;
        }
    }

    public class Texture : Object
    {
        public int width { get; set; } = 100;
        public int height { get; set; } = 100;
    }

    public class Texture2D : Texture
    {
        public Texture2D()
        {
        }

        public Texture2D(int width, int height)
        {
            this.width = width;
            this.height = height;
        }
    }

    public class Sprite : Object
    {
        public Texture2D texture { get; set; } = new Texture2D();
        public Rect rect => new Rect(0f, 0f, texture.width, texture.height);
        public Vector2 pivot => new Vector2(texture.width / 2f, texture.height / 2f);
        public float pixelsPerUnit => 100f;

        public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot)
        {
            return new Sprite { texture = texture };
        }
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

        public static Shader Find(string name)
        {
            return new Shader { name = name };
        }
    }

    // Keeps the values set on it so that reads give them back.
    public class Material : Object
    {
        private Dictionary<int, float> m_Floats = new Dictionary<int, float>();
        private Dictionary<int, Color> m_Colors = new Dictionary<int, Color>();

        public Material()
        {
        }

        public Material(Shader shader)
        {
            this.shader = shader;
        }

        public Material(Material source)
        {
            shader = source.shader;
            m_Floats = new Dictionary<int, float>(source.m_Floats);
            m_Colors = new Dictionary<int, Color>(source.m_Colors);
            name = source.name;
        }

        public Shader shader { get; set; }
        public Texture mainTexture { get; set; }

        public Color color
        {
            get { return GetColor("_Color"); }
            set { SetColor("_Color", value); }
        }

        public void SetFloat(string name, float value) => m_Floats[Shader.PropertyToID(name)] = value;
        public void SetFloat(int id, float value) => m_Floats[id] = value;
        public float GetFloat(string name) => GetFloat(Shader.PropertyToID(name));
        public float GetFloat(int id) => m_Floats.TryGetValue(id, out var v) ? v : 0f;
        public void SetInt(string name, int value) => SetFloat(name, value);
        public void SetInt(int id, int value) => SetFloat(id, value);
        public int GetInt(string name) => (int)GetFloat(name);
        public void SetColor(string name, Color value) => m_Colors[Shader.PropertyToID(name)] = value;
        public void SetColor(int id, Color value) => m_Colors[id] = value;
        public Color GetColor(string name) => GetColor(Shader.PropertyToID(name));
        public Color GetColor(int id) => m_Colors.TryGetValue(id, out var v) ? v : Color.white;
        public bool HasProperty(string name) => true;
        public bool HasProperty(int id) => true;
        public void EnableKeyword(string keyword)
        {
        }

        public void DisableKeyword(string keyword)
        {
        }
    }

    public class AudioClip : Object
    {
        public float length { get; set; } = 1f;
    }

    public class Font : Object
    {
    }

    // A text asset: when its name matches a file under StreamingAssets it is not looked up; text is empty.
    public class TextAsset : Object
    {
        public TextAsset()
        {
        }

        public TextAsset(string text)
        {
            this.text = text;
        }

        public string text { get; set; } = string.Empty;
        public byte[] bytes => System.Text.Encoding.UTF8.GetBytes(text ?? string.Empty);
    }

    public class ScriptableObject : Object
    {
        public static T CreateInstance<T>() where T : ScriptableObject, new()
        {
            return new T();
        }
    }

    public class RuntimeAnimatorController : Object
    {
    }

    // A clip lasts one second unless its length is set.
    public class AnimationClip : Object
    {
        public float length { get; set; } = 1f;
        public float frameRate { get; set; } = 60f;
        public WrapMode wrapMode { get; set; }
        public bool legacy { get; set; } = true;
    }

    public enum WrapMode
    {
        Once = 1,
        Loop = 2,
        PingPong = 4,
        Default = 0,
        ClampForever = 8,
        Clamp = 1,
    }
}
