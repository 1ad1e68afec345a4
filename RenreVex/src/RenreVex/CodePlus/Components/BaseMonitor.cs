using System;

namespace RenreVex.CodePlus.Components
{
    /// <summary>
    /// 监视器基类
    /// </summary>
    /// <typeparam name="TIndex">索引类型</typeparam>
    /// <typeparam name="TItem">数组元素类型</typeparam>
    /// <typeparam name="TValue">用于比较差异的值类型</typeparam>
    public abstract class BaseMonitor<TIndex, TItem, TValue>
    {
        /// <summary>
        /// 监视数据
        /// </summary>
        public TItem[] Source { get; }

        /// <summary>
        /// 值选择器
        /// </summary>
        /// <remarks>若监控的元素类型已经是实现了<see langword="IComparable"/>接口的，则为自身，否则使用属性访问器挑选具体值</remarks>
        protected abstract TValue CompareValuePickHandler(TItem item);
        /// <summary>
        /// 索引值转换类型
        /// </summary>
        /// <param name="index">数组索引</param>
        /// <returns>实际的索引值</returns>
        protected abstract TIndex IndexConvertHandler(int index);
        /// <summary>
        /// 索引值转换int
        /// </summary>
        /// <param name="index">实际的索引值</param>
        /// <returns>数组索引</returns>
        protected abstract int IndexReductionHandler(TIndex index);

        /// <summary>
        /// 值改变事件
        /// </summary>
        public event EventHandler<ValueChangedEventArgs<TIndex, TValue>> ValueChanged;
        /// <summary>
        /// 备份数据（备份用于对比差异的数据）
        /// </summary>
        protected abstract void Backup();
        /// <summary>
        /// 检查差异
        /// </summary>
        /// <returns>产生差异的数组索引</returns>
        protected abstract ValueChangedEventArgs<TIndex, TValue>[] Check();

        /// <summary>
        /// 构造函数
        /// </summary>
        /// <param name="source">监视的源数组</param>
        public BaseMonitor(TItem[] source)
        {
            // Backup is called before any derived constructor body runs, so an override can rely
            // on Source but not on fields a subclass sets in its own constructor.
            Source = source;
            Backup();
        }

        /// <summary>
        /// 获取数组元素根据监视类型获取一个值
        /// </summary>
        /// <param name="index">若Source类型已经是实现了<see langword="IComparable"/>接口的，则<paramref name="index"/>不会使用具体属性值，什么都不做返回实际值</param>
        public virtual TValue GetValue(TIndex index)
        {
            // The index is mapped back to an array position; a position outside Source throws
            // IndexOutOfRangeException.
            int idx = IndexReductionHandler(index);
            TItem item = Source[idx];
            return CompareValuePickHandler(item);
        }
        /// <summary>
        /// 更新数据（使用此方法可以直接覆盖 <see cref="Source"/> 原始数据，更新数据源）
        /// </summary>
        public void Update(TItem[] newData)
        {
            if (newData == null)
                throw new ArgumentNullException("更新的数据数组为空");
            // New values are copied into the existing array rather than replacing it, so the
            // lengths must match exactly.
            if (newData.Length != Source.Length)
                throw new InvalidOperationException("更新的数据数组长度不一样");

            // The snapshot must be taken before copying, so that Check compares the new contents
            // against the old ones.
            Backup();
            for (int i = 0; i < Source.Length; i++)
            {
                // Writing in place means any other holder of the same array sees the new values
                // too.
                Source[i] = newData[i];
            }
            Check();
        }
        /// <summary>
        /// 通知数组值改变（使用此方法不更新 <see cref="Source"/> 中的数据，直接根据自身数据源驱动通知事件）
        /// </summary>
        public void Notify()
        {
            // No Backup here, so Check compares against the snapshot from the constructor or the
            // last Update, unless Check refreshes it itself.
            Check();
        }
        /// <summary>
        /// 异步触发值更新事件
        /// </summary>
        protected void RaiseValueChangedAsync(ValueChangedEventArgs<TIndex, TValue> e)
        {
            // No task is queued when nobody is subscribed; the handler is read again inside the
            // task, so a subscriber removed in between is not called.
            if (ValueChanged != null)
            {
                // Handlers run on the thread pool, so events raised together may arrive in any
                // order, and an exception a handler throws never reaches the caller.
                System.Threading.Tasks.Task.Run(() =>
                {
                    try
                    {
                        ValueChanged?.Invoke(this, e);
                    }
                    catch (Exception)
                    {

                    }
                }
                );
            }
        }
    }

    /// <summary>
    /// 监视结果类（当值改变时存储的数值）
    /// </summary>
    /// <typeparam name="TIndex"></typeparam>
    /// <typeparam name="TValue"></typeparam>
    public class ValueChangedEventArgs<TIndex, TValue> : EventArgs
    {
        /// <summary>
        /// 构造
        /// </summary>
        public ValueChangedEventArgs(DateTime timestamp, TIndex index, TValue originalValue, TValue newValue)
        {
            Timestamp = timestamp;
            Index = index;
            OriginalValue = originalValue;
            NewValue = newValue;
        }
        /// <summary>
        /// 发生时间
        /// </summary>
        public DateTime Timestamp { get; }
        /// <summary>
        /// 发生的索引序号
        /// </summary>
        public TIndex Index { get; }
        /// <summary>
        /// 原始值
        /// </summary>
        public TValue OriginalValue { get; }
        /// <summary>
        /// 新值
        /// </summary>
        public TValue NewValue { get; }
    }
}
