/*
 * Holds the data shared by the configuration tree's nodes. It has identity fields shown in a
 * property grid and statistics such as TotalCount that the counting code fills in. A parent link
 * ties a node to its owner. Virtual lookups return empty results here.
 */
using System.ComponentModel;

namespace IxbeVex
{
    /// <summary>
    /// 基本信息数据
    /// </summary>
    public class MyObject
    {
        #region 基础数据
        [Browsable(false)]
        public int ID { get; set; } = 0;


        [Category("基本信息")]
        [DisplayName("启用")]
        public bool Enable { get; set; } = true;

        [Category("基本信息")]
        [DisplayName("名称")]
        public string Name { get; set; } = "name01";

        [Category("基本信息")]
        [DisplayName("备注")]
        public string Comment { get; set; } = "comment01";

        #endregion

        #region 统计数据
        [Browsable(false)]
        public int TotalCount { get; set; } = 0;

        [Browsable(false)]
        public int AlarmCount { get; set; } = 0;

        [Browsable(false)]
        public int DeviceErrorCode { get; set; } = -1;

        #endregion

        [Browsable(false)]
        public MyObject MyParent { get; set; } = null;

        [Browsable(false)]
        public object UI { get; set; } = null;

        /// <summary>
        /// The base class has no box or full name, so GetBox returns null and GetFullName returns
        /// an empty string unless a subclass overrides them.
        /// </summary>
        public virtual MyBox GetBox()
        {
            return null;
        }

        [Browsable(false)]
        public virtual string GetFullName()
        {
            return "";
        }
    }
}
