/*
 * Integer and float helpers over UnityEngine.Mathf and UnityEngine.Random. They cover clamping,
 * table lookup, percentage scaling, random picks, weighted choice, and the tiered attribute
 * scoring that General's scores add up. Every random result comes from Unity's global generator,
 * so all callers share its seed and sequence.
 */
using UnityEngine;
using System.Collections;
using System.Linq;

namespace Game
{
    /// <summary>
    /// 游戏数学计算方法
    /// </summary>
    public static class GameMath
    {
        /// <summary>
        /// 最大值
        /// </summary>
        const int INFINITE = 99999;

        /// <summary>
        /// 求几个数字的最大值
        /// </summary>
        public static int Max(params int[] values)
        {
            return Mathf.Max(values);
        }
        /// <summary>
        /// 求几个数字中的最小值
        /// </summary>
        public static int Min(params int[] values)
        {
            return Mathf.Min(values);
        }
        /// <summary>
        /// 将一个数的值限制在min和max之间，如果小于min，则返回min；如果大于max，则返回max，否则将返回value。
        /// </summary>
        public static int Clamp(int value, int min = 0, int max = INFINITE)
        {
            // With the default arguments, values are floored at 0 and also capped at 99999.
            return Mathf.Clamp(value, min, max);
        }

        public static float Clamp(float value, float min = 0, float max = INFINITE)
        {
            return Mathf.Clamp(value, min, max);
        }

        /// <summary>
        /// 强制类型转换
        /// </summary>
        public static int Int(float value)
        {
            // Truncates toward zero: 2.9 gives 2 and -2.9 gives -2.
            return (int)value;
        }

        /// <summary>
        /// 取绝对值
        /// </summary>
        public static int Abs(int value)
        {
            return Mathf.Abs(value);
        }

        /// <summary>
        /// 减法，返回被减的数
        /// </summary>
        public static int Cut(int original, int reduce, int min = 0)
        {
            // Returns how much was actually taken while keeping original at or above min. Cut(100,
            // 30) gives 30, and Cut(30, 50) also gives 30 because the remainder stops at 0.
            return original - Clamp(original - reduce, min);
        }
        /// <summary>
        /// 查表获取一个值
        /// </summary>
        /// <param name="ranges">数据范围，ranges[0]存放界限数组，ranges[1]存放结果数组，ranges[1]的长度比ranges[0]要多1</param>
        /// <param name="check">检测值</param>
        /// <returns>若check大于所有范围，则返回ranges[1]的最后一个值</returns>
        public static int Lookup(int[][] ranges, int check)
        {
            // Starts from the last result so a check above every bound falls through to it. With
            // bounds {10, 20} and results {1, 2, 3}, check 5 gives 1, 15 gives 2 and 25 gives 3.
            // Bounds must be ascending for the first match to be the right band.
            int result = ranges[1].LastOrDefault();
            for (int i = 0; i < ranges[0].Length; i ++ )
            {
                if (check <= ranges[0][i])
                {
                    result = ranges[1][i];
                    break;
                }
            }
            return result;
        }
        /// <summary>
        /// 根据百分比系数计算一个值
        /// </summary>
        public static int UpdateByPercent(int v, int rate)
        {
            // Rates below -100 act as -100, so a positive v never drops below 0, and Clamp's
            // default also caps the rate at 99999. Integer division rounds the change toward zero:
            // v 50 with rate 15 gives 50 + 750 / 100 = 57.
            int r = Clamp(rate, -100);                                 //系数 (-100, +Infi)
            return v + (v * r) / 100;
        }    
        /// <summary>
        /// 在指定列表中随机提取其中的一个项目
        /// </summary>
        public static T RandomItem<T>(this System.Collections.Generic.IEnumerable<T> list)
        {
            // Count and ToArray each enumerate the sequence, so a lazy query runs twice when it
            // has more than one item.
            int length = list.Count();
            if (length == 0)
                return default(T);
            if (length == 1)
                return list.First();
            // Unity's integer Range excludes its upper bound, so the index stays within 0 to
            // length - 1.
            return list.ToArray()[UnityEngine.Random.Range(0, length)];
        }

        public static T[] RandomItems<T>(this System.Collections.Generic.IEnumerable<T> list, int count)
        {
            // Picks come from a copy, so the caller's sequence is unchanged. Removing each pick
            // prevents repeats, and asking for more items than exist returns all of them in random
            // order.
            System.Collections.Generic.List<T> pool = list.ToList();
            System.Collections.Generic.List<T> picked = new System.Collections.Generic.List<T>();
            for (int i = 0; i < count; i++)
            {
                if (pool.Count == 0)
                    break;
                T item = GameMath.RandomItem<T>(pool);
                picked.Add(item);
                // List.Remove deletes the first equal element, so each equal duplicate can still
                // be picked once.
                pool.Remove(item);
            }
            return picked.ToArray();
        }

