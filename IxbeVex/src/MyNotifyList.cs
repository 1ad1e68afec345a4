/*
 * Named container of notifiers keyed by name, whose parent is expected to be a MyBox.
 */
using System.Collections.Concurrent;
using IxbeVex.Utils;

namespace IxbeVex
{
    public class MyNotifyList : MyObject
    {
        #region 子对象定义
        /// <summary>
        /// Skipped by XmlSerializer.
        /// </summary>
        [System.Xml.Serialization.XmlIgnore]
        public ConcurrentDictionary<string, MyNotify> NotifyList { get; set; }


        #endregion
        #region 描述状态及属性定义

        #endregion

        #region 方法实现
        public static MyNotifyList FactoryProduct(MyObject parent, string name)
        {
            return new MyNotifyList
            {
                Name = name,
                MyParent = parent,
                NotifyList = new ConcurrentDictionary<string, MyNotify>(),
                Enable = true
            };
        }
        /// <summary>
        /// The reflection copy gets a fresh dictionary filled with per-notifier clones parented to
        /// the copy, so no notifier is shared with the original; TryAdd keeps the first clone when
        /// two share a Name.
        /// </summary>
        public MyNotifyList Clone(MyObject newParent)
        {
            var deep = (MyNotifyList)DeepCopy.DeepCopyWithReflect(this);
            deep.MyParent = newParent;
            deep.NotifyList = new ConcurrentDictionary<string, MyNotify>();
            foreach (var x in NotifyList.Values)
            {
                var newx = x.Clone(deep);
                deep.NotifyList.TryAdd(newx.Name, newx);
            }
            return deep;
        }
        public virtual MyBox GetBox()
        {
            return MyParent as MyBox;
        }

        #endregion

        #region 事件


        #endregion



    }
}
