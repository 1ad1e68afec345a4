/*
 * Keeps the compared values of the last seen state in BackupArray and diffs Source against it.
 * Backup snapshots every element through CompareValuePickHandler. Check walks both arrays by
 * position, creates one event per differing element, writes the new value into the backup, and
 * raises each event on the thread pool.
 */
using System.Collections.Generic;
using System.Linq;

namespace RenreVex.CodePlus.Components
{
    /// <summary>
    /// 使用内存储存上一次状态用于对比的监视器
    /// </summary>
    public abstract class MemoryMonitor<TIndex, TItem, TValue> : BaseMonitor<TIndex, TItem, TValue>
    {
        /// <summary>
        /// 备份数组
        /// </summary>
        protected TValue[] BackupArray { get; set; }

        /// <summary>
        /// 构造函数
        /// </summary>
        /// <param name="source">监视的源数组</param>
        public MemoryMonitor(TItem[] source) : base(source) { }
        /// <inheritdoc/>
        protected override void Backup()
        {
            BackupArray = Source.Select(CompareValuePickHandler).ToArray();
        }
        /// <inheritdoc/>
        protected override ValueChangedEventArgs<TIndex, TValue>[] Check()
        {
            List<ValueChangedEventArgs<TIndex, TValue>> items = new List<ValueChangedEventArgs<TIndex, TValue>>();
            // One timestamp is taken, so all changes found in a single pass share it.
            System.DateTime now = System.DateTime.Now;

            for (int i = 0; i < Source.Length; i++)
            {
                var value0 = BackupArray[i];                            //获取旧值
                var value1 = CompareValuePickHandler(Source[i]);        //获取新值

                // The default equality comparer also handles a null value on either side.
                if (!EqualityComparer<TValue>.Default.Equals(value1, value0)) //对比差异
                {
                    ValueChangedEventArgs<TIndex, TValue> result = new ValueChangedEventArgs<TIndex, TValue>(now, IndexConvertHandler(i), value0, value1); //触发事件
                    items.Add(result);                                  //加入集合
                    // Only changed slots are overwritten, so a later Check reports the same change
                    // just once.
                    BackupArray[i] = value1;                            //覆盖备份
                }
            }

            if (items.Any())
            {
                // Each event runs in its own task, so handlers may receive them in any order.
                items.ForEach(RaiseValueChangedAsync);                  //相应事件
            }
            return items.ToArray();
        }
    }
}
