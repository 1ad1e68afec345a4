namespace IxbeVex
{
    /// <summary>
    /// 驱动浏览项
    /// </summary>
    public class PSBrowseItem
    {
        /// <summary>
        /// 项名
        /// </summary>
        public string Name;

        /// <summary>
        /// 数据类型
        /// </summary>
        public string DataType;

        /// <summary>
        /// 值
        /// </summary>
        public string value;
    }
}
