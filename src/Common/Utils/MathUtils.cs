/*
 * Integer helpers that add or subtract in 64-bit arithmetic and clamp the result back into an int
 * range, by default [0, int.MaxValue].
 */
namespace Hotfix.Common.Utils
{
    public static class MathUtils
    {
            /// <summary>
            /// 加法。 并且结果位于[0,2147483647]区间
            /// </summary>
            public static int Plus(this int a, int b)
            {
                // Widening to long keeps the sum from wrapping: int.MaxValue.Plus(1) is 2147483648
                // before clamping, then int.MaxValue; 3.Minus(5) gives -2, clamped to 0.
                return ClampToNonNegativeInteger((long)a + b);
            }

            /// <summary>
            /// 减法。 并且结果位于[0,2147483647]区间
            /// </summary>
            public static int Minus(this int a, int b)
            {
                return ClampToNonNegativeInteger((long)a - b);
            }

            /// <summary>
            /// 已知此运算数值结果为整数。Clamp到[min,max]并返回整型。
            /// </summary>
            public static int ClampToNonNegativeInteger(long a, int min = 0, int max = int.MaxValue)
            {
                if (a > max)
                {
                    a = max;
                }
                if (a < min)
                {
                    a = min;
                }
                return (int)a;
            }
    }
}
