// Replacement for DOTween: tweens and sequences that change their target's value frame by frame from
// the engine stand-in's loop (EngineLoop.OnFrame) and call their callbacks. A root tween is killed
// when it completes, or when its target object is destroyed; a fresh start of the loop (EngineLoop.Init)
// drops the tweens of the run before.
using System;
using System.Collections.Generic;
using UnityEngine;

namespace DG.Tweening
{
    public delegate void TweenCallback();

    public enum Ease
    {
        Linear,
        OutQuad,
        InCubic,
        InQuint,
        OutBack
    }

    public enum LoopType
    {
        Restart,
        Yoyo
    }

    public abstract class Tween
    {
        public float timeScale = 1f;
        public TweenCallback onComplete;
        public TweenCallback onKill;

        internal object Target;
        internal float Delay;
        internal int Loops = 1;
        internal LoopType LoopType;
        internal Ease Ease = Ease.OutQuad;
        internal bool IsRelative;
        internal Sequence Parent;
        internal bool Killed;
        internal bool Completed;
        internal bool Paused;
        internal bool SmoothRewinding;
        private bool _started;
        private float _time;

        /// <summary>One loop, without the delay.</summary>
        internal abstract float Duration { get; }

        internal float FullDuration => Loops < 0 ? float.PositiveInfinity : Delay + Duration * Loops;

        /// <summary>Called once when the tween leaves its delay (start values are read here).</summary>
        protected virtual void OnStart()
        {
        }

        /// <summary>Shows the state at this time inside one loop (0..Duration).</summary>
        protected abstract void Render(float loopTime);

        internal void Update(float deltaTime)
        {
            if (Paused || Killed)
            {
                return;
            }
            // Only this tween's own timeScale applies here; DOTween also multiplies by its global
            // DOTween.timeScale.
            deltaTime *= timeScale;
            if (!SmoothRewinding)
            {
                Goto(_time + deltaTime);
                return;
            }
            _time = Math.Max(Delay, _time - deltaTime);
            RenderAt(_time - Delay, false);
            if (_time <= Delay)
            {
                SmoothRewinding = false;
                Paused = true;
            }
        }

        /// <summary>Moves to this time (delay included); completing fires onComplete and kills a root tween.</summary>
        internal void Goto(float time)
        {
            if (Killed || Completed)
            {
                return;
            }
            _time = time;
            if (time < Delay)
            {
                return;
            }
            if (!_started)
            {
                _started = true;
                OnStart();
            }
            var done = Loops >= 0 && time >= FullDuration;
            RenderAt(time - Delay, done);
            if (!done)
            {
                return;
            }
            Completed = true;
            onComplete?.Invoke();
            // A root tween is always killed once it completes here; DOTween keeps a completed
            // tween alive when SetAutoKill(false) was used on it.
            if (Parent == null)
            {
                Kill(false);
            }
        }

        private void RenderAt(float position, bool done)
        {
            if (!_started)
            {
                return;
            }
            int loop;
            float fraction;
            if (done || Duration <= 0f)
            {
                loop = Math.Max(Loops, 1) - 1;
                fraction = 1f;
            }
            else
            {
                loop = (int)(position / Duration);
                fraction = (position - loop * Duration) / Duration;
            }
            var forward = LoopType != LoopType.Yoyo || loop % 2 == 0;
            Render((forward ? fraction : 1f - fraction) * Duration);
        }

        /// <summary>Back to the start values, paused.</summary>
        internal void Rewind()
        {
            _time = 0f;
            Completed = false;
            SmoothRewinding = false;
            Paused = true;
            RenderAt(0f, false);
        }

        internal void Kill(bool complete)
        {
            if (Killed)
            {
                return;
            }
            if (complete && Loops >= 0)
            {
                Goto(FullDuration);
            }
            if (Killed)
            {
                return;
            }
            Killed = true;
            OnKilled();
            onKill?.Invoke();
        }

