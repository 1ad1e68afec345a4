namespace IxbeVex
{
    /// <summary>
    /// 设备地址示例，供配置界面列出可用地址
    /// </summary>
    public class DeviceAddressExample
    {
        public DeviceAddressExample(string address, string type, bool bool_read, bool bool_write, string tip, bool Header = false)
        {
            Address = address;
            Type = type;
            BoolRead = bool_read;
            BoolWrite = bool_write;
            Tip = tip;
            this.Header = Header;
        }

        /// <summary>
        /// 地址示例
        /// </summary>
        public string Address { get; set; }
        /// <summary>
        /// 地址类型说明
        /// </summary>
        public string Type { get; set; }
        /// <summary>
        /// 是否按位读取
        /// </summary>
        public bool BoolRead { get; set; }
        /// <summary>
        /// 是否按字读写
        /// </summary>
        public bool BoolWrite { get; set; }
        /// <summary>
        /// 备注
        /// </summary>
        public string Tip { get; set; }
        /// <summary>
        /// 是否为分组标题行
        /// </summary>
        public bool Header { get; set; }
    }
}
