/*
 * Classifies two IComparable values as equal, greater or less, and returns them in a CompareResult
 * with the greater value first, so callers can read the larger one without comparing again. Equals
 * is tried first, and CompareTo runs only when Equals reports a difference.
 */
using System;

namespace RenreVex.CodePlus.Components
{
    /// <summary>
    /// 比较器
    /// </summary>
    public static class Comparator
    {
        /// <summary>
        /// 比较两个值的关系
        /// </summary>
        public static CompareResult<T> Compare<T>(T value1, T value2) where T : IComparable
        {
            // A null value1 throws NullReferenceException here, since Equals is called on it.
            if (value1.Equals(value2))
            {
                return new CompareResult<T>(CompareRelation.Equal, value1, value2);
            }
            int result = value1.CompareTo(value2);
            if (result == 0)
            {
                return new CompareResult<T>(CompareRelation.Equal, value1, value2);
            }
            if (result > 0)
            {
                // For More, and for both Equal branches, value1 goes in the greater slot.
                return new CompareResult<T>(CompareRelation.More, value1, value2);
            }
            // The arguments swap so GreatValue still holds the larger one: Compare(3, 5) gives
            // Less with GreatValue 5 and SmallValue 3.
            return new CompareResult<T>(CompareRelation.Less, value2, value1);
        }
        /// <summary>
        /// 比较结果
        /// </summary>
        /// <typeparam name="T"></typeparam>
        public class CompareResult<T>
        {
            /// <summary>
            /// 构造函数
            /// </summary>
            internal CompareResult(CompareRelation relation, T greatValue, T smallValue)
            {
                Relation = relation;
                GreatValue = greatValue;
                SmallValue = smallValue;
            }
            /// <summary>
            /// 比较关系
            /// </summary>
            public CompareRelation Relation { get; }
            /// <summary>
            /// 较大值
            /// </summary>
            public T GreatValue { get; }
            /// <summary>
            /// 较小值
            /// </summary>
            public T SmallValue { get; }
        }

        /// <summary>
        /// 比较关系
        /// </summary>
        public enum CompareRelation
        {
            /// <summary>
            /// 小于
            /// </summary>
            Less = -1,
            /// <summary>
            /// 等于
            /// </summary>
            Equal = 0,
            /// <summary>
            /// 大于
            /// </summary>
            More = 1,
        }
    }
}
