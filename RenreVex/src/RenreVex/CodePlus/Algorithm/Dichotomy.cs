/*
 * Binary search over a sorted array or an inclusive integer range, driven by a comparer that
 * reports whether the probed value is Less than, Equals or is above the target. An exact hit
 * returns its position. Otherwise the strategy returns -1, the last position below the target, or
 * the first position above it.
 */
using System;

namespace RenreVex.CodePlus.Algorithm
{
    public class Dichotomy
    {
        public static int BinarySearch<T>(T[] array, Func<T, ComparisonResult> comparer, MatchStrategy strategy)
        {
            int left = 0;
            int right = array.Length - 1;
            int index = -1;

            while (left <= right)
            {
                int mid = left + (right - left) / 2; // 防止整数溢出的计算
                // Less means the probed element lies below the target, so the search moves right.
                var result = comparer(array[mid]);

                if (result == ComparisonResult.Equals)
                {
                    index = mid;
                    break; // 找到匹配的元素
                }
                else if (result == ComparisonResult.Less)
                {
                    left = mid + 1; // 目标在右半边
                }
                else
                {
                    right = mid - 1; // 目标在左半边
                }
            }

            if (index != -1)
            {
                return index;
            }

            if (strategy == MatchStrategy.ExactMatch)
            {
                return -1;
            }
            else if (strategy == MatchStrategy.LowerBound)
            {
                // Without a hit, right ends on the last element compared Less and left on the
                // first compared above; for [1, 3, 5] searching 4, the probes at 3 and then 5
                // leave right at 1 and left at 2.
                return right < 0 ? -1 : right;
            }
            else
            {
                return left >= array.Length ? -1 : left;
            }
        }

        public static int BinarySearch(int min, int max, Func<int, ComparisonResult> comparer, MatchStrategy strategy)
        {
            int left = min;
            int right = max;
            int index = -1;

            while (left <= right)
            {
                int mid = left + (right - left) / 2; // 防止整数溢出的计算

                var result = comparer(mid);

                if (result == ComparisonResult.Equals)
                {
                    index = mid;
                    break; // 找到匹配的元素
                }
                else if (result == ComparisonResult.Less)
                {
                    left = mid + 1; // 目标在右半边
                }
                else
                {
                    right = mid - 1; // 目标在左半边
                }
            }

            if (index != -1)
            {
                return index;
            }

            if (strategy == MatchStrategy.ExactMatch)
            {
                return -1;
            }
            else if (strategy == MatchStrategy.LowerBound)
            {
                // Same bounds as the array overload, checked against min and max + 1 instead of 0
                // and Length.
                return right < min ? -1 : right;
            }
            else
            {
                return left >= max + 1 ? -1 : left;
            }
        }
    }
}
