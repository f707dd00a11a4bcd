/*
 * Random-number helpers backed by two sources. Range and RangeContainsBoundary call
 * UnityEngine.Random. RangeDropIndex and RandomIndexInChanceList draw from a private static linear
 * congruential generator whose state _next is set by SetRandSeed and read by GetRandSeed, so those
 * draws repeat for a given seed and ignore Unity's seed. The two test methods seed that generator
 * and write 999,999 values to a file under a Logs folder next to the data path.
 */
using System;
using Random = UnityEngine.Random;
using System.Collections.Generic;
using UnityEngine;

namespace Hotfix.Common.Utils
{
    /// <summary>
    /// 随机数工具，使用这个工具类方便统一随机数的逻辑
    /// </summary>
    public class RandomUtils
    {
        //参考《计算机程序设计艺术》
        private static ulong _next = 100;
        /// <summary>
        /// Modulus applied to each output, keeping every Rand result in [0, int.MaxValue - 1].
        /// </summary>
        private const uint _randomUintMax = 0x7FFFFFFF;

        /// <param name="minValue">>=minValue.</param>
        /// <param name="maxValue"> 小于maxValue</param>
        public static int Range(int minValue, int maxValue)
        {
            // Unity's int overload excludes maxValue, so Range(0, 3) returns 0, 1 or 2.
            return Random.Range(minValue, maxValue);
        }

        /// <summary>
        /// 掉落闭区间内的整型值
        /// </summary>
        /// <param name="minValue">>=minValue.</param>
        /// <param name="maxValue">包括最大值</param>
        /// <returns></returns>
        public static int RangeContainsBoundary(int minValue, int maxValue)
        {
            // Adding 1 turns the exclusive bound inclusive, so RangeContainsBoundary(1, 3) can
            // return 3.
            return Random.Range(minValue, maxValue + 1);
        }

        /// <summary>
        /// 测试随机数
        /// </summary>
        public static void TestRandom(ulong seed)
        {
            SetRandSeed(seed);
            string path = Application.dataPath + "/../Logs/Random.txt";
            int i = 1;

            // Deleting first means each run starts a fresh file even though the writer opens in
            // append mode.
            if (System.IO.File.Exists(path))
            {
                System.IO.File.Delete(path);
            }

            System.IO.StreamWriter file = new System.IO.StreamWriter(path, true, System.Text.Encoding.UTF8);
            for (; i < 1000000; i++)
            {
                var result = Rand();
                file.WriteLine(result.ToString());
            }

            file.Flush();
            file.Close();
        }

        public static void TestRandomBetween(ulong seed, int minValue, int maxValue)
        {
            string path = Application.dataPath + "/../Logs/TestBWRandom.txt";
            int i = 1;

            if (System.IO.File.Exists(path))
            {
                System.IO.File.Delete(path);
            }

            SetRandSeed(seed);
            System.IO.StreamWriter file = new System.IO.StreamWriter(path, true, System.Text.Encoding.UTF8);
            for (; i < 1000000; i++)
            {
                int randomIndex = RangeDropIndex(minValue, maxValue);
                file.WriteLine(randomIndex.ToString());
            }

            file.Flush();
            file.Close();
        }

        /// <summary>
        /// 掉落索引值
        /// </summary>
        /// <param name="minValue">索引起始值</param>
        /// <param name="maxValue">索引结束值 包含</param>
        /// <returns>结果范围在[startIndex, endIndex]之间</returns>
        public static int RangeDropIndex(int minValue, int maxValue)
        {
            //只有一个索引时直接返回起始值
            if(maxValue == minValue)
            {
                return minValue;
            }

            // randomF lies in [0, 1); scaling it by the count of values and adding minValue picks
            // one. For example, min 2 and max 5 give range 4, and randomF 0.6 gives (int)(2 + 2.4)
            // = 4.
            float randomF = (float)Rand() / int.MaxValue;
            int range = maxValue + 1 - minValue;
            return (int)(minValue + randomF * range);
        }
        
        /// <summary>
        /// 随机[0,len)的整数
        /// </summary>
        public static int RandomIndexInChanceList(List<int> rateList)
        {
            // Returns -1 for an empty list or when the weights sum to zero or less, so callers
            // must check for -1 before indexing.
            if(rateList.Count <= 0)
            {
                return -1;
            }

            int totalRate = 0;
            for(int i = 0; i < rateList.Count; i++)
            {
                totalRate += rateList[i];
            }

            if (totalRate <= 0)
            {
                return -1;
            }

            // Draws in [0, totalRate - 1] inclusive and picks the first nonzero weight whose running
            // sum exceeds the draw. Weights [1, 3] give index 0 for 0 and index 1 for 1–3. Zero
            // weights are never chosen.
            int rate = RangeDropIndex(0, totalRate - 1);
            int cur = 0;
            int result = -1;
            for(int i = 0; i < rateList.Count; i++)
            {
                if(rateList[i] == 0)
                {
                    continue;
                }

                cur += rateList[i];
                if(rate < cur)
                {
                    result = i;
                    break;
                }
            }

            return result;
        }

        /// <summary>
        /// 随机数公式
        /// </summary>
        /// <returns></returns>
        private static uint Rand()
        {
            // Each call increments the state, applies a multiply-add that wraps in 64 bits, drops
            // the low 16 bits and reduces modulo _randomUintMax; the order of these steps fixes
            // the sequence for a given seed.
            _next++;
            _next = (ulong)_next * 1103515245 + 12345;
            return (uint)((ulong)_next / 65536) % _randomUintMax;
        }

        public static void SetRandSeed(ulong seed)
        {
            _next = seed;
        }

        /// <summary>
        /// Returns the live state, so saving it and later passing it to SetRandSeed resumes the
        /// same sequence.
        /// </summary>
        public static ulong GetRandSeed()
        {
            return _next;
        }
    }
}
