// Stand-in for Unity's built-in components: Camera (screen point == world point), Animation/AnimationState/Animator
// (a played clip counts as playing for its length in loop time), AudioSource, Renderer/SpriteRenderer, Canvas,
// CanvasGroup, 2D colliders, and AsyncOperation. Nothing is drawn or heard.
using System;
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
    public enum CameraClearFlags
    {
        Skybox = 1,
        Color = 2,
        SolidColor = 2,
        Depth = 3,
        Nothing = 4,
    }

    // Screen space is world space here: WorldToScreenPoint and ScreenToWorldPoint give the point back, so every
    // conversion is consistent both ways whatever camera is used.
    public sealed class Camera : Behaviour
    {
        public float orthographicSize { get; set; } = 5f;
        public bool orthographic { get; set; } = true;
        public float fieldOfView { get; set; } = 60f;
        public float depth { get; set; }
        public int cullingMask { get; set; } = -1;
        public float nearClipPlane { get; set; } = 0.3f;
        public float farClipPlane { get; set; } = 1000f;
        public Color backgroundColor { get; set; }
        public CameraClearFlags clearFlags { get; set; }
        public float aspect => (float)Screen.width / Screen.height;
        public int pixelWidth => Screen.width;
        public int pixelHeight => Screen.height;

        public static Camera main
        {
            get
            {
                foreach (var root in EngineLoop.Roots())
                {
                    foreach (var cam in root.GetComponentsInChildren<Camera>())
                    {
                        if (cam.enabled && cam.gameObject.CompareTag("MainCamera"))
                        {
                            return cam;
                        }
                    }
                }
                return null;
            }
        }

        public Vector3 WorldToScreenPoint(Vector3 position) => position;
        public Vector3 ScreenToWorldPoint(Vector3 position) => position;
        public Vector3 WorldToViewportPoint(Vector3 position) => ScreenToViewportPoint(position);
        public Vector3 ViewportToWorldPoint(Vector3 position) => ViewportToScreenPoint(position);
        public Vector3 ViewportToScreenPoint(Vector3 position) => new Vector3(position.x * Screen.width, position.y * Screen.height, position.z);
        public Vector3 ScreenToViewportPoint(Vector3 position) => new Vector3(position.x / Screen.width, position.y / Screen.height, position.z);
    }

    public sealed class AnimationState
    {
        private readonly Animation m_Owner;
        internal bool m_Playing;
        private float m_StartTime;
        private float m_Speed = 1f;

        internal AnimationState(Animation owner, AnimationClip clip)
        {
            m_Owner = owner;
            this.clip = clip;
        }

        public AnimationClip clip { get; }
        public string name => clip.name;
        public float length => clip.length;
        public bool enabled { get; set; } = true;
        public float weight { get; set; } = 1f;
        public WrapMode wrapMode { get; set; }

        public float speed
        {
            get { return m_Speed; }
            set
            {
                float t = time;
                m_Speed = value;
                time = t;
            }
        }

        public float time
        {
            get { return (Time.time - m_StartTime) * m_Speed; }
            set { m_StartTime = Time.time - (m_Speed == 0f ? 0f : value / m_Speed); }
        }

        public float normalizedTime
        {
            get { return length > 0f ? time / length : 1f; }
            set { time = value * length; }
        }

        internal bool IsPlaying
        {
            get
            {
                if (!m_Playing || !enabled)
                {
                    return false;
                }
                var mode = wrapMode != WrapMode.Default ? wrapMode : (m_Owner.wrapMode != WrapMode.Default ? m_Owner.wrapMode : clip.wrapMode);
                if (mode == WrapMode.Loop || mode == WrapMode.PingPong || mode == WrapMode.ClampForever)
                {
                    return true;
                }
                return m_Speed >= 0f ? time < length : time > 0f;
            }
        }

        internal void Start()
        {
            m_Playing = true;
            enabled = true;
            time = m_Speed >= 0f ? 0f : length;
        }
    }

    // Clips are created on demand by name (blank, one second long).
    public sealed class Animation : Behaviour, IEnumerable
    {
        private readonly Dictionary<string, AnimationState> m_States = new Dictionary<string, AnimationState>();
        private AnimationClip m_Clip;

        public WrapMode wrapMode { get; set; }
        public bool playAutomatically { get; set; } = true;

        public AnimationClip clip
        {
            get { return m_Clip; }
            set
            {
                m_Clip = value;
                if (value != null && !m_States.ContainsKey(value.name))
                {
                    AddClip(value, value.name);
                }
            }
        }

        public bool isPlaying
        {
            get
            {
                foreach (var s in m_States.Values)
                {
                    if (s.IsPlaying)
                    {
                        return true;
                    }
                }
                return false;
            }
        }

        public AnimationState this[string name]
        {
            get { return State(name); }
        }

        public int GetClipCount() => m_States.Count;

        private AnimationState State(string name)
        {
            if (string.IsNullOrEmpty(name))
            {
                return null;
            }
            if (!m_States.TryGetValue(name, out var s))
            {
                s = new AnimationState(this, new AnimationClip { name = name });
                m_States[name] = s;
            }
            return s;
        }

        public void AddClip(AnimationClip c, string newName)
        {
            m_States[newName] = new AnimationState(this, c);
        }

        public void RemoveClip(string clipName)
        {
            m_States.Remove(clipName);
        }

        public AnimationClip GetClip(string name) => State(name)?.clip;

        public bool Play()
        {
            return m_Clip != null && Play(m_Clip.name);
        }

        public bool Play(string animation)
        {
            var s = State(animation);
            if (s == null)
            {
                return false;
            }
            foreach (var other in m_States.Values)
            {
                other.m_Playing = false;
            }
            s.Start();
            return true;
        }

        public bool Play(PlayMode mode) => Play();
        public bool Play(string animation, PlayMode mode) => Play(animation);
        public void CrossFade(string animation) => Play(animation);
        public void CrossFade(string animation, float fadeLength) => Play(animation);

        public bool IsPlaying(string name)
        {
            return m_States.TryGetValue(name ?? string.Empty, out var s) && s.IsPlaying;
        }

        public void Stop()
        {
            foreach (var s in m_States.Values)
            {
                s.m_Playing = false;
                s.time = 0f;
            }
        }

        public void Stop(string name)
        {
            if (m_States.TryGetValue(name ?? string.Empty, out var s))
            {
                s.m_Playing = false;
                s.time = 0f;
            }
        }

        public void Rewind()
        {
            foreach (var s in m_States.Values)
            {
                s.time = 0f;
            }
        }

        public void Rewind(string name) => State(name).time = 0f;

        public void Sample()
        {
        }

        public IEnumerator GetEnumerator() => new List<AnimationState>(m_States.Values).GetEnumerator();
    }

    public enum PlayMode
    {
        StopSameLayer = 0,
        StopAll = 4,
    }

    public struct AnimatorStateInfo
    {
        internal int m_Hash;
        internal float m_NormalizedTime;
        internal float m_Length;

        public float normalizedTime => m_NormalizedTime;
        public float length => m_Length;
        public bool IsName(string name) => Animator.StringToHash(name) == m_Hash;
    }

    // Play records the state as started now; a state lasts one second.
    public sealed class Animator : Behaviour
    {
        private int m_StateHash;
        private float m_StartTime;
        private readonly Dictionary<int, float> m_Floats = new Dictionary<int, float>();

        public float speed { get; set; } = 1f;
        public RuntimeAnimatorController runtimeAnimatorController { get; set; }

        public static int StringToHash(string name) => name == null ? 0 : name.GetHashCode();

        public void Play(string stateName) => Play(stateName, -1, 0f);
        public void Play(string stateName, int layer) => Play(stateName, layer, 0f);

        public void Play(string stateName, int layer, float normalizedTime)
        {
            m_StateHash = StringToHash(stateName);
            m_StartTime = Time.time - normalizedTime;
        }

        public void Play(int stateNameHash, int layer = -1, float normalizedTime = 0f)
        {
            m_StateHash = stateNameHash;
            m_StartTime = Time.time - normalizedTime;
        }

        public AnimatorStateInfo GetCurrentAnimatorStateInfo(int layerIndex)
        {
            return new AnimatorStateInfo { m_Hash = m_StateHash, m_Length = 1f, m_NormalizedTime = (Time.time - m_StartTime) * speed };
        }

        public void SetTrigger(string name)
        {
        }

        public void ResetTrigger(string name)
        {
        }

        public void SetBool(string name, bool value) => m_Floats[StringToHash(name)] = value ? 1f : 0f;
        public bool GetBool(string name) => m_Floats.TryGetValue(StringToHash(name), out var v) && v != 0f;
        public void SetInteger(string name, int value) => m_Floats[StringToHash(name)] = value;
        public int GetInteger(string name) => m_Floats.TryGetValue(StringToHash(name), out var v) ? (int)v : 0;
        public void SetFloat(string name, float value) => m_Floats[StringToHash(name)] = value;
        public float GetFloat(string name) => m_Floats.TryGetValue(StringToHash(name), out var v) ? v : 0f;
    }

    // Playing lasts the clip's length (in loop time) unless looped.
    public sealed class AudioSource : Behaviour
    {
        private float m_StartTime;
        private bool m_Playing;
        private float m_PausedAt = -1f;

        public AudioClip clip { get; set; }
        public bool loop { get; set; }
        public float volume { get; set; } = 1f;
        public float pitch { get; set; } = 1f;
        public bool mute { get; set; }
        public bool playOnAwake { get; set; } = true;

        public float time
        {
            get { return m_PausedAt >= 0f ? m_PausedAt : m_Playing ? Time.time - m_StartTime : 0f; }
            set { m_StartTime = Time.time - value; }
        }

        public bool isPlaying
        {
            get { return m_Playing && m_PausedAt < 0f && (loop || clip == null || Time.time - m_StartTime < clip.length); }
        }

        public void Play()
        {
            m_Playing = true;
            m_PausedAt = -1f;
            m_StartTime = Time.time;
        }

        public void Stop()
        {
            m_Playing = false;
            m_PausedAt = -1f;
        }

        public void Pause()
        {
            if (m_Playing && m_PausedAt < 0f)
            {
                m_PausedAt = Time.time - m_StartTime;
            }
        }

        public void UnPause()
        {
            if (m_PausedAt >= 0f)
            {
                m_StartTime = Time.time - m_PausedAt;
                m_PausedAt = -1f;
            }
        }

        public void PlayOneShot(AudioClip oneShot)
        {
        }

        public void PlayOneShot(AudioClip oneShot, float volumeScale)
        {
        }
    }

    public struct Bounds
    {
        public Vector3 center;
        public Vector3 size;

        public Bounds(Vector3 center, Vector3 size)
        {
            this.center = center;
            this.size = size;
        }

        public Vector3 extents => size * 0.5f;
        public Vector3 min => center - extents;
        public Vector3 max => center + extents;
    }

    public class Renderer : Component
    {
        private Material m_Material;
        private Material m_SharedMaterial;

        public bool enabled { get; set; } = true;
        public int sortingOrder { get; set; }
        public string sortingLayerName { get; set; } = "Default";
        public int sortingLayerID { get; set; }
        public bool isVisible => enabled && gameObject.activeInHierarchy;
        public Bounds bounds => new Bounds(transform.position, Vector3.one);

        public Material sharedMaterial
        {
            get { return m_SharedMaterial; }
            set
            {
                m_SharedMaterial = value;
                m_Material = null;
            }
        }

        // The renderer's own copy of the shared material, made on first use.
        public Material material
        {
            get
            {
                if (m_Material == null)
                {
                    m_Material = m_SharedMaterial != null ? new Material(m_SharedMaterial) : new Material();
                }
                return m_Material;
            }
            set
            {
                m_Material = value;
                m_SharedMaterial = value;
            }
        }

        public Material[] sharedMaterials
        {
            get { return m_SharedMaterial != null ? new[] { m_SharedMaterial } : new Material[0]; }
            set { sharedMaterial = value != null && value.Length > 0 ? value[0] : null; }
        }

        public Material[] materials
        {
            get { return new[] { material }; }
            set { material = value != null && value.Length > 0 ? value[0] : null; }
        }
    }

    public enum SpriteDrawMode
    {
        Simple = 0,
        Sliced = 1,
        Tiled = 2,
    }

    public sealed class SpriteRenderer : Renderer
    {
        public Sprite sprite { get; set; }
        public Color color { get; set; } = Color.white;
        public bool flipX { get; set; }
        public bool flipY { get; set; }
        public Vector2 size { get; set; } = Vector2.one;
        public SpriteDrawMode drawMode { get; set; }
    }

    public sealed class MeshRenderer : Renderer
    {
    }

    public enum RenderMode
    {
        ScreenSpaceOverlay = 0,
        ScreenSpaceCamera = 1,
        WorldSpace = 2,
    }

    public sealed class Canvas : Behaviour
    {
        public RenderMode renderMode { get; set; }
        public Camera worldCamera { get; set; }
        public int sortingOrder { get; set; }
        public bool overrideSorting { get; set; }
        public string sortingLayerName { get; set; } = "Default";
        public int sortingLayerID { get; set; }
        public float planeDistance { get; set; } = 100f;
        public float scaleFactor { get; set; } = 1f;
        public bool isRootCanvas => transform.parent == null || transform.parent.GetComponentInParent<Canvas>() == null;
        public Canvas rootCanvas
        {
            get
            {
                var c = this;
                for (var t = transform.parent; t != null; t = t.parent)
                {
                    var p = t.gameObject.GetComponentNoAdd(typeof(Canvas)) as Canvas;
                    if (p != null)
                    {
                        c = p;
                    }
                }
                return c;
            }
        }

        public static void ForceUpdateCanvases()
        {
        }
    }

    public sealed class CanvasGroup : Behaviour
    {
        public float alpha { get; set; } = 1f;
        public bool interactable { get; set; } = true;
        public bool blocksRaycasts { get; set; } = true;
        public bool ignoreParentGroups { get; set; }
    }

    public class Collider2D : Behaviour
    {
        public Vector2 offset { get; set; }
        public bool isTrigger { get; set; }
    }

    public sealed class BoxCollider2D : Collider2D
    {
        public Vector2 size { get; set; } = Vector2.one;
    }

    public sealed class PolygonCollider2D : Collider2D
    {
        public Vector2[] points { get; set; } = new Vector2[0];
    }

    public sealed class CircleCollider2D : Collider2D
    {
        public float radius { get; set; } = 0.5f;
    }

    // An asynchronous engine operation; completed (and its completed event raised) by whoever runs it.
    public class AsyncOperation
    {
        private Action<AsyncOperation> m_Completed;

        public bool isDone { get; private set; }
        public float progress { get; protected set; }
        public bool allowSceneActivation { get; set; } = true;
        public int priority { get; set; }

        // Raised on completion; a handler added after completion is called at once (as in Unity).
        public event Action<AsyncOperation> completed
        {
            add
            {
                if (isDone)
                {
                    value?.Invoke(this);
                }
                else
                {
                    m_Completed += value;
                }
            }
            remove { m_Completed -= value; }
        }

        internal void Complete()
        {
            if (isDone)
            {
                return;
            }
            progress = 1f;
            isDone = true;
            var handlers = m_Completed;
            m_Completed = null;
            handlers?.Invoke(this);
        }
    }
}
