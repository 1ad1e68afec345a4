/*
 * KMP search for a pattern in one sequence, or across several sequences read as one.
 * GenerateNextArray computes, for each prefix of the pattern, the length of its longest proper
 * prefix that is also a suffix. Both IndexOf overloads use that table on a mismatch to fall back
 * within the pattern instead of moving back in the source.
 */
using System.Collections.Generic;
using System.Linq;
using System;

namespace RenreVex.CodePlus.Algorithm
{
    public class KMP
    {
        /// <summary>
        /// 使用 KMP 算法查找子串
        /// </summary>
        public static int IndexOf<T>(IEnumerable<T> source, T[] pattern) where T : IComparable
        {
            int[] next = GenerateNextArray(pattern); // 构建 next数组来保存模式串的前缀和后缀的最长共有元素的长度
            int i = 0; // 源串的下标
            int j = 0; // 模式串的下标

            int sourceSize = source.Count();
            while (i < sourceSize)
            {
                if (source.ElementAt(i).CompareTo(pattern[j]) == 0)
                {
                    i++; j++;
                    if (j == pattern.Length) // 如果匹配到模式串的最后一个元素，则返回匹配成功
                    {
                        return i - j;
                    }
                }
                else
                {
                    // After j matched elements, the first next[j - 1] of them are known to match
                    // the source just before i, so matching resumes there while i stays put.
                    if (j > 0) // 如果匹配失败并且j不等于0，则需要显示更新j为next数组中的对应位置上的值
                        j = next[j - 1];
                    else
                        i++; // 不需要显示更新j的位置，因为j的默认值为0
                }
            }
            return -1; // 匹配失败，源串中不存在模式串
        }

        /// <summary>
        /// 使用 KMP 算法在多段连续的源串中查找子串
        /// </summary>
        public static int IndexOf<T>(IEnumerable<T>[] group, T[] pattern) where T : IComparable
        {
            int[] next = GenerateNextArray(pattern); // 构建 next数组来保存模式串的前缀和后缀的最长共有元素的长度
            int k = 0; // 源串的下标
            // j is not reset between sequences, so a match may start in one sequence and end in a
            // later one.
            int j = 0; // 模式串的下标

            for (int p = 0; p < group.Length; p++)
            {
                var source = group[p];
                int sourceSize = source.Count();
                int i = 0; // 源串的下标
                while (i < sourceSize)
                {
                    if (source.ElementAt(i).CompareTo(pattern[j]) == 0)
                    {
                        i++; j++;
                        if (j == pattern.Length) // 如果匹配到模式串的最后一个元素，则返回匹配成功
                        {
                            // k holds the total length of the earlier sequences, so the result is
                            // an index into their concatenation.
                            return i - j + k;
                        }
                    }
                    else
                    {
                        if (j > 0) // 如果匹配失败并且j不等于0，则需要显示更新j为next数组中的对应位置上的值
                            j = next[j - 1];
                        else
                            i++; // 不需要显示更新j的位置，因为j的默认值为0
                    }
                }
                k += i;
            }
            return -1; // 匹配失败，源串中不存在模式串
        }




        public static int[] GenerateNextArray<T>(T[] pattern) where T : IComparable
        {
            int[] next = new int[pattern.Count()];
            // The pattern must be non-empty because index 0 is written unconditionally; for "ABAB"
            // the finished array is [0, 0, 1, 2].
            next[0] = 0; // 初始化，假设前一位的前后缀共有元素的长度为 0
            int k = 0; // 假设前一个的前后缀共有元素的长度为k
            int q = 1; // 当前元素的下标

            while (q < pattern.Count())
            {
                if (pattern[q].CompareTo(pattern[k]) == 0) // 数组的前一假设成立
                {
                    k++; // 前后缀共有元素加 1
                    next[q] = k; // 最长共有元素的长度
                    q++; // 以q前一位的长度作为先决条件，判断 q 位的前后缀共有的元素的长度
                }
                else if (k > 0)
                {
                    // On a mismatch k shrinks to the next shorter border of the current prefix,
                    // and q stays put to compare again.
                    k = next[k - 1]; // 要继续正向依次向前推导
                }
                else // k 减至 0 时仍然没有，则 q 位的前后缀共有长度也为 0
                {
                    next[q] = 0;
                    q++;
                }
            }

            return next;
        }
    }
}