        /// <summary>
        /// 随机获得[min, max]里的一个数
        /// </summary>
        public static int Rand(int min, int max)
        {
            // Unity's integer Range excludes its upper end, so max + 1 makes max reachable.
            // Rand(1, 3) returns 1, 2 or 3; reversed arguments are not swapped: Rand(3, 1) always returns 2.
            return UnityEngine.Random.Range(Mathf.Min(min, max + 1), Mathf.Max(min, max + 1));
        }

        /// <summary>
        /// [min, max]范围里的随机值
        /// </summary>
        public static float Rand(float min, float max)
        {
            // The arguments are ordered with Min and Max, so Rand(5f, 2f) behaves like Rand(2f,
            // 5f), unlike the integer overload.
            return UnityEngine.Random.Range(Mathf.Min(min, max), Mathf.Max(min, max));
        }

        /// <summary>
        /// 在指定的百分数内，获取一个键值是否命中概率
        /// </summary>
        /// <param name="range">百分数的最大值</param>
        /// <param name="key">描述概率的属性值，范围[0, range]</param>
        /// <returns></returns>
        public static bool Rate(int key, int range = 100)
        {
            // Rand(1, range) is uniform over 1 to range. Key 30 with range 100 hits on 30 of the
            // 100 values. A key at or above range always hits, and a key of 0 or less never does.
            return key > 0 && range > 0 && Rand(1, range) <= key;
        }

        /// <summary>
        /// 获得一个随机值，用来模拟百分比概率
        /// </summary>
        /// <param name="percentage">[0, 1]之间的百分比数值，0为0%，1为100%</param>
        /// <returns></returns>
        public static bool Percentage(float percentage)
        {
            // Random.value reaches 1 at most, so a percentage of 1 always hits.
            return Rand() <= percentage;
        }
        /// <summary>
        /// 根据多个整数来计算各个选项发生的概率
        /// </summary>
        /// <param name="rates">评分数列</param>
        /// <returns>被命中的整数的索引</returns>
        /// <example>Possibility(30, 70)会随机返回0或1，且返回0的概率为30/(30+70)，返回1的概率为70/(70+30)</example>
        public static int Possibility(params int[] rates)
        {
            int sum = rates.Sum();
            int index = 0;
            int start = 0;
            // Rand is inclusive, so roll covers 0 to sum - 1, one value per unit of weight. With
            // (30, 70), rolls 0 to 29 land in bucket 0 and 30 to 99 in bucket 1.
            int roll = Rand(0, sum - 1);
            for (int i = 0; i < rates.Length; i++)
            {
                if (rates[i] < 0)
                {
                    // Negative weights are zeroed in the array itself, which for a params call can
                    // be the caller's own array.
                    rates[i] = 0;
                }
                if (roll >= start && roll < start + rates[i])
                {
                    index = i;
                    break;
                }
                start += rates[i];
            }
            // A roll that lands in no bucket leaves the index at 0.
            return index;
        }

        /// <summary>
        /// 随机获得一个[0.0, 1.0]区间的浮点值
        /// </summary>
        public static float Rand()
        {
            return UnityEngine.Random.value;
        }

        /// <summary>
        /// 一个属性值获得的分数与索引的相关性很大，因此为了规整计算，需要的一个方法
        /// </summary>
        /// <param name="property">原实际属性值</param>
        /// <returns>真是可用于计算的分数值</returns>
        public static int ScoreProperty(int property)
        {
            // Each band adds its points and then drops property to the top of the band below, so
            // the tiers add up. 95 scores 60 + 70 + 40 + 40 + 49 = 259, and 85 scores 42 + 40 + 40
            // + 49 = 171. Values below 50 score as themselves.
            int score = 0;
            if (property >= 90)
            {
                score += ((property - 90 + 1) * 10);                    //属性90以上每多1个点加10分
                property = 89;
            }
            if (property >= 80)
            {
                score += ((property - 80 + 1) * 7); //属性80-89之间每多1个点加7分
                property = 79;
            }
            if (property >= 70)
            {
                score += ((property - 70 + 1) * 4); //属性70-79之间每多1个点加4分
                property = 69;
            }
            if (property >= 50)
            {
                score += ((property - 50 + 1) * 2); //属性50-69之间每多1个点加2分
                property = 49;
            }
            score += property;                      //属性1-49时，每多1点加1分
            return score;
        }
    }
}
