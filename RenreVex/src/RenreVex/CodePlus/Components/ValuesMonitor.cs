/*
 * Monitors an array of primitive structs, where each element is its own compared value and its
 * array position is its index.
 */
using System;

namespace RenreVex.CodePlus.Components
{
    #region 内存监视器   
    /// <summary>
    /// 值数组监视器
    /// </summary>
    /// <remarks>若要为泛型传递其它类型，请使用重载构造函数指定属性访问器</remarks>
    /// <typeparam name="T"></typeparam>
    public class ValuesMonitor<T> : MemoryMonitor<int, T, T> where T : struct
    {
        /// <inheritdoc/>
        public ValuesMonitor(T[] source) : base(source)
        {
            // Rejects structs such as decimal or DateTime, which are not primitive. Backup has
            // already run in the base constructor by this point.
            if (!typeof(T).IsPrimitive)
            {
                throw new ArgumentException($"泛型[{typeof(T)}]不是基元类型");
            }
        }

        /// <inheritdoc/>
        protected override T CompareValuePickHandler(T item) => item;

        /// <inheritdoc/>
        protected override int IndexConvertHandler(int index) => index;

        /// <inheritdoc/>
        protected override int IndexReductionHandler(int index) => index;
    }
    #endregion
}
