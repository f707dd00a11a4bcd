// Stand-in for the Spine runtime (namespace Spine): skeleton data, colour and an animation state whose
// animations "play" for a fixed short time and then fire Complete (every loop for looping ones).
// Nothing is drawn.
using System.Collections.Generic;
using UnityEngine;

namespace Spine
{
    /// <summary>
    /// Holds skeleton data, colour and one entry per track, and draws nothing; SkeletonAnimation
    /// feeds frame time to AnimationState. Every animation lasts a fixed 0.5 seconds, unlike Spine,
    /// which reads durations from loaded skeleton data.
    /// </summary>
    public class ExposedList<T>
    {
        public T[] Items = new T[0];
        public int Count;

        internal void Add(T item)
        {
            if (Count == Items.Length)
            {
                System.Array.Resize(ref Items, System.Math.Max(4, Count * 2));
            }
            Items[Count++] = item;
        }
    }

    public class Animation
    {
        public Animation(string name, float duration)
        {
            Name = name;
            Duration = duration;
        }

        public string Name { get; }
        public float Duration { get; }
    }

    public class SkeletonData
    {
        /// <summary>How long every stand-in animation plays, in seconds.</summary>
        internal const float AnimationDuration = 0.5f;

        public ExposedList<Animation> Animations { get; } = new ExposedList<Animation>();

        /// <summary>Finds the animation; a name not seen before is added as a blank one.</summary>
        internal Animation FindOrAddAnimation(string name)
        {
            for (var i = 0; i < Animations.Count; i++)
            {
                if (Animations.Items[i].Name == name)
                {
                    return Animations.Items[i];
                }
            }
            var animation = new Animation(name, AnimationDuration);
            Animations.Add(animation);
            return animation;
        }
    }

    public class Skeleton
    {
        public float R = 1f, G = 1f, B = 1f, A = 1f;

        public Skeleton(SkeletonData data)
        {
            Data = data;
        }

        public SkeletonData Data { get; }

        public void SetColor(Color color)
        {
            R = color.r;
            G = color.g;
            B = color.b;
            A = color.a;
        }
    }

    public class TrackEntry
    {
        internal float TrackTime;

        internal TrackEntry(Animation animation, bool loop)
        {
            Animation = animation;
            Loop = loop;
        }

        public Animation Animation { get; }
        public bool Loop { get; }
    }

    public class AnimationState
    {
        public delegate void TrackEntryDelegate(TrackEntry trackEntry);

        private readonly SkeletonData _data;
        private readonly Dictionary<int, TrackEntry> _tracks = new Dictionary<int, TrackEntry>();

        public AnimationState(SkeletonData data)
        {
            _data = data;
        }

        public event TrackEntryDelegate Complete;

        public TrackEntry SetAnimation(int trackIndex, string animationName, bool loop)
        {
            // A name not found is added as a blank animation in this stub, unlike Spine, which
            // throws ArgumentException.
            var entry = new TrackEntry(_data.FindOrAddAnimation(animationName), loop);
            _tracks[trackIndex] = entry;
            return entry;
        }

        /// <summary>Advances every track; a track that reaches its end fires Complete.</summary>
        public void Update(float delta)
        {
            foreach (var pair in new List<KeyValuePair<int, TrackEntry>>(_tracks))
            {
                var entry = pair.Value;
                var duration = entry.Animation.Duration;
                var before = entry.TrackTime;
                entry.TrackTime += delta;
                var ended = entry.Loop
                    ? (int)(entry.TrackTime / duration) > (int)(before / duration)
                    : before < duration && entry.TrackTime >= duration;
                if (ended)
                {
                    Complete?.Invoke(entry);
                }
            }
        }
    }
}
