// Stand-in for Unity's built-in components: Camera (screen point == world point), Animation/AnimationState/Animator
// (a played clip counts as playing for its length in loop time), AudioSource, Renderer/SpriteRenderer,
// CanvasGroup, 2D colliders, and AsyncOperation. Nothing is drawn or heard.
using System;
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
    // Screen space is world space here: WorldToScreenPoint and ScreenToWorldPoint give the point back, so every
    // conversion is consistent both ways whatever camera is used.
    public sealed class Camera : Behaviour
    {
        public bool orthographic { get; set; }
        public float orthographicSize { get; set; } = 5f;

        public Vector3 WorldToScreenPoint(Vector3 position) => position;
        public Vector3 ScreenToWorldPoint(Vector3 position) => position;
        public Vector3 ViewportToScreenPoint(Vector3 position) => new Vector3(position.x * Screen.width, position.y * Screen.height, position.z);
    }

    public sealed class AnimationState
    {
        internal bool m_Playing;
        private float m_StartTime;
        private float m_Speed = 1f;

        internal AnimationState(AnimationClip clip)
        {
            this.clip = clip;
        }

        public AnimationClip clip { get; }
        public string name => clip.name;
        public float length => clip.length;
        public bool enabled { get; set; } = true;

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

        private AnimationState State(string name)
        {
            if (string.IsNullOrEmpty(name))
            {
                return null;
            }
            // An unknown name makes a new blank state here. In Unity the indexer gives null for a
            // name with no clip, and Play returns false.
            if (!m_States.TryGetValue(name, out var s))
            {
                s = new AnimationState(new AnimationClip { name = name });
                m_States[name] = s;
            }
            return s;
        }

        private void AddClip(AnimationClip c, string newName)
        {
            m_States[newName] = new AnimationState(c);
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

        /// <summary>
        /// This switches at once. Unity's CrossFade blends to the clip over a fade length.
        /// </summary>
        public void CrossFade(string animation) => Play(animation);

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

        /// <summary>
        /// This does nothing here. Unity's Sample applies the current animation state to the
        /// object.
        /// </summary>
        public void Sample()
        {
        }

        public IEnumerator GetEnumerator() => new List<AnimationState>(m_States.Values).GetEnumerator();
    }

    // Play only records the state's name and start; no state machine runs.
    public sealed class Animator : Behaviour
    {
        private string m_State;
        private float m_StartTime;

        public void Play(string stateName, int layer, float normalizedTime)
        {
            m_State = stateName;
            m_StartTime = Time.time - normalizedTime;
        }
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
        public bool mute { get; set; }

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
    }

    public class Renderer : Component
    {
        public bool enabled { get; set; } = true;
        public string sortingLayerName { get; set; } = "Default";
        public Material material { get; set; }

        public Material sharedMaterial
        {
            // This is the same object as material here. In Unity, reading material gives a
            // per-renderer copy, while sharedMaterial is the shared asset.
            get { return material; }
            set { material = value; }
        }
    }

    public sealed class SpriteRenderer : Renderer
    {
        public Sprite sprite { get; set; }
        public Color color { get; set; } = Color.white;
    }

    public sealed class CanvasGroup : Behaviour
    {
        public float alpha { get; set; } = 1f;
        public bool interactable { get; set; } = true;
        public bool ignoreParentGroups { get; set; }
    }

    public class Collider2D : Behaviour
    {
    }

    public sealed class BoxCollider2D : Collider2D
    {
    }

    public sealed class PolygonCollider2D : Collider2D
    {
    }

    // An asynchronous engine operation; completed (and its completed event raised) by whoever runs it.
    public class AsyncOperation
    {
        private Action<AsyncOperation> m_Completed;

        public bool isDone { get; private set; }
        public float progress { get; protected set; }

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
