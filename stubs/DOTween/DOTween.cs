// Replacement for DOTween: the static entry points (DOTween.To, DOTween.Sequence, DOTween.Kill,
// DOVirtual.DelayedCall) and the getter/setter delegates of DG.Tweening.Core.
using System;
using DG.Tweening.Core;

namespace DG.Tweening.Core
{
    public delegate T DOGetter<out T>();

    public delegate void DOSetter<in T>(T pNewValue);
}

namespace DG.Tweening
{
    public static class DOTween
    {
        public static Tweener To(DOGetter<float> getter, DOSetter<float> setter, float endValue, float duration)
        {
            return new Tweener(null, duration, relative =>
            {
                var start = getter();
                var end = relative ? start + endValue : endValue;
                return t => setter(start + (end - start) * t);
            });
        }

        public static Tweener To(DOGetter<int> getter, DOSetter<int> setter, int endValue, float duration)
        {
            return new Tweener(null, duration, relative =>
            {
                var start = getter();
                var end = relative ? start + endValue : endValue;
                return t => setter((int)Math.Round(start + (end - start) * (double)t));
            });
        }

        public static Tweener To(DOGetter<long> getter, DOSetter<long> setter, long endValue, float duration)
        {
            return new Tweener(null, duration, relative =>
            {
                var start = getter();
                var end = relative ? start + endValue : endValue;
                return t => setter((long)Math.Round(start + (end - start) * (double)t));
            });
        }

        public static Sequence Sequence()
        {
            return new Sequence();
        }

        /// <summary>Kills the tweens on this target; returns how many.</summary>
        public static int Kill(object targetOrId, bool complete = false)
        {
            var tweens = TweenManager.ByTarget(targetOrId);
            foreach (var tween in tweens)
            {
                tween.Kill(complete);
            }
            return tweens.Count;
        }
    }

    public static class DOVirtual
    {
        /// <summary>
        /// Unlike DOTween's DelayedCall, this takes no ignoreTimeScale argument.
        /// </summary>
        public static Tween DelayedCall(float delay, TweenCallback callback)
        {
            var tween = new Tweener(null, delay, relative => null);
            tween.Ease = Ease.Linear;
            tween.onComplete = callback;
            return tween;
        }
    }
}
