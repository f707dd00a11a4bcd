// Stand-in for Unity's UnityEngine.SceneManagement: a list of loaded scenes, each a blank placeholder. Objects made
// at the top level belong to the active scene; unloading a scene destroys its objects. While a loaded placeholder
// scene is there, GameObject.Find of a path whose root is missing creates it in that scene (as a placeholder
// prefab's Find does), so a scene view's bindings find what they look up.
using System;
using System.Collections.Generic;
using System.IO;

namespace UnityEngine.SceneManagement
{
    public enum LoadSceneMode
    {
        Single = 0,
        Additive = 1,
    }

    public struct Scene : IEquatable<Scene>
    {
        internal int m_Handle;

        internal Scene(int handle)
        {
            m_Handle = handle;
        }

        public int handle => m_Handle;
        public string name => SceneManager.Data(m_Handle)?.Name;
        public string path => SceneManager.Data(m_Handle)?.Path;
        public bool isLoaded => SceneManager.Data(m_Handle)?.Loaded ?? false;
        /// <summary>
        /// Always -1 in this stub, unlike Unity, where a scene listed in the build settings reports
        /// its index there.
        /// </summary>
        public int buildIndex => -1;
        public int rootCount => GetRootGameObjects().Length;

        public bool IsValid()
        {
            return SceneManager.Data(m_Handle) != null;
        }

        public GameObject[] GetRootGameObjects()
        {
            var list = new List<GameObject>();
            foreach (var root in EngineLoop.Roots())
            {
                if (root.m_SceneHandle == m_Handle)
                {
                    list.Add(root);
                }
            }
            return list.ToArray();
        }

        public static bool operator ==(Scene a, Scene b) => a.m_Handle == b.m_Handle;
        public static bool operator !=(Scene a, Scene b) => a.m_Handle != b.m_Handle;
        public bool Equals(Scene other) => m_Handle == other.m_Handle;
        public override bool Equals(object other) => other is Scene s && Equals(s);
        public override int GetHashCode() => m_Handle;
    }

    public static class SceneManager
    {
        internal sealed class SceneData
        {
            public int Handle;
            public string Name;
            public string Path;
            public bool Loaded;
            public bool Placeholder;
        }

        internal const int DontDestroyOnLoadHandle = -1;
        private static readonly List<SceneData> s_Scenes = new List<SceneData>();
        private static int s_NextHandle;
        private static int s_Active;

        internal static void Reset()
        {
            s_Scenes.Clear();
            s_NextHandle = 0;
            s_Active = Add("Main", "Main", false).Handle;
        }

        private static SceneData Add(string name, string path, bool placeholder)
        {
            var data = new SceneData { Handle = ++s_NextHandle, Name = name, Path = path, Loaded = true, Placeholder = placeholder };
            s_Scenes.Add(data);
            return data;
        }

        internal static SceneData Data(int handle)
        {
            return s_Scenes.Find(s => s.Handle == handle);
        }

        internal static int ActiveHandle
        {
            get
            {
                if (s_Scenes.Count == 0)
                {
                    Reset();
                }
                return s_Active;
            }
        }

        // The scene where GameObject.Find may create a missing root: the active scene if it is a placeholder,
        // else the placeholder scene loaded last.
        internal static int PlaceholderHandle
        {
            get
            {
                var active = Data(s_Active);
                if (active != null && active.Placeholder)
                {
                    return active.Handle;
                }
                for (int i = s_Scenes.Count - 1; i >= 0; i--)
                {
                    if (s_Scenes[i].Placeholder)
                    {
                        return s_Scenes[i].Handle;
                    }
                }
                return 0;
            }
        }

        public static int sceneCount => s_Scenes.Count;

        public static Scene GetActiveScene() => new Scene(ActiveHandle);

        public static Scene GetSceneAt(int index) => new Scene(s_Scenes[index].Handle);

        public static Scene GetSceneByName(string name)
        {
            var data = s_Scenes.Find(s => s.Name == name);
            return new Scene(data?.Handle ?? 0);
        }

        public static Scene GetSceneByPath(string scenePath)
        {
            var data = s_Scenes.Find(s => s.Path == scenePath);
            return new Scene(data?.Handle ?? 0);
        }

        public static bool SetActiveScene(Scene scene)
        {
            if (!scene.IsValid())
            {
                return false;
            }
            s_Active = scene.m_Handle;
            return true;
        }

        /// <summary>
        /// Loads at once in this stub, unlike Unity, where the scene is loaded on the next frame;
        /// any name loads here, with no check against the build settings.
        /// </summary>
        public static void LoadScene(string sceneName, LoadSceneMode mode = LoadSceneMode.Single)
        {
            Load(sceneName, mode);
        }

        // Completes on the next frame.
        public static AsyncOperation LoadSceneAsync(string sceneName, LoadSceneMode mode = LoadSceneMode.Single)
        {
            var op = new AsyncOperation();
            EngineLoop.Post(() =>
            {
                Load(sceneName, mode);
                op.Complete();
            });
            return op;
        }

        private static void Load(string sceneName, LoadSceneMode mode)
        {
            if (s_Scenes.Count == 0)
            {
                Reset();
            }
            if (mode == LoadSceneMode.Single)
            {
                foreach (var s in s_Scenes.ToArray())
                {
                    Unload(s);
                }
            }
            var data = Add(Path.GetFileNameWithoutExtension(sceneName), sceneName, true);
            if (mode == LoadSceneMode.Single)
            {
                s_Active = data.Handle;
            }
        }

        public static bool UnloadScene(string sceneName)
        {
            var data = s_Scenes.Find(s => s.Name == sceneName || s.Path == sceneName);
            if (data == null)
            {
                return false;
            }
            Unload(data);
            return true;
        }

        public static bool UnloadScene(Scene scene)
        {
            var data = Data(scene.m_Handle);
            if (data == null)
            {
                return false;
            }
            Unload(data);
            return true;
        }

        // Completes on the next frame; null if no such scene is loaded (as in Unity).
        public static AsyncOperation UnloadSceneAsync(string sceneName)
        {
            var data = s_Scenes.Find(s => s.Name == sceneName || s.Path == sceneName);
            return data == null ? null : UnloadAsync(data);
        }

        public static AsyncOperation UnloadSceneAsync(Scene scene)
        {
            var data = Data(scene.m_Handle);
            return data == null ? null : UnloadAsync(data);
        }

        private static AsyncOperation UnloadAsync(SceneData data)
        {
            var op = new AsyncOperation();
            EngineLoop.Post(() =>
            {
                Unload(data);
                op.Complete();
            });
            return op;
        }

        private static void Unload(SceneData data)
        {
            if (!s_Scenes.Remove(data))
            {
                return;
            }
            data.Loaded = false;
            foreach (var root in EngineLoop.Roots())
            {
                if (root.m_SceneHandle == data.Handle)
                {
                    Object.DestroyNow(root);
                }
            }
            if (s_Active == data.Handle)
            {
                // Unloading the last scene is allowed here and leaves a new "Main" scene, unlike
                // Unity, which does not unload the last loaded scene.
                s_Active = s_Scenes.Count > 0 ? s_Scenes[0].Handle : Add("Main", "Main", false).Handle;
            }
        }
    }
}
