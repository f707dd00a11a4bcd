// Replacement for DOTween: shortcut tweens on the engine stand-in's Transform, RectTransform and UI
// components, and the per-target control (DOKill, DORewind, DOSmoothRewind).
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace DG.Tweening
{
    /// <summary>
    /// DOTween also has CubicBezier.
    /// </summary>
    public enum PathType
    {
        Linear,
        CatmullRom
    }

    /// <summary>
    /// DOTween also has Ignore, TopDown2D and Sidescroller2D. Here DOLocalPath accepts a mode but
    /// never reads it, while DOTween uses it to orient the target.
    /// </summary>
    public enum PathMode
    {
        Full3D
    }

    public static class ShortcutExtensions
    {
        /// <summary>
        /// DOTween's DOMove and DOLocalMove also take a snapping flag; these have none.
        /// </summary>
        public static Tweener DOMove(this Transform target, Vector3 endValue, float duration)
        {
            return Vector3Tween(target, duration, () => target.position, v => target.position = v, endValue);
        }

        public static Tweener DOLocalMove(this Transform target, Vector3 endValue, float duration)
        {
            return Vector3Tween(target, duration, () => target.localPosition, v => target.localPosition = v, endValue);
        }

        public static Tweener DOScale(this Transform target, Vector3 endValue, float duration)
        {
            return Vector3Tween(target, duration, () => target.localScale, v => target.localScale = v, endValue);
        }

        /// <summary>Moves from the current local position through the waypoints at a constant speed.</summary>
        public static Tweener DOLocalPath(this Transform target, Vector3[] path, float duration,
            PathType pathType = PathType.Linear, PathMode pathMode = PathMode.Full3D, int resolution = 10)
        {
            return new Tweener(target, duration, relative =>
            {
                var points = new List<Vector3> { target.localPosition };
                points.AddRange(path);
                var line = pathType == PathType.CatmullRom ? CatmullRom(points, Math.Max(resolution, 1)) : points;
                return t => target.localPosition = PointAlong(line, t);
            });
        }

        public static Tweener DOAnchorPos(this RectTransform target, Vector2 endValue, float duration)
        {
            return new Tweener(target, duration, relative =>
            {
                var start = target.anchoredPosition;
                var end = relative ? new Vector2(start.x + endValue.x, start.y + endValue.y) : endValue;
                return t => target.anchoredPosition =
                    new Vector2(start.x + (end.x - start.x) * t, start.y + (end.y - start.y) * t);
            });
        }

        public static Tweener DOFade(this Graphic target, float endValue, float duration)
        {
            return new Tweener(target, duration, relative =>
            {
                var start = target.color.a;
                var end = relative ? start + endValue : endValue;
                return t =>
                {
                    var color = target.color;
                    color.a = start + (end - start) * t;
                    target.color = color;
                };
            });
        }

        public static Tweener DOColor(this Graphic target, Color endValue, float duration)
        {
            return new Tweener(target, duration, relative =>
            {
                var a = target.color;
                var b = endValue;
                return t => target.color = new Color(a.r + (b.r - a.r) * t, a.g + (b.g - a.g) * t,
                    a.b + (b.b - a.b) * t, a.a + (b.a - a.a) * t);
            });
        }

        /// <summary>Types the new text over the old one, character by character.</summary>
        public static Tweener DOText(this Text target, string endValue, float duration)
        {
            return new Tweener(target, duration, relative =>
            {
                var start = target.text ?? string.Empty;
                endValue ??= string.Empty;
                return t =>
                {
                    var count = (int)Math.Round(endValue.Length * Math.Clamp(t, 0f, 1f));
                    target.text = endValue.Substring(0, count) + (start.Length > count ? start.Substring(count) : string.Empty);
                };
            });
        }

        public static Tweener DOVerticalNormalizedPos(this ScrollRect target, float endValue, float duration)
        {
            return new Tweener(target, duration, relative =>
            {
                var start = target.verticalNormalizedPosition;
                var end = relative ? start + endValue : endValue;
                return t => target.verticalNormalizedPosition = start + (end - start) * t;
            });
        }

        /// <summary>Kills the tweens on this target; returns how many.</summary>
        public static int DOKill(this Component target, bool complete = false)
        {
            return DOTween.Kill(target, complete);
        }

        /// <summary>Puts the tweens on this target back to their start values, paused.</summary>
        public static int DORewind(this Component target)
        {
            var tweens = TweenManager.ByTarget(target);
            foreach (var tween in tweens)
            {
                tween.Rewind();
            }
            return tweens.Count;
        }

        /// <summary>Plays the tweens on this target backwards to their start, then pauses them.</summary>
        public static int DOSmoothRewind(this Component target)
        {
            var tweens = TweenManager.ByTarget(target);
            foreach (var tween in tweens)
            {
                tween.Paused = false;
                tween.SmoothRewinding = true;
            }
            return tweens.Count;
        }

        private static Tweener Vector3Tween(Component target, float duration, Func<Vector3> getter,
            Action<Vector3> setter, Vector3 endValue)
        {
            return new Tweener(target, duration, relative =>
            {
                var start = getter();
                var end = relative ? Add(start, endValue) : endValue;
                return t => setter(Lerp(start, end, t));
            });
        }

        private static Vector3 Add(Vector3 a, Vector3 b)
        {
            return new Vector3(a.x + b.x, a.y + b.y, a.z + b.z);
        }

        private static Vector3 Lerp(Vector3 a, Vector3 b, float t)
        {
            return new Vector3(a.x + (b.x - a.x) * t, a.y + (b.y - a.y) * t, a.z + (b.z - a.z) * t);
        }

        private static float Distance(Vector3 a, Vector3 b)
        {
            float x = b.x - a.x, y = b.y - a.y, z = b.z - a.z;
            return (float)Math.Sqrt(x * x + y * y + z * z);
        }

        /// <summary>The point at this fraction of the polyline's length.</summary>
        private static Vector3 PointAlong(List<Vector3> line, float t)
        {
            var total = 0f;
            for (var i = 1; i < line.Count; i++)
            {
                total += Distance(line[i - 1], line[i]);
            }
            var left = total * Math.Clamp(t, 0f, 1f);
            for (var i = 1; i < line.Count; i++)
            {
                var segment = Distance(line[i - 1], line[i]);
                if (left <= segment && segment > 0f)
                {
                    return Lerp(line[i - 1], line[i], left / segment);
                }
                left -= segment;
            }
            return line[line.Count - 1];
        }

        /// <summary>A Catmull-Rom spline through the points, as a polyline of resolution pieces per segment.</summary>
        private static List<Vector3> CatmullRom(List<Vector3> points, int resolution)
        {
            var line = new List<Vector3> { points[0] };
            for (var i = 0; i < points.Count - 1; i++)
            {
                var p0 = points[Math.Max(i - 1, 0)];
                var p1 = points[i];
                var p2 = points[i + 1];
                var p3 = points[Math.Min(i + 2, points.Count - 1)];
                for (var step = 1; step <= resolution; step++)
                {
                    var u = (float)step / resolution;
                    line.Add(new Vector3(Spline(p0.x, p1.x, p2.x, p3.x, u), Spline(p0.y, p1.y, p2.y, p3.y, u),
                        Spline(p0.z, p1.z, p2.z, p3.z, u)));
                }
            }
            return line;
        }

        private static float Spline(float p0, float p1, float p2, float p3, float u)
        {
            return 0.5f * (2f * p1 + (p2 - p0) * u + (2f * p0 - 5f * p1 + 4f * p2 - p3) * u * u +
                           (3f * p1 - p0 - 3f * p2 + p3) * u * u * u);
        }
    }
}