        protected virtual void OnKilled()
        {
        }

        internal static float Evaluate(Ease ease, float t)
        {
            switch (ease)
            {
                case Ease.Linear:
                    return t;
                case Ease.InCubic:
                    return t * t * t;
                case Ease.InQuint:
                    return t * t * t * t * t;
                case Ease.OutBack:
                    const float s = 1.70158f;
                    t -= 1f;
                    return t * t * ((s + 1f) * t + s) + 1f;
                default:
                    return -t * (t - 2f);
            }
        }
    }

    /// <summary>A tween of one value: its setter gets the eased progress (0..1, OutBack overshoots).</summary>
    public class Tweener : Tween
    {
        private readonly float _duration;
        private readonly Func<bool, Action<float>> _startup;
        private Action<float> _apply;

        /// <param name="startup">Reads the start value (end relative to it if asked) and returns the setter.</param>
        internal Tweener(object target, float duration, Func<bool, Action<float>> startup)
        {
            Target = target;
            _duration = duration;
            _startup = startup;
            TweenManager.Add(this);
        }

        internal override float Duration => _duration;

        protected override void OnStart()
        {
            _apply = _startup(IsRelative);
        }

        protected override void Render(float loopTime)
        {
            _apply?.Invoke(Evaluate(Ease, _duration > 0f ? loopTime / _duration : 1f));
        }
    }

    public class Sequence : Tween
    {
        private readonly List<KeyValuePair<float, Tween>> _children = new List<KeyValuePair<float, Tween>>();
        private float _duration;

        internal Sequence()
        {
            TweenManager.Add(this);
        }

        internal override float Duration => _duration;

        internal void Add(Tween tween)
        {
            tween.Parent = this;
            _children.Add(new KeyValuePair<float, Tween>(_duration, tween));
            _duration += tween.FullDuration;
        }

        protected override void Render(float loopTime)
        {
            foreach (var child in _children)
            {
                if (loopTime >= child.Key)
                {
                    child.Value.Goto(loopTime - child.Key);
                }
            }
        }

        protected override void OnKilled()
        {
            foreach (var child in _children)
            {
                child.Value.Kill(false);
            }
        }
    }

    internal static class TweenManager
    {
        private static readonly List<Tween> Active = new List<Tween>();
        private static readonly List<Tween> Added = new List<Tween>();
        private static bool _hooked;
        private static int _lastFrame;

        public static void Add(Tween tween)
        {
            DropIfRestarted();
            Added.Add(tween);
            if (!_hooked)
            {
                _hooked = true;
                EngineLoop.OnFrame += Update;
            }
        }

        /// <summary>Live root tweens on this target.</summary>
        public static List<Tween> ByTarget(object target)
        {
            var found = new List<Tween>();
            foreach (var list in new[] { Active, Added })
            {
                foreach (var tween in list)
                {
                    if (!tween.Killed && tween.Parent == null && target != null && target.Equals(tween.Target))
                    {
                        found.Add(tween);
                    }
                }
            }
            return found;
        }

        private static void DropIfRestarted()
        {
            if (Time.frameCount < _lastFrame)
            {
                Active.Clear();
                Added.Clear();
            }
            _lastFrame = Time.frameCount;
        }

        private static void Update()
        {
            DropIfRestarted();
            Active.AddRange(Added);
            Added.Clear();
            var deltaTime = Time.deltaTime;
            foreach (var tween in Active)
            {
                if (tween.Killed || tween.Parent != null)
                {
                    continue;
                }
                try
                {
                    if (tween.Target is UnityEngine.Object target && target == null)
                    {
                        tween.Kill(false);
                        continue;
                    }
                    tween.Update(deltaTime);
                }
                catch (Exception e)
                {
                    Debug.LogException(e);
                    tween.Kill(false);
                }
            }
            Active.RemoveAll(t => t.Killed || t.Parent != null);
        }
    }
}
