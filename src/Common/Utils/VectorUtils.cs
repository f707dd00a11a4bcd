/*
 * Path math for moving objects: parabolic arcs between two points and quadratic or cubic Bezier
 * curves, each evaluated at a parameter t, plus sampling of a quadratic curve into an array.
 */
using UnityEngine;

namespace Hotfix.Common.Utils
{
    public static class VectorUtils
    {
        public static Vector3 Parabola(Vector3 start, Vector3 end, float height, float t)
        {
            float Func(float x)
            {
                // 4h(x - x²) is 0 at x = 0 and x = 1 and peaks at height when x = 0.5; adding it
                // to the straight-line y makes the arc rise height above the chord's midpoint.
                return 4 * (-height * x * x + height * x);
            }

            var mid = Vector3.Lerp(start, end, t);
            return new Vector3(mid.x, Func(t) + Mathf.Lerp(start.y, end.y, t), mid.z);
        }
        
        public static Vector2 Parabola(Vector2 start, Vector2 end, float height, float t)
        {
            float Func(float x)
            {
                return 4 * (-height * x * x + height * x);
            }

            var mid = Vector2.Lerp(start, end, t);
            return new Vector2(mid.x, Func(t) + Mathf.Lerp(start.y, end.y, t));
        }

        public static Vector3[] Bezier2Path(Vector3 startPos, Vector3 controlPos, Vector3 endPos, int pointCount)
        {
            Vector3[] path = new Vector3[pointCount];
            // Samples start at t = 1/pointCount, so the start point is omitted and the last entry
            // equals endPos; pointCount 4 gives t = 0.25, 0.5, 0.75 and 1.
            for (int i = 1; i <= pointCount; i++)
            {
                float t = i / (float)pointCount;
                path[i - 1] = Bezier2(startPos, controlPos, endPos, t);
            }

            return path;
        }

        public static Vector3 Bezier2(Vector3 startPos, Vector3 controlPos, Vector3 endPos, float t)
        {
            return (1 - t) * (1 - t) * startPos +
                   2 * t * (1 - t) * controlPos +
                   t * t * endPos;
        }

        public static Vector3 Bezier3(Vector3 startPos, Vector3 controlPos1, Vector3 controlPos2, Vector3 endPos,float t)
        {
            var it = 1 - t;
            return it * it * it * startPos +
                   3 * t * it * it * controlPos1 +
                   3 * t * t * it * controlPos2 +
                   t * t * t * endPos;
        }
    }
}
